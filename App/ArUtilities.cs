/*
 * Builds per-tenant file paths for an AR view and estimates how heavy a project is to load. All
 * paths share one base name, the view's ProjectAndViewGuid inside the tenant's AR views folder,
 * and differ only by extension. Each visibility set gets a size in megabytes: either from stored
 * model sizes, or from file sizes on disk scaled by rendering quality and visible share.
 * GetPerformanceMetric sums these sizes and sorts the total into a bucket.
 */
using System.Collections.Generic;
using System.IO;
using VALVIDEX;
using Newtonsoft.Json;

public static class ArUtilities
{
    public const string ExtensionProject = ".project.json";
    public const string ExtensionArView = ".arview.json";
    public const string ExtensionTimeData = ".time.json";

    public const int LowPerformance = 25;
    public const int MediumPerformance = 45;
    public const float BytesPerMegabyte = 1048576f;

    public static void CreateFolder(int tenantId)
    {
        Directory.CreateDirectory(LorsaniaFolders.ArViewsFolder(tenantId));
    }
    
    /// <summary>
    /// Creates the folder before handing out paths, so callers can write to them directly.
    /// timeDataPath is null when the view has no valid time info.
    /// </summary>
    public static void GetArViewPaths(int tenantId, ArView arView, out string projectPath, out string arViewPath, out string timeDataPath)
    {
        CreateFolder(tenantId);
        var baseFilePath = GetBaseFilePath(tenantId, arView);
        // ChangeExtension appends the extension, or replaces whatever follows the last dot in the
        // base name.
        projectPath = Path.ChangeExtension(baseFilePath, ExtensionProject);
        arViewPath = Path.ChangeExtension(baseFilePath, ExtensionArView);
        timeDataPath = GetTimeDataPath(tenantId, arView);
    }
    
    private static string GetBaseFilePath(int tenantId, ArView arView)
    {
        return Path.Combine(LorsaniaFolders.ArViewsFolder(tenantId), arView.ProjectAndViewGuid);
    }

    public static string GetTimeDataPath(int tenantId, ArView arView)
    {
        // Without valid time info there is no time data file, so callers must handle a null path.
        if (!arView.timeInfo.IsValid())
            return null;
        
        return Path.ChangeExtension(GetBaseFilePath(tenantId, arView), ExtensionTimeData);
    }

    public static ProjectFilterMode GetPerformanceMetric(
        List<VisibilitySet> visibilitySets, out float performanceValue)
    {
        performanceValue = 0.0f;
        
        if (visibilitySets == null)
            return ProjectFilterMode.None;

        foreach (var visibilitySet in visibilitySets)
        {
            if (visibilitySet.IsUnsupported)
                continue;
            
            performanceValue += visibilitySet.performanceMetric;
        }

        // A zero total means there is nothing to rate. This happens with no sets, only unsupported
        // sets, or sets whose metrics are all zero.
        if (performanceValue == 0.0f)
            return ProjectFilterMode.None;

        // Below 25 is low, below 45 is medium, anything else is high. For example, sets of 10 and
        // 20 sum to 30, which is medium.
        return performanceValue < LowPerformance ?
            ProjectFilterMode.LowPerformance : performanceValue < MediumPerformance ?
                ProjectFilterMode.MedPerformance : ProjectFilterMode.HighPerformance;
    }

    public static float GetPerformanceMetricValue(VisibilitySet visibilitySet, IProjectObject projectObject, ArModel model)
    {
        // When a model is given, its stored byte sizes are summed and converted to megabytes,
        // ignoring quality and visibility.
        if (model != null)
            return (model.modelSizeInBytes + model.mappingSizeInBytes + model.propertiesSizeInBytes) / BytesPerMegabyte;
        
        float visibleRatio;
        var visibleEntityIds = visibilitySet.visibleEntityIds;

        // No visible entity list means the whole model counts as visible.
        if (visibleEntityIds.IsNullOrEmpty())
        {
            visibleRatio = 1.0f;
        }
        else
        {
            var instanceIds = ObjectPool.AcquireList<int>();
            projectObject.ModelLinker.EntityIdsToInstanceIds(visibleEntityIds, instanceIds);
            // This is the share of instances shown. For example, 300 mapped instances out of 1200
            // gives 0.25.
            visibleRatio = instanceIds.Count / (float)projectObject.ModelLinker.InstanceCount;
            ObjectPool.Release(instanceIds);
        }

        return GetPerformanceMetricValue(visibilitySet.Quality, visibleRatio, projectObject);
    }

    public static float GetPerformanceMetricValue(VisibilitySetQuality quality, float visibleRatio, IProjectObject projectObject)
    {
        // A missing model file yields 0, so this set adds nothing to the total.
        LorsaniaPath path = new LorsaniaPath(projectObject.Data.ModelFilePath);
        
        if (!path.Exists)
            return 0.0f;

        float modelPerformanceValue = path.FileInfo.Length / BytesPerMegabyte;

        float mappingPerformanceValue = 0.0f;
        path = new LorsaniaPath(projectObject.Data.MappingFilePath);

        if (path.Exists)
            mappingPerformanceValue = path.FileInfo.Length / BytesPerMegabyte;

        float propertiesPerformanceValue = 0.0f;
        path = new LorsaniaPath(projectObject.Data.PropertiesFilePath);

        if (path.Exists)
            propertiesPerformanceValue = path.FileInfo.Length / BytesPerMegabyte;

        // Quality * percentage visible * model size
        // + mappings and props
        float qualityToVisibilityRatio = InternalGetQualityToVisibilityRatio(quality);
        // For example, a 20 MB model at MedRendering (0.9) with ratio 0.5 gives 9. Adding 2 MB of
        // mapping and 1 MB of properties gives 12.
        return qualityToVisibilityRatio * visibleRatio * modelPerformanceValue + mappingPerformanceValue + propertiesPerformanceValue;
    }

    /// <summary>
    /// Lower rendering quality scales the model's contribution down. Any other quality value counts
    /// at full size.
    /// </summary>
    private static float InternalGetQualityToVisibilityRatio(VisibilitySetQuality quality)
    {
        switch (quality)
        {
            case VisibilitySetQuality.LowRendering:
                return 0.8f;
            case VisibilitySetQuality.MedRendering:
                return 0.9f;
            case VisibilitySetQuality.HighRendering:
                return 0.95f;
            default:
                return 1.0f;
        }
    }
}

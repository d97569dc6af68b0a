/*
 * Builds the fixed tree of features that license policies switch on and off. The static
 * constructor creates each Feature with its parent, which links it into that parent's Children.
 * InitializeFeatureList then gathers every public static Feature field by reflection, names it
 * after the field and sorts the shared FeatureList by depth. Finally the root is raised to Full,
 * and because the Level setter pushes its value down to all children, every feature starts at Full
 * until FeaturePolicy.DeserializeFeatures lowers some. The field name is the key FeaturePolicy
 * reads and writes, so renaming a field changes which policy entry it matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

/// Details features that can be enforced by <see cref="FeaturePolicy">FeaturePolicies</see>
/// WARNING: 
/// - DO NOT rename or change a feature once version 20, 30 is on production. 
///          Auth0 license sets which features are allowed,
///          <see cref="FeaturePolicy.SerializeFeatures"/>
///          <see cref="FeaturePolicy.DeserializeFeatures"/>
///          They must match! I know it's not good practise to have a shared 
///          constant between systems. Small effort versus complicated 
///          communication.
public static class Features
{
    /// <summary>
    /// Shared with FeaturePolicy, which walks it to serialize, apply and clamp levels; it holds
    /// each Feature field of this class once, with parents ahead of their descendants.
    /// </summary>
    public static readonly List<Feature> FeatureList = new List<Feature>();

    // Top-level

    public static readonly Feature Application;

    // Application

    public static readonly Feature AdminMode;
    public static readonly Feature Environments;
    public static readonly Feature Tenant;
    public static readonly Feature AutomationDefinitions;
    public static readonly Feature AutomationDefinitionMenu;
    public static readonly Feature Tooltips;

    // Project

    public static readonly Feature Projects;
    public static readonly Feature ARViews;
    public static readonly Feature ARViewsMenu;
    public static readonly Feature ArGroundAnchor;
    public static readonly Feature LocationMarkers;
    public static readonly Feature VisibilitySets;
    public static readonly Feature ARTime;
    public static readonly Feature BIM;
    public static readonly Feature ModelHierarchy;
    public static readonly Feature ModelHierarchyMenu;
    public static readonly Feature Automations;
    public static readonly Feature Import;
    // Materials
    public static readonly Feature Materials;
    public static readonly Feature MaterialsMenu;
    // Import
    public static readonly Feature Bim360;
    public static readonly Feature BIM360Menu;
    public static readonly Feature ProjectFile;
    public static readonly Feature ProjectFileMenu;
    public static readonly Feature BrimetoConnect;
    public static readonly Feature BrimetoConnectMenu;

    public static readonly Feature BIMStyles;
    public static readonly Feature Programme;
    public static readonly Feature ProgrammeMenu;
    public static readonly Feature ProgrammeBanner;
    public static readonly Feature TaskTimeline;
    public static readonly Feature ResourceTimeline;
    public static readonly Feature EditTask;
    public static readonly Feature Resources;
    public static readonly Feature LibraryResources;
    public static readonly Feature LibraryResourcesMenu;
    public static readonly Feature ProjectResources;
    public static readonly Feature ProjectResourcesMenu;
    public static readonly Feature Shapes;
    public static readonly Feature WorkZonesMenu;
    public static readonly Feature MeasurementsMenu;
    public static readonly Feature PathsMenu;
    public static readonly Feature Annotations;
    public static readonly Feature AnnotationsMenu;
    public static readonly Feature Dashboards;
    public static readonly Feature GIS;
    public static readonly Feature GISMenu;
    public static readonly Feature ProjectUsers;
    public static readonly Feature SelectionSets;
    public static readonly Feature SelectionSetsMenu;
    public static readonly Feature Views;
    public static readonly Feature ViewStatesMenu;
    public static readonly Feature Sequences;
    public static readonly Feature SequencesMenu;
    public static readonly Feature SelectionInspector;
    public static readonly Feature TaskInspector;
    public static readonly Feature Interactives;
    public static readonly Feature XR;
    public static readonly Feature SensGrid;
    public static readonly Feature LiveAsBuilt;
    public static readonly Feature TwinTimeline;
    public static readonly Feature TwinProjectsMenu;
    public static readonly Feature TwinDevicesMenu;
    public static readonly Feature TwinAlertsMenu;

    /// <summary>
    /// The depth sort matters to FeaturePolicy: applying a policy sets levels in list order and
    /// each set cascades to children, so a parent must come first or it would overwrite its child's
    /// own entry. Example: with Projects at Read and ARViews at Full, Projects (depth 1) is set
    /// first and pushes Read down, then ARViews (depth 2) is set to Full, and ClampToParent, also
    /// in depth order, lowers it back to Read.
    /// </summary>
    private static void InitializeFeatureList()
    {
        // Clearing first keeps a repeated call from adding every feature twice.
        FeatureList.Clear();
        HashSet<string> uniqueNames = new HashSet<string>();
        // Only fields typed exactly as Feature match, so FeatureList itself is left out, and
        // Feature.Full, declared on Feature, is never in the list.
        foreach (FieldInfo field in typeof(Features)
            .GetFields(BindingFlags.Public | BindingFlags.Static)
            .Where(f => f.FieldType == typeof(Feature)))
        {
            // A repeated name only logs a warning; the feature is still added.
            if (!uniqueNames.Add(field.Name))
            {
                Log.Warning("Multiple features found with the name " + field.Name);
            }
            // Static fields take a null target. The constructor calls this method only after every
            // field is assigned; run earlier, an unassigned field would give null and fail on the
            // next line.
            Feature feature = (Feature)field.GetValue(null);
            // The field name becomes Feature.Name, the JSON key in a serialized policy and the
            // name shown in access-denied messages.
            feature.Name = field.Name;
            FeatureList.Add(feature);
        }

        // Shallowest features first.
        FeatureList.Sort((a, b) => a.Depth.CompareTo(b.Depth));
    }

    /// <summary>
    /// Each constructor argument is the parent: the child joins its Children list, gets a Depth one
    /// more than the parent, and receives every later Level change made on the parent.
    /// </summary>
    static Features()
    {
        // The root, with no parent and Depth 0; ClampToParent skips it, so a policy can give it
        // any level.
        Application = new Feature { };
        AdminMode = new Feature(Application) { };
        Environments = new Feature(Application) { };
        // Tenant's Level is not capped to Read when the current project user's permission is Read
        // or lower, unlike the other features here.
        Tenant = new Feature(Application) {
            IgnoreCurrentProjectUserPermissions = true,
        };
        AutomationDefinitions = new Feature(Application) { };
        AutomationDefinitionMenu = new Feature(AutomationDefinitions) { };
        Tooltips = new Feature(Application) { };
        Projects = new Feature(Application) { };
        ARViews = new Feature(Projects) { };
        ARViewsMenu = new Feature(ARViews) { };
        ArGroundAnchor = new Feature(ARViews) { };
        LocationMarkers = new Feature(ARViews) { };
        VisibilitySets = new Feature(ARViews) { };
        ARTime = new Feature(ARViews) { };
        BIM = new Feature(Projects) { };
        ModelHierarchy = new Feature(BIM) { };
        ModelHierarchyMenu = new Feature(ModelHierarchy) { };
        Automations = new Feature(BIM) { };
        Import = new Feature(BIM) { };
        Materials = new Feature(BIM) { };
        MaterialsMenu = new Feature(Materials) { };
        Bim360 = new Feature(Import) { };
        BIM360Menu = new Feature(Bim360) { };
        ProjectFile = new Feature(Import) { };
        ProjectFileMenu = new Feature(ProjectFile) { };
        BrimetoConnect = new Feature(Import) { };
        BrimetoConnectMenu = new Feature(BrimetoConnect) { };
        BIMStyles = new Feature(BIM) { };
        Programme = new Feature(Projects) { };
        ProgrammeMenu = new Feature(Programme) { };
        ProgrammeBanner = new Feature(Programme) { };
        TaskTimeline = new Feature(Programme) { };
        ResourceTimeline = new Feature(Programme) { };
        EditTask = new Feature(Programme) { };
        Resources = new Feature(Projects) { };
        LibraryResources = new Feature(Resources) { };
        LibraryResourcesMenu = new Feature(LibraryResources) { };
        ProjectResources = new Feature(Resources) { };
        ProjectResourcesMenu = new Feature(ProjectResources) { };
        Shapes = new Feature(Projects) { };
        WorkZonesMenu = new Feature(Shapes) { };
        MeasurementsMenu = new Feature(Shapes) { };
        PathsMenu = new Feature(Shapes) { };
        Annotations = new Feature(Projects) { };
        AnnotationsMenu = new Feature(Annotations) { };
        Dashboards = new Feature(Projects) { };
        GIS = new Feature(Projects) { };
        GISMenu = new Feature(GIS) { };
        ProjectUsers = new Feature(Projects) { };
        SelectionSets = new Feature(Projects) { };
        SelectionSetsMenu = new Feature(SelectionSets) { };
        Views = new Feature(Projects) { };
        ViewStatesMenu = new Feature(Views) { };
        Sequences = new Feature(Projects) { };
        SequencesMenu = new Feature(Sequences) { };
        SelectionInspector = new Feature(Application) { };
        TaskInspector = new Feature(Programme) { };
        Interactives = new Feature(Projects) { };
        XR = new Feature(Projects) { };
        SensGrid = new Feature(Projects) { };
        LiveAsBuilt = new Feature(SensGrid);
        TwinTimeline = new Feature(LiveAsBuilt);
        TwinProjectsMenu = new Feature(LiveAsBuilt);
        TwinDevicesMenu = new Feature(LiveAsBuilt);
        TwinAlertsMenu = new Feature(LiveAsBuilt);

        // After the list is built, Application is set to Full; the setter recurses through
        // Children, and since each feature here descends from Application, all of them end at
        // Full.
        InitializeFeatureList();

        // This must be initialized after initializing the feature list.
        Application.Level = FeatureLevel.Full;
    }
}

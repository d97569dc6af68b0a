/*
 * Maps mesh index ranges back to entity ids, one array of per-instance records for each sub-mesh,
 * with an Offset array alongside. Of a record's fields, only entityId reaches JSON, written under
 * "name"; the index range, sub-mesh slot and bounds are runtime-only. The copy constructor gives
 * the copy its own arrays. SetupOldMapping flattens every entity id into OldInstanceEntityIds,
 * going through the sub-meshes in order and then the instances in order.
 */
using Newtonsoft.Json;
using System;

public struct ModelMappingData //Field order will be reflected in JSON. Write accordingly
{
    [JsonProperty("name")] public int entityId;
    [JsonIgnore] public int instanceId;
    [JsonIgnore] public byte subMesh;
    [JsonIgnore] public int indexInSubMesh;
    [JsonIgnore] public int firstIndex;
    [JsonIgnore] public int indexCount;
    [JsonIgnore] public VbBounds bounds;
    
    [JsonIgnore]
    public int EndIndex
    {
        // EndIndex is one past the last index. With firstIndex 10 and indexCount 5 it is 15.
        // Setting it to 20 keeps firstIndex and makes indexCount 10.
        readonly get => firstIndex + indexCount;
        set => indexCount = value - firstIndex;
    }

    public override readonly string ToString()
    {
        var output = nameof(ModelMappingData)
        + $"[{instanceId}]("
        + $"Entity={entityId}"
        + $", SubMesh[{subMesh}][{indexInSubMesh}]"
        + $", Indices={firstIndex}+{indexCount}={EndIndex}"
        + $", Bounds={bounds})";
        return output;
    }
}

public class ModelMapping
{
    public double[] Offset;

    public ModelMappingData[][] Mapping;

    [JsonIgnore] public int[] OldInstanceEntityIds { get; private set; }

    public ModelMapping() {}

    /// <summary>
    /// The elements are structs, so Array.Copy copies them by value. The copy gets new outer and
    /// inner arrays, and editing its records leaves the source untouched. A null source, or a null
    /// Offset or Mapping in it, leaves the matching field null.
    /// </summary>
    public ModelMapping(ModelMapping copyFrom)
    {
        if (copyFrom == null) return;
        if (copyFrom.Offset != null)
        {
            int length = copyFrom.Offset.Length;
            Offset = new double[length];
            Array.Copy(copyFrom.Offset, Offset, length);
        }
        if (copyFrom.Mapping != null)
        {
            int subMeshCount = copyFrom.Mapping.Length;
            Mapping = new ModelMappingData[subMeshCount][];
            for (int subMesh = 0; subMesh < subMeshCount; subMesh++)
            {
                ModelMappingData[] instances = copyFrom.Mapping[subMesh];
                ModelMappingData[] copy = new ModelMappingData[instances.Length];
                Array.Copy(instances, copy, instances.Length);
                Mapping[subMesh] = copy;
            }
        }
    }

    /// <summary>
    /// Mapping [[a,b],[c]] yields [a.entityId, b.entityId, c.entityId]. Any exception, such as from
    /// a null Mapping, is logged and not rethrown.
    /// </summary>
    public void SetupOldMapping()
    {
        try
        {
            ModelMappingData[][] mapping = Mapping;
            var totalInstances = 0;
            // The first pass only counts instances, so the flat array can be sized exactly before
            // the second pass fills it.
            for (int subMesh = 0; subMesh < mapping.Length; subMesh++)
            {
                totalInstances += mapping[subMesh].Length;
            }

            OldInstanceEntityIds = new int[totalInstances];
            var index = 0;
            for (int i = 0; i < mapping.Length; i++)
            {
                ModelMappingData[] subMesh = mapping[i];
                for (int instanceIndex = 0; instanceIndex < subMesh.Length; instanceIndex++)
                {
                    ModelMappingData instance = subMesh[instanceIndex];
                    OldInstanceEntityIds[index++] = instance.entityId;
                }
            }
        }
        catch (Exception e)
        {
            Log.Error(e);
        }
    }
}

namespace Brimeto.Technology.TrimBim
{
    /// <summary>
    /// One placed use of a geometry definition; every member is an index into the model's lists.
    /// </summary>
    public class GeometryInstance
    {
        public GeometryInstance(uint entityId, uint definitionId, uint localPlacementId, uint surfaceMaterialId, uint layerId)
        {
            EntityId = entityId;
            DefinitionId = definitionId;
            LocalPlacementId = localPlacementId;
            SurfaceMaterialId = surfaceMaterialId;
            LayerId = layerId;
        }

        public uint EntityId { get; }

        public uint DefinitionId { get; }

        public uint LocalPlacementId { get; }

        public uint SurfaceMaterialId { get; }

        public uint LayerId { get; }
    }
}

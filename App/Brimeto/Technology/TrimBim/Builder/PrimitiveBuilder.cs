using Tekla.Common.Geometry;

namespace Brimeto.Technology.TrimBim.Builder
{
    /// <summary>
    /// Placement helpers for building models from other models.
    /// </summary>
    public static class PrimitiveBuilder
    {
        /// <summary>
        /// The placement of an instance in the frame of the model placement: model placement, then
        /// the entity's global placement, then the instance's local placement.
        /// </summary>
        public static AffineTransform3 GetInstanceGlobalPlacement(AffineTransform3 modelPlacement, IModel model, uint instanceId)
        {
            var instance = model.Geometry.Instances[(int)instanceId];
            var entityPlacement = model.Entities.EntityInformations[(int)instance.EntityId].GlobalPlacement;
            var localPlacement = model.Geometry.LocalPlacements[(int)instance.LocalPlacementId];
            return modelPlacement.Transform(entityPlacement.Transform(localPlacement));
        }
    }
}

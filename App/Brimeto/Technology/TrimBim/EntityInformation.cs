using Tekla.Common.Geometry;

namespace Brimeto.Technology.TrimBim
{
    /// <summary>
    /// An entity (e.g. a wall): its identity, its class name (e.g. IfcWall) and its placement in the model.
    /// </summary>
    public class EntityInformation
    {
        public EntityInformation(BaseIdentifier identifier, string className, AffineTransform3 globalPlacement)
        {
            Identifier = identifier;
            ClassName = className;
            GlobalPlacement = globalPlacement;
        }

        public BaseIdentifier Identifier { get; }

        public string ClassName { get; }

        public AffineTransform3 GlobalPlacement { get; }
    }
}

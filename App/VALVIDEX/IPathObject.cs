namespace VALVIDEX
{
    /// <summary>
    /// A path shape in the scene that resources can follow.
    /// </summary>
    public interface IPathObject : IShapeObject<PathData>, ITransformer
    {
    }
}

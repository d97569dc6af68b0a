namespace SensGrid
{
    /// <summary>
    /// A response that wraps its items in a "data" array.
    /// </summary>
    public class DataArrayObject<T>
    {
        public T[] Data { get; set; }
    }
}

namespace dalbeVia.Core
{
    /// <summary>
    /// A device that content loaders need, registered with a ContentManager by its type.
    /// </summary>
    public interface IContentDevice
    {
    }
}

using System;

namespace dalbeVia.Core
{
    /// <summary>
    /// Fills a new object made by ObjectManager.CreateInstance before its constructor runs.
    /// </summary>
    public interface IObjectInitializer
    {
        void InitializeObject(Type InType, object InObject);
    }
}

using System.Collections.Generic;

namespace ToolsLibrary
{
    /// <summary>
    /// A dictionary whose values are read back typed. A missing key throws KeyNotFoundException.
    /// </summary>
    public class MyDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
        public T GetTypeData<T>(TKey key)
        {
            return (T)(object)this[key];
        }
    }
}

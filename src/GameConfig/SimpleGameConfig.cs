/*
 * Keeps values boxed in a string-keyed dictionary and casts them back to the requested type on
 * read.
 */
using System;
using System.Collections.Generic;
using Fennelia.Utilities;

namespace Fennelia.GameConfig
{
    /// <summary>
    /// Config values held in memory. Setting one raises OnChanged.
    /// </summary>
    public class SimpleGameConfig : ISimpleGameConfig
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public Action OnChanged { get; set; }

        public T GetValue<T>(string key, T defaultValue)
        {
            // A missing key gives defaultValue, but a stored value of another type makes the cast
            // throw instead of falling back.
            return _values.TryGetValue(key, out var value) ? (T)value : defaultValue;
        }

        public void SetValue<T>(string key, T value)
        {
            // An existing key is overwritten, and OnChanged fires on every set, even when the
            // value is unchanged.
            _values[key] = value;
            OnChanged.SafeInvoke();
        }
    }
}

/*
 * Flattens an object's fields into a name→string map using reflection. Each type's field list is
 * cached under a lock. A Dictionary<string, string> input is returned as the same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SYDENOR.Common.EventStreaming.Utils
{
    internal class ESKeyValueFormatter
    {
        private Dictionary<Type, FieldInfo[]> _cache = new Dictionary<Type, FieldInfo[]>();
        private readonly object _lock = new object();

        public Dictionary<string, string> ToKeyValuePairs(object request)
        {
            var alreadyFormed = request as Dictionary<string, string>;
            if (alreadyFormed != null)
            {
                return alreadyFormed;
            }
            var type = request.GetType();

            FieldInfo[] fields;
            lock (_lock)
            {
                if (!_cache.TryGetValue(type, out fields))
                {
                    // The first call for a type fills the cache, and later calls for that type
                    // reuse the field array without reflecting again.
                    _cache[type] = fields = type.GetRuntimeFields().ToArray();
                }
            }
            var res = new Dictionary<string, string>(fields.Length);
            foreach (var field in fields)
            {
                var value = field.GetValue(request);
                if (field.FieldType.GetTypeInfo().IsEnum)
                {
                    // Enums are written as their integer value, not their name.
                    res[field.Name] = ((int)value).ToString();
                }
                else if (value != null)
                {
                    res[field.Name] = value.ToString();
                }
                else
                {
                    // Null values are kept as null entries. EventModelFormatter skips these, so
                    // they never overwrite config values.
                    res[field.Name] = null;
                }
            }
            return res;
        }
    }
}

/*
 * Keeps a static table mapping each object to the field names marked read-only for it. An instance
 * wraps one object's entry and creates it on first use, and its chainable Add methods append names
 * to that entry. Entries stay until RemoveOverride or ClearAllOverrides removes them, so the
 * static dictionary keeps its key objects alive until then.
 */
using System.Collections.Generic;

namespace Deets
{
    public class ReadonlyFieldOverrides
    {
        private static readonly Dictionary<object, Dictionary<string, bool>> ObjectToReadonlyFieldOverrides = new();

        public static bool TryGetOverrides(object obj, out Dictionary<string, bool> overrides) => ObjectToReadonlyFieldOverrides.TryGetValue(obj, out overrides);
        public static void RemoveOverride(IItemData obj) => ObjectToReadonlyFieldOverrides.Remove(obj);
        public static void ClearAllOverrides() => ObjectToReadonlyFieldOverrides.Clear();

        private readonly Dictionary<string, bool> _overrides;

        public ReadonlyFieldOverrides(IItemData obj)
        {
            if (!TryGetOverrides(obj, out _overrides))
            {
                ObjectToReadonlyFieldOverrides.Add(obj, _overrides = new());
            }
        }
        
        public ReadonlyFieldOverrides AddReadonly(string name)
        {
            // Dictionary.Add throws when the name is already present; AddReadonlyIfNew is the
            // variant for names that may repeat.
            _overrides.Add(name, true);
            return this;
        }

        public ReadonlyFieldOverrides AddReadonlyIfNew(string name)
        {
            if (!_overrides.ContainsKey(name))
            {
                _overrides.Add(name, true);
            }
            return this;
        }
    }
}

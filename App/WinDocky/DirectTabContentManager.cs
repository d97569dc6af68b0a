/*
 * Resolves tab content IDs directly against a prefab database. Creation instantiates the matching
 * prefab through the base manager, which registers the instance, and titles are read from the
 * prefab.
 */
using UnityEngine;

namespace WinDocky
{
    public class DirectTabContentManager : TabContentManager
    {
        [field: SerializeField] public TabContentDatabase Prefabs { get; private set; }

        protected override bool CreateContentInstance(string id, Transform parent, out TabContent content)
        {
            // An unknown ID logs a warning and reports failure rather than throwing.
            if (!Prefabs.IdToPrefab.TryGetValue(id, out var prefab))
            {
                Debug.LogWarning($"TabContent '{id}' not found", this);
                content = null;
                return false;
            }

            content = InstantiateContent(prefab, parent);
            return true;
        }

        public override string ContentIdToTitle(string id)
        {
            // An unknown ID falls back to the ID itself as the title.
            if (!Prefabs.IdToPrefab.TryGetValue(id, out var prefab))
            {
                return id;
            }

            return prefab.Title;
        }
    }
}

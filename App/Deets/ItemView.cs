/*
 * Shows one item's fields as field views, filling fixed child views first and then dynamic views
 * created from prefabs. Set stores the manager and data and builds at once when the object is
 * active; otherwise OnEnable builds when it becomes active. Each build empties ActiveFields and
 * places every field the manager's filter passes. It then destroys views that were active before
 * but got no field this time. The manager's FieldViewList supplies prefabs and labels for created
 * views, and TryGetActiveField finds a placed view by its label text.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;
using WinDocky;

namespace Deets
{
    public class ItemView : MonoBehaviour, IItemView
    {
        /// <summary>
        /// Views holding a field in the current build; InitialiseField checks it so no view gets
        /// two fields in one pass.
        /// </summary>
        public HashSet<FieldView> ActiveFields { get; } = new HashSet<FieldView>();
        /// <summary>
        /// Slot i holds the created view under DynamicFieldParents[i], or null; entries past the
        /// parent count are overflow views under the last parent.
        /// </summary>
        public List<FieldView> DynamicFields { get; } = new List<FieldView>();
        
        [field: SerializeField] public RectTransform Transform { get; private set; }
        
        [field: Tooltip("Fields with specific pre-defined types. Set Count to 0 to automatically gather from children.")]
        [field: SerializeField] public List<FieldView> FixedFields { get; private set; }
        
        [field: Tooltip("Parent objects which fields any type can be instantiated under as required by the item data. If more fields are needed, they will be instantiated under the last parent.")]
        [field: SerializeField] public List<RectTransform> DynamicFieldParents { get; private set; }

        public IItemViewManager Manager { get; private set; }
        public IItemData ItemData { get; private set; }
        
        #region Editor
        
        /// <summary>
        /// Editor hook that fills in the RectTransform and, when FixedFields is empty, collects the
        /// FieldViews found in the children.
        /// </summary>
        protected virtual void OnValidate()
        {
            if (Transform == null)
                Transform = GetComponent<RectTransform>();
            
            if (FixedFields == null)
                FixedFields = new List<FieldView>();

            if (FixedFields.Count == 0)
                GetComponentsInChildren(FixedFields);
        }
        
        #endregion

        private bool _hasInitializedFields;
        
        public void Set(IItemViewManager manager,  IItemData data)
        {
            // Cleared so that a Set made while inactive leaves the build to OnEnable.
            _hasInitializedFields = false;

            // Ensure we have enough dynamic fields for the parents available
            while (DynamicFields.Count < DynamicFieldParents.Count)
                DynamicFields.Add(null);

            Manager = manager;
            ItemData = data;

            // Building needs the object active; otherwise OnEnable does it.
            if (gameObject.activeInHierarchy)
                InitialiseFields();
        }
        
        protected virtual void OnEnable()
        {
            if (!_hasInitializedFields && ItemData != null)
                InitialiseFields();
        }

        protected virtual void InitialiseFields()
        {
            _hasInitializedFields = true;
            
            // Starts as every previously active view, and ActiveFields is emptied, so the Contains
            // checks in this pass only see views placed now.
            var superfluousFields = ObjectPool.AcquireSet<FieldView>();
            
            superfluousFields.UnionWith(ActiveFields);
            ActiveFields.Clear();
            
            if (ItemData != null)
            {
                var fields = ItemData.GetFields();

                // The manager can drop fields here before any view is chosen.
                fields = Manager.Filter(fields);

                while (fields.MoveNext())
                {
                    var field = InitialiseField(fields.Current);
                    if (field != null)
                    {
                        ActiveFields.Add(field);
                    }
                }
            }

            // Limit the set of superfluous fields to ones we didn't use
            superfluousFields.ExceptWith(ActiveFields);
            
            foreach (var field in superfluousFields)
            {
                // Unity's null check also skips views that are already destroyed.
                if (field != null)
                {
                    // Teardown runs now because Unity's Destroy only takes effect at the end of
                    // the frame.
                    field.OnDestroy();
                    Destroy(field.gameObject);
                }
            }

            ObjectPool.Release(superfluousFields);
        }

        /// <summary>
        /// Order of preference: an unused fixed view that accepts the field, then the first dynamic
        /// slot not used this pass (its view is reused if it accepts the field and replaced
        /// otherwise), then a new view under the last parent. Example: with two fixed views and one
        /// parent, a third field that neither fixed view takes goes into slot 0, and a fourth gets
        /// a new view appended to DynamicFields.
        /// </summary>
        protected virtual FieldView InitialiseField(EventfulField value)
        {
            foreach (var field in FixedFields)
            {
                if (ActiveFields.Contains(field))
                    continue;

                if (value.ShouldSkipField(field.GetType()))
                    continue;
                
                if (field.TrySetField(value))
                {
                    ActiveFields.Add(field);
                    return field;
                }
            }

            // Without parents, a field that no fixed view takes gets no view.
            if (DynamicFieldParents.Count == 0)
                return null;
            
            for (var i = 0; i < DynamicFieldParents.Count; i++)
            {
                var dynamicField = DynamicFields[i];

                if (ActiveFields.Contains(dynamicField))
                    continue;

                if (dynamicField != null)
                {
                    if (!value.ShouldSkipField(dynamicField.GetType()))
                    {
                        if (dynamicField.TrySetField(value))
                        {
                            ActiveFields.Add(dynamicField);
                            return dynamicField;
                        }
                    }

                    // The old view cannot show this field, so it is replaced by a new one from the
                    // prefab list.
                    Destroy(dynamicField.gameObject);
                }
                   
                var dynamicParent = DynamicFieldParents[i];
                dynamicField = CreateField(value, dynamicParent);
                // May store null when CreateField fails; the next pass then finds the slot empty
                // and creates again.
                DynamicFields[i] = dynamicField;
                return dynamicField;
            }

            // Every slot is taken in this pass. The slot loop only revisits the first
            // DynamicFieldParents.Count entries, so overflow views are created anew on each build
            // and the old ones are destroyed as superfluous.
            var lastParent = DynamicFieldParents[^1];
            if (lastParent == null)
                return null;

            var parentlessDynamicField = CreateField(value, lastParent);
            DynamicFields.Add(parentlessDynamicField);
            return parentlessDynamicField;
        }

        /// <summary>
        /// Looks up a prefab for the field in the manager's FieldViewList, instantiates it under
        /// parent stretched to fill it, and on success adds a label and marks it active. Returns
        /// null if no prefab matches or the instance rejects the field.
        /// </summary>
        protected FieldView CreateField(EventfulField value, RectTransform parent)
        {
            if (!Manager.FieldViewList.TryGetView(value, out var fieldPrefab))
                return null;
            
            // false keeps the prefab's local layout relative to the new parent.
            var instantiatedField = Instantiate(fieldPrefab, parent, false);
            ((RectTransform)instantiatedField.transform).SetStretched();
            
            if (instantiatedField.TrySetField(value))
            {
                Manager.FieldViewList.InstantiateLabel(instantiatedField);
                ActiveFields.Add(instantiatedField);
                return instantiatedField;
            }

            Debug.LogError($"{instantiatedField} can't handle field {value}", this);
            return null;
        }

        /// <summary>
        /// Linear search by label text; with duplicate labels, which view wins follows HashSet
        /// enumeration order, which is unspecified.
        /// </summary>
        public bool TryGetActiveField(string label, out FieldView field)
        {
            foreach (var fieldView in ActiveFields)
            {
                if (fieldView.Label != null && fieldView.Label.Text == label)
                {
                    field = fieldView;
                    return true;
                }
            }

            field = null;
            return false;
        }
    }
}

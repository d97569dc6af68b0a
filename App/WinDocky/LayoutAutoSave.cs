/*
 * Keeps the layout named by Name saved. On enable it loads the stored layout, or the first preset
 * if none is stored. After each layout change it waits SaveDelay seconds with no further change,
 * then writes the serialized layout back. A pending save is written on disable or when the
 * application quits. AllowLoad and AllowSave switch loading and saving on or off.
 */
using System.Collections;
using UnityEngine;

namespace WinDocky
{
    /// <summary>
    /// Saves to a 'Current' layout when editor changes.
    /// </summary>
    [DefaultExecutionOrder(-1000)]
    public class LayoutAutoSave : MonoBehaviour
    {
        public const string Name = "Current";

        [field: SerializeField] public bool AllowLoad { get; set; } = true;
        [field: SerializeField] public bool AllowSave { get; set; } = true;
        [field: SerializeField] public float SaveDelay { get; private set; } = 15f;
        [field: SerializeField] public LayoutManager LayoutManager { get; private set; }
        [field: SerializeField] public LayoutSerializer LayoutSerializer { get; private set; }
        [field: SerializeField] public TabContentManager ContentManager { get; private set; }

        /// <summary>
        /// Raised only around LoadFromJson, so layout-change events fired during the load don't
        /// schedule a save.
        /// </summary>
        private bool _isLoading;
        private bool _isDirty;


        protected virtual void OnEnable()
        {
            Tab.OnTabDisabled += OnTabDisabled;
            LayoutManager.AfterLayoutChanged += OnLayoutChanged;
            Application.quitting += SaveIfDirty;

            if (AllowLoad)
            {
                _isLoading = true;
                string json = CustomLayouts.LoadByName(Name);
                
                // Load the first layout instead.
                if (string.IsNullOrWhiteSpace(json))
                    json = LayoutPresets.Layouts[0];
                
                LayoutSerializer.LoadFromJson(json);
                _isLoading = false;
            }
        }

        protected virtual void OnDisable()
        {
            Tab.OnTabDisabled -= OnTabDisabled;
            LayoutManager.AfterLayoutChanged -= OnLayoutChanged;
            Application.quitting -= SaveIfDirty;
            SaveIfDirty();
        }

        private void OnTabDisabled(Tab tab)
        {
            // When a tab is disabled, store its location to the current layout.
            LayoutManager.CurrentLayout?.StoreTabLocation(tab);
            OnLayoutChanged();
        }

        private void OnLayoutChanged()
        {
            if (_isLoading) return;
            if (!gameObject.activeInHierarchy)
                return;

            // Restarting the coroutine on each change debounces saving. With SaveDelay 15, changes
            // at 0 s and 10 s give one save at 25 s. The active check above matters because a
            // coroutine can't be started on an inactive object.
            StopAllCoroutines();
            StartCoroutine(WaitForInactivityThenSave());
        }

        ~LayoutAutoSave()
        {
            if (_isDirty)
                Save();
        }

        private IEnumerator WaitForInactivityThenSave()
        {
            // Set before the wait, so SaveIfDirty can still write the change if the object is
            // disabled or the app quits within the delay.
            _isDirty = true;
            yield return new WaitForSeconds(SaveDelay);
            Save();
        }

        private void SaveIfDirty()
        {
            if (_isDirty)
            {
                StopAllCoroutines();
                Save();
            }
        }

        private void Save()
        {
            // With AllowSave off, _isDirty stays true, so every later flush comes back here and
            // returns.
            if (!AllowSave)
                return;
        
            _isDirty = false;
            CustomLayouts.Save(LayoutSerializer.ToJson(Name), true, false);
        }
    }
}

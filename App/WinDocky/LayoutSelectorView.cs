/*
 * Shows the preset and custom layouts in a TMP dropdown, followed by two action entries, and turns
 * a selection into loading a layout, saving one or opening the custom layouts folder. A change to
 * the custom layouts only sets a flag, and Update rebuilds the list on the next frame. The Layouts
 * list holds the JSON of each listed layout at the same index as its dropdown option. The action
 * entries come straight after the layouts, so any index at or past Layouts.Count is read as a
 * Function value.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace WinDocky
{
    public class LayoutSelectorView : MonoBehaviour
    {
        [field: SerializeField] public TMP_Dropdown Dropdown { get; private set; }
        [field: SerializeField] public LayoutSerializer LayoutSerializer { get; private set; }

        [field: SerializeField] public PopupAnchor SaveDialogueAnchor { get; private set; }
        [field: SerializeField] public SaveLayoutDialogue SaveDialoguePrefab { get; private set; }

        /// <summary>
        /// The order must match the action options appended in RefreshDropdown, because the value
        /// is the dropdown index minus Layouts.Count.
        /// </summary>
        public enum Function
        {
            SaveLayout,
            OpenFolder,
        }

        /// <summary>
        /// JSON of each layout option, index-aligned with the dropdown options; a layout is added
        /// to both or to neither, so the two stay in step.
        /// </summary>
        readonly List<string> Layouts = new();
        bool _needsRefresh;

        protected virtual void Awake()
        {
            if (LayoutSerializer == null)
            {
                LayoutSerializer = LayoutSerializer.Instance;
            }

            // -1 leaves no option selected, so picking any entry, even the first, raises
            // onValueChanged.
            Dropdown.value = -1;
            Dropdown.onValueChanged.AddListener(OnValueSelected);

            CustomLayouts.OnLayoutsChangedMultithreaded += DelayedRefreshDropdown;
            // Queues the first fill for the next Update instead of building the list here.
            DelayedRefreshDropdown();
        }

        protected virtual void OnDestroy()
        {
            CustomLayouts.OnLayoutsChangedMultithreaded -= DelayedRefreshDropdown;
        }

        /// <summary>
        /// Presets come before custom layouts, and the two action options go last; OnValueSelected
        /// relies on that order.
        /// </summary>
        void RefreshDropdown()
        {
            Layouts.Clear();
            Dropdown.ClearOptions();

            foreach (string json in LayoutPresets.Layouts)
            {
                AddLayout(json);
            }

            foreach (string json in CustomLayouts.Layouts)
            {
                AddLayout(json);
            }

            Dropdown.options.Add(new TMP_Dropdown.OptionData("Save Layout"));
            Dropdown.options.Add(new TMP_Dropdown.OptionData("Open Folder"));
            _needsRefresh = false;
        }

        /// <summary>
        /// A JSON whose name can't be parsed is skipped, and an exception is logged, so one bad
        /// layout doesn't stop the rest from being listed.
        /// </summary>
        void AddLayout(string json)
        {
            try
            {
                if (!WindowGroupLayout.TryParseNameOrWarn(json, out string name))
                {
                    return;
                }

                Layouts.Add(json);
                Dropdown.options.Add(new TMP_Dropdown.OptionData(name));
            }
            catch (Exception ex)
            {
                Debug.LogException(ex, this);
            }
        }

        /// <summary>
        /// Only sets a flag because the subscribed event is named as multithreaded; the dropdown
        /// itself is rebuilt from Update.
        /// </summary>
        void DelayedRefreshDropdown()
        {
            _needsRefresh = true;
        }

        protected virtual void Update()
        {
            if (_needsRefresh)
            {
                RefreshDropdown();
            }
        }

        void OnValueSelected(int index)
        {
            if (index < 0)
            {
                return;
            }

            // Returns the dropdown to no selection without re-entering this handler, so the same
            // entry can be picked again. Example: with 3 layouts, index 3 maps to SaveLayout and
            // index 4 to OpenFolder.
            Dropdown.SetValueWithoutNotify(-1);

            if (index < Layouts.Count)
            {
                string json = Layouts[index];
                LayoutSerializer.LoadFromJson(json);
                return;
            }

            Function function = (Function)(index - Layouts.Count);
            switch (function)
            {
                case Function.SaveLayout:
                    SaveLayout();
                    break;

                case Function.OpenFolder:
                    Application.OpenURL("file:///" + CustomLayouts.DirectoryPath);
                    break;

                default:
                    Debug.Log($"Unhandled Function: {function}");
                    break;
            }
        }

        void SaveLayout()
        {
            // method fallback
            if (SaveDialoguePrefab == null)
            {
                SaveLayout("Custom");
                return;
            }

            // The dialogue is created under this object, placed by SaveDialogueAnchor and
            // prefilled with "Custom", and it calls SaveLayout(name) when its save button is
            // clicked.
            SaveDialogueAnchor
                .Instantiate(SaveDialoguePrefab, transform)
                .Show("Custom", SaveLayout);
        }

        void SaveLayout(string name)
        {
            // Serialises the current scene under the given name and hands the JSON to
            // CustomLayouts.Save.
            CustomLayouts.Save(LayoutSerializer.ToJson(name), true, true);
        }
    }
}

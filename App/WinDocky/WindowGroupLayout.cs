/*
 * Saved layout of a whole window group: a name, a WindowLayout for each window under the root, a
 * location for each tab and a default location for tabs with no stored entry. GatherFromScene
 * rebuilds the windows list and updates tab locations from the live hierarchy. Tab locations are
 * kept across gathers and looked up through an ID dictionary built on first use. JSON goes through
 * Newtonsoft, and TryParseName pulls only the name out of raw JSON without deserialising it.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WinDocky
{
    [Serializable]
    public class WindowGroupLayout
    {
        public string Name;
        public List<WindowLayout> Windows;
        public TabLocation DefaultTabLocation;
        public List<TabLocation> TabLocations;

        [JsonIgnore]
        Dictionary<string, TabLocation> _tabIdToLocation;
        [JsonIgnore]
        public Dictionary<string, TabLocation> TabIdToLocation
        {
            get
            {
                if (_tabIdToLocation == null)
                {
                    _tabIdToLocation = new();
                    if (TabLocations != null)
                    {
                        foreach (TabLocation loc in TabLocations)
                        {
                            // Dictionary.Add throws if TabLocations holds the same ID twice.
                            _tabIdToLocation.Add(loc.ID, loc);
                        }
                    }
                }
                return _tabIdToLocation;
            }
        }

        /// <summary>
        /// Leaves every field null; Newtonsoft uses it when deserialising, and
        /// LayoutSerializer.ToJson uses it for a blank layout.
        /// </summary>
        public WindowGroupLayout()
        {
        }

        public WindowGroupLayout(string name)
        {
            this.Name = name;
            this.Windows = new();
            this.TabLocations = new();
            this.DefaultTabLocation = new()
            {
                NormalizedWindowArea = new(0f, 0f, 1f, 1f),
                NormalizedPanelArea = new(0f, 0f, 0.3f, 1f),
            };
        }

        /// <summary>
        /// Windows are replaced on each gather, while tab locations are only added or updated, so
        /// entries for tabs no longer in the scene remain.
        /// </summary>
        public void GatherFromScene(RectTransform root)
        {
            Rect rootArea = root.GetWorldRect();
            GatherWindowsFromScene(root, rootArea);
            GatherTabsFromScene(root, rootArea);
        }

        void GatherWindowsFromScene(RectTransform root, Rect rootArea)
        {
            if (Windows == null)
            {
                Windows = new();
            }
            else
            {
                Windows.Clear();
            }

            // Includes inactive windows; windows without a child produce null and are skipped.
            Window[] windows = root.GetComponentsInChildren<Window>(true);
            foreach (Window window in windows)
            {
                WindowLayout layout = WindowLayout.FromScene(window, rootArea);
                if (layout != null)
                {
                    Windows.Add(layout);
                }
            }
        }

        void GatherTabsFromScene(RectTransform root, Rect rootArea)
        {
            Tab[] tabs = root.GetComponentsInChildren<Tab>(true);
            foreach (Tab tab in tabs)
            {
                StoreTabLocation(tab, rootArea);
            }
        }

        /// <summary>
        /// For a tab in a non-root window, the area is taken from the dockable holding that window
        /// rather than from the window itself.
        /// </summary>
        public void StoreTabLocation(Tab tab)
        {
            if (tab.Content == null)
            {
                return;
            }

            IDockable root = tab.GetRoot();
            if (root is Window window
                && !window.IsRoot
                && window.Transform.parent.TryGetComponent(out IDockable parent))
            {
                root = parent;
            }

            Rect rootArea = root.Transform.GetWorldRect();

            StoreTabLocation(tab, rootArea);
        }

        void StoreTabLocation(Tab tab, Rect rootArea)
        {
            if (tab == null || tab.Content == null)
            {
                return;
            }

            TabLocation loc = GetOrCreateTabLocation(tab.Content.ID);
            loc.FromScene(tab.Content, rootArea);
        }

        TabLocation GetOrCreateTabLocation(string id)
        {
            Dictionary<string, TabLocation> dict = TabIdToLocation;
            if (!dict.TryGetValue(id, out TabLocation loc))
            {
                loc = new() { ID = id };
                if (TabLocations == null)
                {
                    TabLocations = new();
                }
                TabLocations.Add(loc);
                dict.Add(id, loc);
            }
            return loc;
        }

        /// <summary>
        /// IDs with no stored entry fall back to DefaultTabLocation.
        /// </summary>
        public TabLocation GetTabLocation(string id)
        {
            if (!TabIdToLocation.TryGetValue(id, out TabLocation loc))
            {
                return DefaultTabLocation;
            }

            return loc;
        }

        public static WindowGroupLayout FromJson(string json)
        {
            return JsonConvert.DeserializeObject<WindowGroupLayout>(json);
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Same as TryParseName, but logs a warning that includes the JSON when parsing fails.
        /// </summary>
        public static bool TryParseNameOrWarn(string json, out string name)
        {
            if (TryParseName(json, out name))
            {
                return true;
            }

            Debug.LogWarning($"Unable to parse layout name from: {json}");
            return false;
        }

        /// <summary>
        /// Finds the first "Name": key and returns the text between the next two double quotes.
        /// Example: {"Name":"Wide","Windows":[]} yields Wide. It returns false when the key or
        /// either quote is missing.
        /// </summary>
        public static bool TryParseName(string json, out string name)
        {
            const string nameKey = "\"Name\":";
            int start = json.IndexOf(nameKey);
            if (start < 0)
            {
                name = null;
                return false;
            }

            start += nameKey.Length;
            start = json.IndexOf('"', start);
            if (start < 0)
            {
                name = null;
                return false;
            }
            start++;

            int end = json.IndexOf('"', start);
            if (end < 0)
            {
                name = null;
                return false;
            }

            name = json[start..end];
            return true;
        }
    }
}

// The project scene's measurements, paths and visibility sets windows, and the views that bind through an installer of
// their own: visibility settings, selection visibility, the notifications list, the location markers' labels and the
// interactive mode's canvas. Built by ProjectScene as the other windows and views there are.
using UnityEngine;
using Zenject;

namespace Player
{
    public static partial class Scenes
    {
        /// <summary>The windows and views above on the project scene's canvas.</summary>
        static void Menus(SceneContext context, GameObject canvas)
        {
            // The measurements window, with its installer's distance and surface area icons; the paths and visibility sets windows.
            var measurementIcons = new MeasurementsMenuIcons();
            foreach (var icon in new[] { "Distance", "SurfaceArea" }) SetProperty(measurementIcons, icon, new Deets.TextureFieldData());
            MenuWindow(canvas, "MeasurementsMenu", typeof(MeasurementsMenuInstaller), window => SetProperty(window.GetComponent<MeasurementsMenuInstaller>(), "Icons", measurementIcons));
            MenuWindow(canvas, "PathsMenu", typeof(PathsMenuInstaller));
            MenuWindow(canvas, "VisibilitySetsMenu", typeof(VisibilitySetMenuInstaller));
            // Each view with its installer (the view and its controller), run by the scene's context. The visibility settings' toggles
            // lie in rows two by two, the path range dropdown beside the last.
            var visibility = View<VisibilitySettingsView>(canvas, "VisibilitySettings");
            AddInstaller(context, visibility.gameObject.AddComponent<VisibilitySettingsViewsInstaller>());
            Rows(visibility, new[] { "MeasurementsToggle", "WorkzonesToggle" }, new[] { "PathsToggle", "AnnotationsToggle" }, new[] { "DashboardToggle", "SectioningToggle" },
                new[] { "BIMVisualisationToggle", "ObjectStreamIconToggle" }, new[] { "ObjectStreamLabelToggle", "ObjectStreamAlarmToggle" }, new[] { "ObjectStreamPathToggle", "PathRangeDropdown" });
            // The selection visibility's hide toggles lie side by side above its button for all objects.
            var selectionVisibility = View<SelectionVisibilityView>(canvas, "SelectionVisibility");
            AddInstaller(context, selectionVisibility.gameObject.AddComponent<SelectionVisibilityViewInstaller>());
            Rows(selectionVisibility, new[] { "HideSelectedObjectsToggle", "HideUnselectedObjectsToggle" }, new[] { "HideAllObjectsButton" });
            // The notifications list: its jobs tab scrolls (to the top when shown) over the rows, copies of its item template.
            var notifications = View<NotificationsView>(canvas, "Notifications");
            AddInstaller(context, notifications.gameObject.AddComponent<NotificationsViewInstaller>());
            var jobs = View<UnityEngine.UI.ScrollRect>(notifications.gameObject, "Jobs");
            ((IPlaceholderParts)jobs).MakePlaceholderParts();
            jobs.verticalScrollbar = View<UnityEngine.UI.Scrollbar>(jobs.gameObject, "Scrollbar");
            // The all-jobs toggle lies along its top, the jobs tab below it: its scrollbar (its image takes the pointer) along its right
            // edge, beside its viewport (its image takes the wheel where no row lies), whose content is as high as its rows, which lie
            // one below another from its top, those past the viewport masked, as a scroll view's are: a job's arrow, name and button
            // side by side above its steps, a row each.
            Row(notifications, 0.9f, 1, "AllJobsToggle");
            WinDocky.UIExtensions.SetAnchorRect((RectTransform)jobs.transform, new Rect(0, 0, 1, 0.9f));
            jobs.verticalScrollbar.gameObject.AddComponent<UnityEngine.UI.Image>();
            WinDocky.UIExtensions.SetAnchorRect(jobs.viewport, new Rect(0, 0, 0.9f, 1));
            jobs.viewport.gameObject.AddComponent<UnityEngine.UI.RectMask2D>();
            jobs.viewport.gameObject.AddComponent<UnityEngine.UI.Image>();
            WinDocky.UIExtensions.SetAnchorRect((RectTransform)jobs.verticalScrollbar.transform, new Rect(0.9f, 0, 0.1f, 1));
            jobs.content.gameObject.AddComponent<UnityEngine.UI.ContentSizeFitter>().verticalFit = UnityEngine.UI.ContentSizeFitter.FitMode.PreferredSize;
            Column(jobs.content);
            var jobRow = Column(Prefab<NotificationsViewJobItem>("JobsItemTemplate"));
            SetProperty(jobRow, "SubItemTemplate", InspectorRow(Prefab<NotificationsViewJobSubItem>("SubItemTemplate")));
            for (var i = 0; i < 3; i++) Placeholders.FillHierarchy(jobRow.gameObject);
            var jobHeader = InspectorRow(View<RectTransform>(jobRow.gameObject, "Header"));
            jobHeader.SetAsFirstSibling();
            foreach (var part in new Component[] { jobRow.ToggleDropdown, jobRow.Text, jobRow.Button }) part.transform.SetParent(jobHeader, false);
            Row(jobHeader, 0, 1, "ToggleDropdown", "Text", "Button");
            Column(jobRow.ContentRoot);
            var jobsTab = new NotificationsView.JobsTab();
            SetProperty(jobsTab, "ScrollRect", jobs);
            SetProperty(jobsTab, "ContentRoot", jobs.content);
            SetProperty(jobsTab, "ItemTemplate", jobRow);
            SetProperty(notifications, "Jobs", jobsTab);
            // The location markers' labels follow the main camera (none is set).
            PlaceholderFill.LeaveUnset(typeof(LocationMarkerLabelsView), "Camera");
            AddInstaller(context, View<LocationMarkerLabelsView>(canvas, "LocationMarkerLabels").gameObject.AddComponent<LocationMarkerInstaller>());
            AddInstaller(context, View<InteractiveCanvas>(canvas, "InteractiveCanvas").gameObject.AddComponent<InteractiveCanvasInstaller>());
        }
    }
}

// The views of the project scene and the project menu that their controllers use and the scene files hold: the task
// timeline's histogram, the snap settings, the screenshot button, the sun settings, the inspector's colour fields with
// their picker popup, the hierarchy's opacity slider popup, the toggle popups' titles and the folder locations popup's
// content; the rows of the PDS filter's dropdowns.
using System.Collections.Generic;
using System.Linq;
using Deets;
using UnityEngine;
using WinDocky;

namespace Player
{
    public static partial class Scenes
    {
        /// <summary>The project scene's views of this file, on its canvas.</summary>
        static void Views(GameObject canvas)
        {
            // The task timeline's histogram of the tasks under way each day of the project, behind its scrollbar (which spans the project).
            var ganttScrollbar = canvas.GetComponentInChildren<TaskTimelineInstaller>(true).GetComponentInChildren<HorizontalMinMaxScrollbar>(true);
            var histogram = View<HistogramView>(ganttScrollbar.gameObject, "Histogram");
            histogram.rectTransform.SetStretched();
            histogram.transform.SetAsFirstSibling();
            // The PDS filter's searchable dropdowns list their values in rows.
            var pdsFilter = canvas.GetComponentInChildren<PDSFilterViewFactory>(true).Prefab.gameObject;
            for (var i = 0; i < 3; i++) Placeholders.FillHierarchy(pdsFilter);
            foreach (var dropdown in pdsFilter.GetComponentsInChildren<SearchableDropdown>(true)) dropdown.GetComponentInChildren<RecyclingListView>(true).ChildPrefab = Prefab<SearchableDropdownItem>("DropdownItem");
            // The snap settings, shown while a shape tool draws; the toolbar's screenshot button.
            var snap = View<SnapSettingsView>(canvas, "SnapSettings");
            var screenshot = View<CameraScreenshotButton>(canvas, "CameraScreenshot");
            // The sun settings: its item's fields are copies of the toggle and slider templates of its list.
            var sun = View<VALVIDEX.SunSettingsView>(canvas, "SunSettings");
            var sunFields = ScriptableObject.CreateInstance<FieldViewList>();
            SetProperty(sunFields, "LabelledFieldView", Prefab<LabelledFieldView>("Label"));
            SetProperty(sunFields, "FieldViews", new List<FieldView> { Prefab<ToggleFieldView>("Toggle"), Prefab<SliderFieldView>("Slider") });
            SetProperty(sun, "FieldViewList", sunFields);
            var sunItem = View<ItemView>(sun.gameObject, "Item");
            SetProperty(sunItem, "FixedFields", new List<FieldView>());
            SetProperty(sunItem, "DynamicFieldParents", new List<RectTransform> { (RectTransform)sunItem.transform });
            SetProperty(sun, "ItemView", sunItem);
            for (var i = 0; i < 3; i++) foreach (var part in new Component[] { snap, screenshot, sun }) Placeholders.FillHierarchy(part.gameObject);
            // Its rows lie one below another in its cell, each its label's text, button and field side by side, a slider beside its input.
            FieldRows(sunItem, sunFields);
            Row(sunFields.FieldViews.OfType<SliderFieldView>().Single(), 0, 1, "Slider", "InputField");
            // The inspectors' colour fields (in the field list they share: a zone's, a material's colour, before the binary toggle
            // that comes last) and the colour picker popup they open.
            var inspectorFields = canvas.GetComponentInChildren<TaskInspectorInstaller>(true).GetComponent<InspectorView>().FieldViewList.FieldViews;
            inspectorFields.Insert(inspectorFields.Count - 1, Prefab<ColorPickerFieldView>("ColourPicker"));
            PopupFactory<ColourPickerViewFactory>(canvas, "ColourPickerPopup", Popup<ColourPickerView>("ColourPickerView"));
            // The media viewer popup, which an inspector's image or video field opens to show its content whole.
            PopupFactory<MediaViewerFactory>(canvas, "MediaViewerPopup", Popup<MediaViewer>("MediaViewer"));
            // The hierarchy's opacity slider popup (a model row's opacity button opens it).
            PopupFactory<OpacitySliderViewFactory>(canvas, "OpacitySliderPopup", Popup<OpacitySliderView>("OpacitySliderView"));
            // The toggle popups' titles; the folder locations popup's content.
            var folders = canvas.GetComponentInChildren<FolderLocationPopup>(true).Target.Prefab;
            Set(folders, "<Title>k__BackingField", "Folder Locations");
            Set(canvas.GetComponentInChildren<PreferencesPopup>(true).Target.Prefab, "<Title>k__BackingField", "Preferences");
            FolderLocations(folders);
        }

        /// <summary>The folder locations popup's content: a folder picker for each of the program's folders, in its labelled row.</summary>
        static void FolderLocations(PopupContent content)
        {
            var view = content.gameObject.AddComponent<FolderLocationView>();
            foreach (var name in new[] { "VideoFolder", "ScreenshotFolder", "ProgrammeFolder", "LorsaniaCacheFolder" })
            {
                var label = View<LabelledFieldView>(content.gameObject, name + "Label");
                var picker = View<PickerFieldView>(content.gameObject, name);
                SetProperty(picker, "Label", label);
                SetProperty(view, name, picker);
            }
            for (var i = 0; i < 3; i++) Placeholders.FillHierarchy(content.gameObject);
            // Its rows lie one below another, as a settings panel's do: each label's text, button and picker side by side, the picker's
            // value, its picker button and its open-folder button side by side, its error over it.
            content.gameObject.AddComponent<UnityEngine.UI.VerticalLayoutGroup>();
            foreach (var label in content.GetComponentsInChildren<LabelledFieldView>(true)) Row(InspectorRow(label), 0, 1, "LabelText", "Button", "FieldParent");
            foreach (var picker in content.GetComponentsInChildren<PickerFieldView>(true)) Row(Stretched(picker), 0, 1, "ValueText", "OpenPickerButton", "OpenFolderButton");
        }

        /// <summary>A settings panel's item: its fields' rows (copies of the list's label row) share its height one below another, each
        /// its label's text, button and field side by side, the field's parts over it.</summary>
        static void FieldRows(ItemView item, FieldViewList fields)
        {
            item.gameObject.AddComponent<UnityEngine.UI.VerticalLayoutGroup>();
            Row(InspectorRow(fields.LabelledFieldView), 0, 1, "LabelText", "Button", "FieldParent");
            foreach (var field in fields.FieldViews) InspectorRow(field);
        }
    }
}

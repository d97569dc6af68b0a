/*
 * A GIS layer settings panel. The controller listens to the events for base imagery, buildings, 3D
 * tiles, elevation, normals, opacity and quality, and writes state back through the Set methods.
 * The panel also lists layers with per-layer callbacks and hosts pickers for adding a layer from a
 * URL or a file.
 */
using System;
using Deets;
using UnityEngine;
using UnityEngine.Events;

public interface IGisLayerView {
   event Action<string> OnBaseImageryChanged;
   event Action<bool> OnOsmBuildingsEnabled;
   event Action<bool> OnGoogle3dTilesEnabled;
   event Action<bool> OnElevationEnabled;
   event Action<bool> OnNormalsEnabled;
   event Action<float> OnGlobalImageryOpacityChanged;
   event Action<float> OnBaseImageryOpacityChanged;
   event Action<int> OnQualityChanged;

   /// <summary>
   /// Web layer name and URL edits arrive wrapped in MixedValue.
   /// </summary>
   event Action<MixedValue<string>> OnWebLayerNameEndEdit;
   event Action<MixedValue<string>> OnWebLayerUrlEndEdit;
   event Action<bool> OnWebLayerSecureChanged;
   event Action OnPickLayerUrl;
   event Action OnPickLayerFile;

   /// <summary>
   /// raiseEvent decides whether setting the control also fires the matching change event.
   /// </summary>
   void SetBaseMap(string name, bool raiseEvent);
   void SetUseOsmBuildings(bool useOsmBuildings, bool raiseEvent);
   void SetUseGoogle3dTiles(bool useGoogle3DTiles, bool raiseEvent);
   void SetUseElevation(bool useElevation, bool raiseEvent);
   void SetUseNormals(bool useNormals, bool raiseEvent);
   /// <summary>
   /// Opacity values are passed as percentages.
   /// </summary>
   void SetGlobalImageryOpacitySlider(float percentage, bool raiseEvent);
   void SetBaseMapOpacitySlider(float percentage, bool raiseEvent);
   /// <summary>
   /// Quality is passed as an int.
   /// </summary>
   void SetQualityToggleValue(int quality, bool raiseEvent);
   /// <summary>
   /// Limits the layer types offered when a layer is added.
   /// </summary>
   void SetSupportedLayerTypes(string[] supportedLayerTypes);

   /// <summary>
   /// Returns the new row, which RemoveLayer later takes back; the callbacks cover rename,
   /// visibility, opacity, move up, move down, edit and remove.
   /// </summary>
   GisLayerViewItem AddLayer(string label, bool isVisible, bool canControlOpacity, float currentOpacity, UnityAction<string> onRename, UnityAction<bool> onVisibleChanged, UnityAction<float> onOpacityChanged, UnityAction onMoveUp, UnityAction onMoveDown, UnityAction onEdit, UnityAction onRemove);
   void RemoveLayer(GisLayerViewItem layer);
   /// <summary>
   /// Removes every listed layer row.
   /// </summary>
   void Clear();

   /// <summary>
   /// Opens the URL or file picker for a layer type; onCancel may be left null.
   /// </summary>
   void PickLayerUrl(string heading, string apply, string name, string url, bool isSecure, VBLayerTypes layerType, Action onAdd, Action onCancel = null);
   void PickLayerFile(string initialPath, string heading, string apply, VBLayerTypes layerType, Action onAdd, Action onCancel = null);

   /// <summary>
   /// Field views for a layer's name, URL, secure flag, file and type.
   /// </summary>
   IInputFieldView NameField { get; }
   IInputFieldView UrlField { get; }
   IToggleFieldView IsSecureField { get; }
   IPickerFieldView FilePickerField { get; }
   IDropdownFieldView LayerTypeField { get; }
}

/*
 * Keeps a layer-list view in step with the GIS data held by a data controller, and turns user
 * edits in that view into calls on that controller. The constructor subscribes to the controller's
 * data, layer and normals events and wires most view events straight to controller setters.
 * Initialize pushes any data that already exists into the view. Each layer change rebuilds every
 * row from the data sorted by Order. Row callbacks edit the GisLayer objects in place and then
 * call ChangeLayers. IgnoreLayer is shared between the edit dialogs and the uniqueness checks, so
 * a layer being edited does not clash with its own name or source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Deets;
using UnityEngine;

public class GisLayerViewController : IDisposable, IInitializable, Zenject.IInitializable
{
	/// <summary>
	/// Only these two types can be picked. The view receives their names, and the index chosen in
	/// its type field is read back as a position in this array, so both arrays keep the same order.
	/// </summary>
	static readonly VBLayerTypes[] SupportedLayers = {VBLayerTypes.ArcGisImagery, VBLayerTypes.ArcGisElevation};
	static readonly string[] SupportedLayerNames = Array.ConvertAll(SupportedLayers, layer => layer.ToString());

	public readonly IGisDataController DataController;
	public readonly IGisLayerView LayerView;
	public readonly ICoroutineRunner CoroutineHost;

	/// <summary>
	/// Maps each shown layer to its row; it is emptied and refilled on every layer change.
	/// </summary>
	readonly Dictionary<GisLayer, GisLayerViewItem> LayerToItemView = new Dictionary<GisLayer, GisLayerViewItem>();
	/// <summary>
	/// Layers in ascending Order; MoveLayer uses a layer's position here to find its neighbour, and
	/// it sets the up/down flags.
	/// </summary>
	readonly List<GisLayer> SortedLayers = new List<GisLayer>();

	public ProjectGisData ProjectGisData => DataController.ProjectGisData;

	public GisLayer IgnoreLayer { get; private set; }

	public GisLayerViewController(IGisDataController dataController, IGisLayerView layerView, ICoroutineRunner coroutineHost)
	{
		DataController = dataController;
		LayerView = layerView;
		CoroutineHost = coroutineHost;
		DataController.OnDataCreated += GisDataChanged;
		DataController.OnLayersChanged += GisLayersChanged;
		DataController.OnTerrainNormalsChanged += GisNormalsChanged;
		LayerView.SetSupportedLayerTypes(SupportedLayerNames);
		LayerView.OnPickLayerUrl += AddLayer;
		LayerView.OnPickLayerFile += AddLayerFromLocalFile;
		LayerView.OnWebLayerNameEndEdit += NameChanged;
		LayerView.OnWebLayerUrlEndEdit += UrlChanged;
		// From here on, view events call controller methods directly, with no handling in this
		// class.
		LayerView.OnOsmBuildingsEnabled += DataController.EnableOsmBuildings;
		LayerView.OnGoogle3dTilesEnabled += DataController.EnableGoogle3dTiles;
		LayerView.OnElevationEnabled += DataController.SetElevation;
		LayerView.OnNormalsEnabled += DataController.SetUseNormals;
		LayerView.OnBaseImageryChanged += DataController.SetBaseMap;
		LayerView.OnGlobalImageryOpacityChanged += DataController.SetGlobalImageryOpacity;
		LayerView.OnBaseImageryOpacityChanged += DataController.SetBaseMapOpacity;
		LayerView.OnQualityChanged += DataController.SetQuality;
	}

	public void Initialize()
	{
		// Data may exist before this runs; without this call the view would keep its defaults
		// until the next OnDataCreated.
		if (DataController.ProjectGisData is ProjectGisData data)
			GisDataChanged(data);
	}

	public void Dispose()
	{
		DataController.OnDataCreated -= GisDataChanged;
		DataController.OnLayersChanged -= GisLayersChanged;
		DataController.OnTerrainNormalsChanged -= GisNormalsChanged;
	}

	int GetNextOrder()
	{
		// The next Order is one past the highest, e.g. Orders 0, 3, 5 give 6, and no layers gives
		// 0.
		return ProjectGisData.Layers.IsNullOrEmpty()
			? 0
			: ProjectGisData.Layers.Max(layer => layer.Order) + 1;
	}

	/// <summary>
	/// Pushes every global setting into the view, then rebuilds the layer rows and the normals
	/// toggle from the same data.
	/// </summary>
	void GisDataChanged(ProjectGisData projectGisData)
	{
		LayerView.SetBaseMap(projectGisData.BaseMap, false);
		LayerView.SetUseOsmBuildings(projectGisData.UseOsmBuildings, false);
		LayerView.SetUseGoogle3dTiles(projectGisData.UseGoogle3dTiles, false);
		LayerView.SetUseElevation(projectGisData.TerrainElevation, false);
		LayerView.SetGlobalImageryOpacitySlider(projectGisData.GlobalImageryOpacity, false);
		LayerView.SetBaseMapOpacitySlider(projectGisData.BaseMapOpacity, false);
		LayerView.SetQualityToggleValue(projectGisData.Quality, false);
		GisLayersChanged(projectGisData);
		GisNormalsChanged(projectGisData);
	}

	void GisLayersChanged(ProjectGisData projectGisData)
	{
		// The view and both caches are cleared first so rows of removed layers do not linger and
		// the Add below cannot meet a key from an earlier pass.
		LayerView.Clear();
		LayerToItemView.Clear();
		SortedLayers.Clear();
		SortedLayers.AddRange(projectGisData.Layers);
		// Orders 2, 0, 1 give rows in the order 0, 1, 2; List.Sort is not stable, so layers with
		// equal Order have no fixed order.
		SortedLayers.Sort((x, y) => x.Order.CompareTo(y.Order));
		for (int i = 0; i < SortedLayers.Count; ++i)
		{
			GisLayer layer = SortedLayers[i];
			GisLayerViewItem itemView = CreateLayerView(layer);
			// The first row cannot move up and the last cannot move down; a single layer gets both
			// flags false.
			itemView.CanMoveUp = i > 0;
			itemView.CanMoveDown = i < SortedLayers.Count - 1;
			LayerToItemView.Add(layer, itemView);
		}
	}

	void GisNormalsChanged(ProjectGisData projectGisData)
	{
		LayerView.SetUseNormals(projectGisData.TerrainNormals, false);
	}

	GisLayerViewItem CreateLayerView(GisLayer layer)
	{
		// Each callback captures this layer, so the edits change that GisLayer object itself
		// before ChangeLayers is called.
		return LayerView.AddLayer(layer.Name, layer.Visible, layer.CanControlOpacity, layer.Opacity,
			name =>
			{
				layer.Name = name;
				DataController.ChangeLayers();
			},
			isOn => { DataController.SetLayerVisibility(layer, isOn); },
			opacity => { DataController.SetLayerOpacity(layer, opacity); },
			() => { MoveLayerUp(layer); },
			() => { MoveLayerDown(layer); },
			() =>
			{
				// Set before a dialog opens so NameChanged and UrlChanged skip this layer; both
				// Apply and cancel clear it again.
				IgnoreLayer = layer;
				// URL layers reopen the URL dialog with their current values; file layers reopen
				// the file picker, and a new pick also renames the layer after the file.
				if(layer.IsUrl)
				{
					LayerView.PickLayerUrl("Edit Layer", "Apply", layer.Name, layer.Source, layer.IsSecure, layer.LayerType,
						() =>
						{
							layer.Name = LayerView.NameField.Text;
							layer.Source = LayerView.UrlField.Text;
							layer.IsSecure = LayerView.IsSecureField.MixedValueOrDefault();
							// The type changes only when the chosen index lies inside
							// SupportedLayers; otherwise the layer keeps its old type.
							if(SupportedLayers.TryGet(LayerView.LayerTypeField.Value, out VBLayerTypes type))
								layer.LayerType = type;
							DataController.ChangeLayers();
							IgnoreLayer = null;
						}, () => { IgnoreLayer = null; });
				}
				else
				{
					LayerView.PickLayerFile(layer.Source, "Pick Layer", "Apply", layer.LayerType, () =>
					{
						layer.Source = LayerView.FilePickerField.Value;
						layer.Name = System.IO.Path.GetFileNameWithoutExtension(layer.Source);
						if (SupportedLayers.TryGet(LayerView.LayerTypeField.Value, out VBLayerTypes type))
							layer.LayerType = type;
						DataController.ChangeLayers();
						IgnoreLayer = null;
					}, () => { IgnoreLayer = null; });
				}
			},
			() =>
			{
				// Removal needs confirmation; only the Remove button calls RemoveLayer.
				var popupView = IPopupFactory<IUserInputView>.Create();
				popupView.Title = "Remove Layer?";
				popupView.AddMultiLineTextField(layer.Name)
					.Set(layer.Source);
				popupView.AddButton("Remove", () => { DataController.RemoveLayer(layer); }, false, false, true);
				popupView.AddCancelButton();
			});
	}

	void MoveLayerUp(GisLayer layer)
	{
		MoveLayer(layer, -1);
	}
	
	void MoveLayerDown(GisLayer layer)
	{
		MoveLayer(layer, 1);
	}

	/// <summary>
	/// Swaps Order with the layer move steps away in SortedLayers, e.g. moving up index 2 (Order 7)
	/// past index 1 (Order 4) leaves them at 4 and 7. At either end TryGet fails and nothing
	/// changes.
	/// </summary>
	void MoveLayer(GisLayer layer, int move)
	{
		int layerIndex = SortedLayers.IndexOf(layer);
		if (layerIndex >= 0 && SortedLayers.TryGet(layerIndex + move, out GisLayer otherLayer))
		{
			(layer.Order, otherLayer.Order) = (otherLayer.Order, layer.Order);
			DataController.ChangeLayers();
		}
	}

	void NameChanged(MixedValue<string> mixed)
	{
		string name = mixed.ValueOrDefault();
		// Any other layer with the same name flags the field; IgnoreLayer is null while adding, so
		// every layer is compared.
		int index = ProjectGisData.Layers.FindIndex(layer => !ReferenceEquals(layer, IgnoreLayer) && layer.Name == name);
		LayerView.NameField.Value.Error.Value = index >= 0 ? "Please enter a unique layer name" : null;
	}

	void UrlChanged(MixedValue<string> mixed)
	{
		string url = mixed.ValueOrDefault();
		// The same check as NameChanged, applied to Source.
		int index = ProjectGisData.Layers.FindIndex(layer => !ReferenceEquals(layer, IgnoreLayer) && layer.Source == url);
		LayerView.UrlField.Value.Error.Value = index >= 0 ? "Please enter a unique layer url" : null;
	}

	void AddLayer()
	{
		string name = LayerView.NameField.Text;
		string url = LayerView.UrlField.Text;
		bool isSecure = LayerView.IsSecureField.MixedValueOrDefault();
		SupportedLayers.TryGet(LayerView.LayerTypeField.Value, out VBLayerTypes type);

		// A new layer gets the next Order, so it sorts to the end of the list.
		DataController.AddLayer(new GisLayer(name, url, GetNextOrder(), true, isSecure, type));
	}

	void AddLayerFromLocalFile()
	{
		var filePath = LayerView.FilePickerField.Value;
		// The name is the file name without its extension, e.g. "maps/site.tif" gives "site".
		var name = System.IO.Path.GetFileNameWithoutExtension(filePath);
		SupportedLayers.TryGet(LayerView.LayerTypeField.Value, out VBLayerTypes type);

		DataController.AddLayer(new GisLayer(name, filePath, GetNextOrder(), false, false, type));
	}
}

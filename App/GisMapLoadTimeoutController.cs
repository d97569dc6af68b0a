/*
 * When the GIS map fails to load in time, shows a popup that explains the likely cause and lets
 * the user edit or clear the custom base map and elevation URLs. The user can then reload the
 * project or return to the project menu. _baseMap and _elevation hold the popup's input fields
 * from OnMapLoadTimeout until ReloadProject reads them. ReloadProject writes the project back only
 * when a URL changed, and it reloads the scene either way.
 */
using System;
using UnityEngine;
using Deets;

public class GisMapLoadTimeoutController : IDisposable
	{
		public const string Heading = "GIS Map Failed to Load";
		public const string BaseMessage = "The GIS Map did not load within the expected timeframe.";
		public const string UnknownReasonMessage = BaseMessage + "\nPlease check your internet connection and try again.";
		public const string CustomGISMessage = BaseMessage + "\nPlease complete the GIS sign in flow in your browser or contact your GIS administrator to arrange access.";
		public const string AlterationMessage = "Note that changing from a projected coordinate system to a geographic coordinate system will " +
		                             "distort object positions relative to the map.\n" +
		                             "This includes all objects in the scene such as BIMs and resource keyframes.";
		public const string ClearLabel = "These settings affect all users of this project.";
		public const string ButtonReloadProject = "Apply and Reload Project";
		public const string ButtonReturnToMenu = "Cancel and Return To Menu";

		public readonly IGisLayerController GisLayerController;
		public readonly IProjectControllerPC ProjectController;
		public readonly IProjectLoadingScreenView ProjectLoadingScreenView;

		private IInputFieldView _baseMap;
		private IInputFieldView _elevation;

		public GisMapLoadTimeoutController(IGisLayerController gisLayerController, IProjectControllerPC projectController, IProjectLoadingScreenView projectLoadingScreenView)
		{
			GisLayerController = gisLayerController;
			ProjectController = projectController;
			ProjectLoadingScreenView = projectLoadingScreenView;

			GisLayerController.OnMapLoadTimeout += OnMapLoadTimeout;
		}

		public void Dispose()
		{
			GisLayerController.OnMapLoadTimeout -= OnMapLoadTimeout;
		}

		public void OnMapLoadTimeout()
		{
			var customGisData = ProjectController.ProjectData.customGisData;

			// Projects flagged to use custom GIS data get the sign-in message; all others get the
			// connection message.
			var reason = ProjectController.ProjectData is { useCustomGisData: true }
				? CustomGISMessage
				: UnknownReasonMessage;
			
			var popup = IPopupFactory<IUserInputView>.Create();
			popup.Title = Heading;

			popup.AddMultiLineTextField(reason);
			popup.AddMultiLineTextField(AlterationMessage);

			// ClearLabel is the field's label and "Clear" is its button text; clicking empties
			// both URL fields, and nothing is saved until the reload button is pressed.
			var clearButton = popup.AddButtonField(ClearLabel);
			clearButton.Text = "Clear";

			_baseMap = popup.AddInputField("Base Map URL");
			_baseMap.Text = customGisData.BaseMap;

			_elevation = popup.AddInputField("Elevation URL");
			_elevation.Text = customGisData.Elevation;
			
			clearButton.OnClick += () =>
			{
				_baseMap.Text = "";
				_elevation.Text = "";
			};

			popup.AddButton(ButtonReloadProject, ReloadProject, true, false, true);
			popup.AddButton(ButtonReturnToMenu, ReturnToMenu, true, false, true);
		}

		private void ReloadProject()
		{
			var customGisData = ProjectController.ProjectData.customGisData;
			// Comparing with the stored values avoids a project update when the user left both
			// URLs as they were.
			if (customGisData.BaseMap != _baseMap.Text || customGisData.Elevation != _elevation.Text)
			{
				customGisData = new CustomGisData
				{
					BaseMap = _baseMap.Text,
					Elevation = _elevation.Text
				};

				var project = ProjectController.ProjectData;
				// The other project fields are copied unchanged, so only the GIS fields differ.
				// Custom GIS stays on only when the new data reports itself valid.
				ProjectController.UpdateCurrentProject(new ProjectUpdateData
				{
					name = project.name,
					latitude = project.latitude,
					longitude = project.longitude,
					gridOffset = project.gridOffset,
					
					useCustomGisData = customGisData.IsValid,
					customGisData = customGisData,
					
					defaultBaseMap = project.defaultBaseMap,
					crsCode = project.crsCode
				});
			}

			ProjectController.ReloadCurrentScene();
		}

		private void ReturnToMenu()
		{
			// Hides the loading screen, if one is registered, before leaving for the menu.
			Injector.TryResolve<IProjectLoadingScreenView>()?.Hide();
			ProjectController.ReturnToProjectMenu();
		}
	}

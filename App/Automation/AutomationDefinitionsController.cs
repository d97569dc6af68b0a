/*
 * Lets a user create, edit, delete, download and show or hide automation definitions through popup
 * forms, and keeps Items matched to the server's list. The constructor registers a loading handler
 * with AutomationDefinitions that clears Items, appends each loaded definition and raises the
 * start and finish events. It also hooks generation completion to a forced refresh, and Dispose
 * undoes both. AddDefinition and EditDefinition build the same form through
 * ShowAddOrUpdateDialogue, and their Submit buttons go to SubmitDefinition, which posts the form
 * as a request to the add endpoint. Each change sent to the server is followed by a forced
 * refresh, so Items is rebuilt by the reload rather than changed locally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Deets;
using TMPro;
using UnityEngine;

namespace Automation {
    public class AutomationDefinitionsController : IDisposable, IAutomationDefinitionsController {
        /// <summary>
        /// Posted to API.AddTool by SubmitDefinition. SubmitDefinition never sets visible, so new
        /// definitions are sent as visible through its default of true.
        /// </summary>
        private class AddDefinitionRequest {
            public string name;
            public string definition;
            public string outputType;
            public string selectionType;
            public List<AutomationParameter> parameters;
            public string owner;
            public bool cutTerrain;
            public bool visible = true;
        }

        /// <summary>
        /// Posted to API.RemoveTool by the Delete button in EditDefinition, which names the
        /// definition and nothing else.
        /// </summary>
        private class RemoveDefinitionRequest {
            public string name;
        }

        /// <summary>
        /// Put to API.ToolVisibility by SetDefinitionVisible.
        /// </summary>
        private class DefinitionVisibilityRequest {
            public string name;
            public bool visible;
        }
        
        public readonly IMainToken MainToken;
        public readonly IAutomationDefinitions AutomationDefinitions;
        public readonly IWebRequester WebRequester;
        public readonly IAutomationDefinitionDownloader AutomationDefinitionDownloader;
        public readonly IAutomationGenerator Generator;
        
        /// <summary>
        /// Filled only by the loading handler: it is emptied when a load starts and appended to as
        /// definitions arrive.
        /// </summary>
        public List<AutomationDefinition> Items { get; }
        public event Action OnStartLoadingDefinitions;
        public event Action OnFinishLoadingDefinitions;

        private readonly AsyncDataHandler<AutomationDefinition> DefinitionHandler;

        /// <summary>
        /// Read from LorsaniaCloud on each access, so each request uses the RhinoAPI endpoints held
        /// at that moment.
        /// </summary>
        private RhinoAPI API => LorsaniaCloud.RhinoAPI;

        public AutomationDefinitionsController(IMainToken mainToken, IAutomationDefinitions automationDefinitions, IWebRequester webRequester,
            IAutomationDefinitionDownloader automationDefinitionDownloader, IAutomationGenerator generator) {
            MainToken = mainToken;
            AutomationDefinitions = automationDefinitions;
            WebRequester = webRequester;
            AutomationDefinitionDownloader = automationDefinitionDownloader;
            Generator = generator;
            Items = new List<AutomationDefinition>();

            // Both are undone in Dispose.
            DefinitionHandler = new AsyncDataHandler<AutomationDefinition>(StartLoadingDefinitions, Items.Add, FinishLoadingDefinitions);
            AutomationDefinitions.AddHandler(DefinitionHandler);
            // Each completed generation triggers a forced reload of the definitions.
            Generator.OnGenerationComplete += ForceRefreshDefinitions;
        }

        public void Dispose() {
            AutomationDefinitions.RemoveHandler(DefinitionHandler);
            Generator.OnGenerationComplete -= ForceRefreshDefinitions;
        }

        private void StartLoadingDefinitions() {
            // Clearing before the start event means listeners see an empty Items and the reload
            // does not append to the previous list.
            Items.Clear();
            OnStartLoadingDefinitions?.Invoke();
        }

        private void FinishLoadingDefinitions() {
            OnFinishLoadingDefinitions?.Invoke();
        }

        /// <summary>
        /// A named method, so Dispose can remove the same delegate from OnGenerationComplete; a new
        /// lambda there would not match the one added.
        /// </summary>
        void ForceRefreshDefinitions() => RefreshDefinitions(true);

        public void RefreshDefinitions(bool force) {
            AutomationDefinitions.Refresh(force);
        }

        public void AddDefinition() {
            var popup = ShowAddOrUpdateDialogue("New Automation Definition", out var nameField, out var shapeField, out var filePickerField, out var cutTerrainField, out var parametersField);

            // A new form starts with one default row of Float type with the first units option, so
            // the user edits a first parameter instead of adding one.
            if (parametersField.Items != null && parametersField.Items.Count == 0) {
                var item = parametersField.AddItem();
                item.Name = "New Parameter";
                item.DisplayName = "New Parameter";
                item.Description = "";
                item.Type = AutomationParameterType.Float;
                item.Units = AutomationParameter.UnitsOptions[0];
            }
            
            popup.AddButton("Submit", () => {
                // A new definition is owned by the signed-in user, whereas EditDefinition keeps
                // the existing owner.
                SubmitDefinition(nameField, shapeField, filePickerField, cutTerrainField, parametersField, MainToken.GetUserId());
            }, dontHide: true, canAccept: true);

            popup.AddCancelButton("Cancel");
        }

        public void EditDefinition(AutomationDefinition definition) {
            var popup = ShowAddOrUpdateDialogue("Edit Automation Definition " + definition.Name, out var nameField, out var shapeField, out var filePickerField, out var cutTerrainField, out var parametersField);
            
            popup.AddButton("Submit", () => {
                SubmitDefinition(nameField, shapeField, filePickerField, cutTerrainField, parametersField, definition.Owner);
            }, dontHide: true, canAccept: true);
            
            popup.AddButton("Delete", () => {
                var removeRequest = new RemoveDefinitionRequest() {name = definition.Name};
                var notification = Notifications.Create($"Deleting Automation Definition: {definition.Name}");

                // Removal is requested by name alone; on completion the list is force-refreshed so
                // the deleted entry drops out of Items.
                WebRequester.Post(notification, removeRequest, API.RemoveTool, a => {
                    AutomationDefinitions.Refresh(true);
                });
            }, dontHide: true, canAccept: true);
            
            popup.AddCancelButton("Cancel");

            // Fields are filled after the buttons are added. Nothing here sets the file picker,
            // and SubmitDefinition stops when the path is empty, so resubmitting needs a .ghx file
            // chosen again.
            nameField.Text = definition.Name;
            // The shape enum's name selects the dropdown entry, matching the AutomationShape names
            // the dropdown was built from.
            shapeField.ValueString = definition.Shape.ToString();
            cutTerrainField.Value = definition.CutTerrain;

            if (definition.Parameters != null) {
                foreach (var parameter in definition.Parameters) {
                    // Each stored parameter becomes one editable row, with its options re-added as
                    // removable entries.
                    var item = parametersField.AddItem();
                    item.Name = parameter.Name;
                    item.DisplayName = parameter.DisplayName;
                    item.Description = parameter.Description;
                    item.Type = parameter.Type;
                    item.Units = parameter.Units;

                    if (parameter.Options != null) {
                        foreach (var option in parameter.Options) {
                            item.AddOption(option);
                        }
                    }
                }
            }
        }

        public void DownloadDefinition(AutomationDefinition definition) {
            // Only the definition name is handed to the downloader.
            AutomationDefinitionDownloader.Download(definition.Name);
        }

        public void SetDefinitionVisible(AutomationDefinition definition, bool isVisible) {
            var visibilityRequest = new DefinitionVisibilityRequest() {name = definition.Name, visible = isVisible};
            
            // Unlike add and delete, no notification is passed. The completion callback forces a
            // reload so Items reflects the new visibility.
            WebRequester.Put(null, visibilityRequest, API.ToolVisibility, a => {
                ForceRefreshDefinitions();
            });

        }

        /// <summary>
        /// Builds the shared form and hands its five fields back through out parameters so the
        /// caller can fill them and read them on submit. The caller adds the buttons.
        /// </summary>
        private IUserInputView ShowAddOrUpdateDialogue(string heading, out IInputFieldView nameField, out IDropdownFieldView shapeField, out IPickerFieldView filePickerField, out IToggleFieldView cutTerrainField, out IAutomationParameterFieldView parametersField) {
            var popup = IPopupFactory<IUserInputView>.Create();
            popup.Title = heading;

            nameField = popup.AddInputField("Definition Name");
            nameField.Value = new InputFieldData("New Automation", "Enter a Definition Name", TMP_InputField.ContentType.Standard, null, false, true, false);
            popup.AddToolTip(nameField, "Definition Name", "The tool title that will appear in the Automation menu.");
            
            // The options are the AutomationShape names with the first selected. ValueString
            // therefore yields an enum name, which SubmitDefinition sends as the selection type.
            shapeField = popup.AddDropdownField("Shape Input").Set(0, EnumNames<AutomationShape>.Names);
            popup.AddToolTip(shapeField, "Shape Input", "The method by which the user generates the points that are given to the new tool as input.");

            // Limited to .ghx files. SubmitDefinition later reads the whole text at the chosen
            // path.
            filePickerField = popup.AddPickerField("Automation Definition File").SetFilePicker(null, "ghx");
            popup.AddToolTip(filePickerField, "Automation Definition File", "The Automation script which implements the logic for the new tool. Must be .ghx format.");
            
            cutTerrainField = popup.AddToggleField("Cut Terrain").Set(false, null);
            popup.AddToolTip(cutTerrainField, "Cut Terrain", "Should this automation enable Terrain Cutting by default on any new instances created from it?");

            parametersField = popup.AddAutomationParametersField("Parameters");
            popup.AddToolTip(parametersField, "Parameters", "The input variables accepted by the new tool. Press the plus to add.\n\n<b>Name</b> -The name of the input variable accepted by the new tool. Must match the name specified by the RH_IN tag in the Grasshopper script.\n\n<b>Display Name</b> - The name that appears on the input form when running this tool from the Grasshopper menu.\n\n<b>Type</b> - The data type of this parameter value. Inputs will be constrained to this data type.\n\n<b>Units</b> - Measurement units associated with this parameter.\n\n<b>Description</b> - Tooltip description explaining the use of this parameter.\n\n<b>Options</b> - If the parameter type is 'options' this is an array of valid values for the parameter. To remove an added option left click it");

            return popup;
        }

        private void SubmitDefinition(IInputFieldView nameField, IDropdownFieldView shapeField, IPickerFieldView filePickerField, IToggleFieldView cutTerrainField, IAutomationParameterFieldView parametersField, string owner) {
            // A missing name or file makes the submit return silently, sending nothing and leaving
            // the popup as it is.
            var name = nameField.Text;
            if (string.IsNullOrEmpty(name)) {
                return;
            }
                
            // The output type is always ifc, since the form offers no choice.
            var outputType = "ifc";
            var selectionType = shapeField.ValueString;
            var path = filePickerField.Value;
            if (string.IsNullOrEmpty(path)) {
                return;
            }
                
            var parameters = new List<AutomationParameter>();
            // Each row is read back into an AutomationParameter, with its options taken from the
            // option labels.
            foreach (var view in parametersField.Items) {
                var options = new List<string>();
                foreach (var option in view.Options) {
                    options.Add(option.Value);
                }
                        
                parameters.Add(new AutomationParameter {
                    Name = view.Name,
                    DisplayName = view.DisplayName,
                    Description = view.Description,
                    Type = view.Type,
                    Units = view.Units,
                    Options = options
                });
            }
                
            var request = new AddDefinitionRequest() {
                name = name,
                definition = File.ReadAllText(path),
                parameters = parameters,
                outputType = outputType,
                selectionType = selectionType,
                owner = owner,
                cutTerrain = cutTerrainField.MixedValueOrDefault(),
            };
                
            var notification = Notifications.Create($"Creating Automation Definition: {request.name}");
            // After the server answers, a forced refresh reloads Items so the new or changed
            // definition appears.
            WebRequester.Post(notification, request, API.AddTool, e => {
                AutomationDefinitions.Refresh(true);
            });
        }
    }
}

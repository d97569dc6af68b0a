/*
 * Keeps the set of automation definitions the current user may see and refreshes it through the
 * AsyncDataHandler source lifecycle. StartReceiving moves the current definitions into
 * LastDefinitions and starts the fetch coroutine. The coroutine waits for authentication,
 * downloads the generator list, filters each entry, passes it to ReceiveData, and then calls
 * FinishReceiving. Definition objects whose names reappear are reused and updated in place, so
 * references held elsewhere stay the same across refreshes, while names that disappear are dropped
 * when LastDefinitions is cleared. TryGetDefinition answers only while the source reports itself
 * up to date.
 */
using System;
using System.Collections;
using System.Collections.Generic;


using Newtonsoft.Json;

using UnityEngine;
using UnityEngine.Networking;

namespace Automation
{
    public class AutomationDefinitions : AsyncDataHandler<AutomationDefinition>.Source, IAutomationDefinitions
    {
        #region Public Properties And Fields

        public readonly IMainToken MainToken;
        public readonly ICoroutineRunner Coroutines;
        public readonly IAdminMode AdminMode;
        public readonly IModifierKeys ModifierKeys;

        #endregion

        #region Construct And Destroy

        public AutomationDefinitions(IMainToken mainToken, ICoroutineRunner coroutines, IAdminMode adminMode,
            IModifierKeys modifierKeys)
            {
                MainToken = mainToken;
                Coroutines = coroutines;
                AdminMode = adminMode;
                ModifierKeys = modifierKeys;
            }

        #endregion

        #region Receiving

        private Coroutine _fetchDefinitionsCoroutine;
        /// <summary>
        /// Definitions from the previous fetch, held only while a refresh runs so that matching
        /// entries can be reused by name.
        /// </summary>
        private readonly List<AutomationDefinition> LastDefinitions = new List<AutomationDefinition>();
        /// <summary>
        /// Keyed by definition name, so a response with two entries of the same name would make Add
        /// throw.
        /// </summary>
        private readonly Dictionary<string, AutomationDefinition> Definitions = new Dictionary<string, AutomationDefinition>();

        protected override void StartReceiving()
        {
            // Must come before Clear; otherwise the previous objects would be lost and every
            // refresh would create new instances.
            LastDefinitions.AddRange(Definitions.Values);
            Definitions.Clear();
            base.StartReceiving();
            // The handle is stored so that CancelReceiving can stop this fetch and the fetch can
            // reset it when done.
            Coroutines.StartUniqueCoroutine(ref _fetchDefinitionsCoroutine, FetchDefinitions());
        }

        #endregion

        #region Download

        private IEnumerator FetchDefinitions()
        {
            var notification = Notifications.Create("Refreshing Automation Definitions");
            notification.AddSubNotification("Authenticating");

            // Polls once per frame with no timeout, so the refresh stays pending until the token
            // is authenticated.
            while (!MainToken.IsAuthenticated())
            {
                yield return null;
            }

            using var request = UnityWebRequest.Get(LorsaniaCloud.RhinoAPI.Generators);
            MainToken.Authenticate(request);
            notification.AddSubNotification("Sending Web Request");
            request.SendWebRequest();

            // Checked each frame until the request completes, whether it succeeded or failed.
            while (!request.isDone)
            {
                yield return null;
            }

            string json = request.downloadHandler.text;

            // A 404 is parsed like a 200. Any other code reports the failure and finishes with
            // nothing received, because Definitions was already cleared in StartReceiving.
            if (request.responseCode != 200 && request.responseCode != 404)
            {
                WebRequester.HandleFailedRequest(request, notification);
                _fetchDefinitionsCoroutine = null;
                FinishReceiving();
                yield break;
            }

            notification.AddSubNotification("Loading Definitions");
            var definitionsList = JsonConvert.DeserializeObject<DefinitionDataList>(json);
            string userId = MainToken.GetUserId();

            foreach (var data in definitionsList.tools_v2)
            {
                AddDefinition(data, userId);
            }

            notification.CompleteLastSubNotification();
            notification.DeactivateAfterTime(false);
            _fetchDefinitionsCoroutine = null;
            FinishReceiving();
        }

        /// <summary>
        /// Field names follow the JSON keys of one response entry, so Newtonsoft maps them by name.
        /// </summary>
        public class DefinitionData
        {
            public string name;
            public string selection_type;
            public List<AutomationParameter> parameters;
            public string output_type;
            public string owner;
            public bool cut_terrain;
            public bool visible;
            public bool successful;
        }

        private class DefinitionDataList
        {
            public List<DefinitionData> tools_v2;
        }

        private void AddDefinition(DefinitionData data, string userId)
        {
            // Outside admin mode an entry is kept if the user owns it, or if it is both visible
            // and successful. For example, another user's entry with visible true and successful
            // false is skipped.
            if (!AdminMode.Value && userId != data.owner && !(data.visible && data.successful))
            {
                return;
            }
            
            // Parsing is case-sensitive, so "line" does not match AutomationShape.Line; unknown
            // shapes are logged and skipped.
            if (!Enum.TryParse(data.selection_type, false, out AutomationShape shape))
            {
                Debug.LogError($"Unhandled selection_type: {data.selection_type}");
                return;
            }

            // Only entries with no output type, or with one containing "ifc" (case-sensitive),
            // pass this check, which is why every kept definition is marked Ifc.
            if (data.output_type != null && data.output_type.IndexOf("ifc") < 0)
            {
                return;
            }

            var outputType = AutomationOutputType.Ifc;
            List<AutomationParameter> parameters = new List<AutomationParameter>();

            // Iterating a null parameters list would throw, so each entry needs a parameters
            // array.
            foreach (AutomationParameter parameter in data.parameters)
            {
                parameters.Add(parameter.Clone());
            }

            AutomationDefinition definition = null;
            int lastIndex = LastDefinitions.FindIndex(x => x.Name == data.name);

            // A previous definition with this name is reused with its fields overwritten, which
            // leaves its Name and any OnThumbnail subscribers untouched.
            if (lastIndex >= 0)
            {
                definition = LastDefinitions.RemoveAtGet(lastIndex);
                definition.Parameters = parameters;
                definition.Shape = shape;
                definition.Owner = data.owner;
                definition.OutputType = outputType;
                definition.CutTerrain = data.cut_terrain;
                definition.Visible = data.visible;
                definition.Successful = data.successful;
            }
            else
            {
                definition = new AutomationDefinition()
                {
                    Name = data.name,
                    Parameters = parameters,
                    Shape = shape,
                    Owner = data.owner,
                    OutputType = outputType,
                    CutTerrain = data.cut_terrain,
                    Visible = data.visible,
                    Successful = data.successful
                };
            }

            ReceiveData(definition);
        }

        protected override void ReceiveData(AutomationDefinition data)
        {
            // Stored locally before the base class publishes it, so it is present in Definitions
            // by the time TryGetDefinition can succeed.
            Definitions.Add(data.Name, data);
            base.ReceiveData(data);
        }

        protected override void FinishReceiving()
        {
            // Any previous definition that no entry in this response matched by name is discarded
            // here.
            LastDefinitions.Clear();
            base.FinishReceiving();
        }

        protected override void CancelReceiving()
        {
            base.CancelReceiving();

            // Stops an in-flight fetch and clears the handle so that the next StartReceiving
            // begins a new one.
            if (_fetchDefinitionsCoroutine != null)
            {
                Coroutines.StopCoroutine(_fetchDefinitionsCoroutine);
                _fetchDefinitionsCoroutine = null;
            }
        }
        #endregion

        #region Public Methods

        public bool TryGetDefinition(string name, out AutomationDefinition definition)
        {
            // Returns false whenever the source is not up to date, regardless of what Definitions
            // currently holds.
            if (!IsUpToDate)
            {
                definition = null;
                return false;
            }

            return Definitions.TryGetValue(name, out definition);
        }

        #endregion
    }
}

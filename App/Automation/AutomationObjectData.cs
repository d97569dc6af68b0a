/*
 * Project object produced by automation, holding generated positions, generator, shape, job name
 * and string parameters on top of the base project-object data. CreateProjectObjectData builds one
 * from a create event by copying the base fields from the nested ProjectObjectCreateData and
 * decoding the JSON parameters. RegisterDeletionUndo goes the other way: it packs the same fields
 * into a new create payload, so undoing a deletion replays the creation. ParseFloatParameter reads
 * a numeric parameter back out.
 */
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;

namespace Automation
{
	public class AutomationObjectData : ProjectObjectData
	{
		public List<VbVector3> Positions;

		public string GeneratorName;

		public string Shape;

		public Dictionary<string, string> Parameters;

		public string JobName;

		public override string SelectableName => JobName;

		public bool IsIfc = true;

		public AutomationObjectData()
		{
		}

		public AutomationObjectData(string modelFileName)
			: base(modelFileName)
		{
		}

		public override string ToString()
		{
			return string.Format("{0}(", GetType()) + "SelectableName=" + SelectableName + ", GeneratorName=" + GeneratorName + ", JobName=" + JobName + ", Shape=" + Shape + ", Positions=" + Positions.DeepToString(", ", false, 100, null) + ", Parameters=" + Parameters.DeepToString(", ", false, 100, null) + ")";
		}

		public override void RegisterDeletionUndo(IUndoRedoEventSourcedController undoRedo, IEvent resultEvent, IUndoRedoGroup undoRedoGroup)
		{
			// Shape goes into the payload's tool-type slot, mirroring CreateProjectObjectData,
			// which reads ToolType back into Shape; the payload constructor serializes Parameters
			// to JSON again.
			undoRedo.RegisterEvent(resultEvent, new AutomationObjectCreateData(CreateUndoDeletionEventData(), Positions, GeneratorName, Shape, Parameters, IsIfc, JobName), undoRedoGroup);
		}

		public float ParseFloatParameter(string key)
		{
			// Returns 0 when there are no parameters, when the key is missing or when the text is
			// not a number. Parsing uses the invariant culture, so "2.5" gives 2.5 whatever the
			// device locale.
			if (Parameters == null || !Parameters.TryGetValue(key, out var value) || !float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var result))
			{
				return 0f;
			}
			return result;
		}

		public static AutomationObjectData CreateProjectObjectData(IEvent<AutomationObjectCreateData> iEvent)
		{
			AutomationObjectCreateData data = iEvent.Data;
			ProjectObjectCreateData projectObjectCreateData = data.ProjectObjectCreateData;
			// The creating user and the local flag come from the event envelope rather than from
			// the payload.
			return new AutomationObjectData(projectObjectCreateData.ModelFileName)
			{
				Transform = projectObjectCreateData.Transform,
				Scale = projectObjectCreateData.Scale,
				PivotMode = projectObjectCreateData.PivotMode,
				GUID = projectObjectCreateData.GUID,
				ModelUrn = projectObjectCreateData.ModelUrn,
				ModelBucketKey = projectObjectCreateData.BucketKey,
				ModelObjectName = projectObjectCreateData.ObjectName,
				HasAssetData = projectObjectCreateData.HasAssetData,
				IsTerrainCutting = projectObjectCreateData.IsTerrainCutting,
				DataSourceName = projectObjectCreateData.DataSourceName,
				ResourceTaskAssignmentGuid = projectObjectCreateData.ResourceTaskAssignmentGuid,
				Positions = data.Points,
				GeneratorName = data.GeneratorName,
				Shape = data.ToolType,
				Parameters = DeserializeParameters(data.ParametersJson),
				IsIfc = data.IsIfc,
				JobName = data.JobName,
				CreateUserId = iEvent.User,
				IsLocal = iEvent.IsLocal
			};
		}

		public static Dictionary<string, string> DeserializeParameters(string parametersJson)
		{
			// Null JSON text yields null parameters rather than an empty dictionary, and
			// ParseFloatParameter then treats every key as missing.
			if (parametersJson == null)
			{
				return null;
			}
			return JsonConvert.DeserializeObject<Dictionary<string, string>>(parametersJson);
		}
	}
}

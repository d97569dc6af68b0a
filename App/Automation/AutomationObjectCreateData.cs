/*
 * Event payload that carries everything needed to create an automation object: the base
 * project-object data, points, generator, tool type, job name and an IFC flag, with the event path
 * "new". The parameter dictionary is stored as JSON text, and
 * AutomationObjectData.DeserializeParameters turns that text back into a dictionary.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Automation
{
	public class AutomationObjectCreateData : AutomationEventData
	{
		public List<VbVector3> Points;

		public string GeneratorName;

		public string ToolType;

		public string ParametersJson;

		public string JobName;

		public ProjectObjectCreateData ProjectObjectCreateData;

		public bool IsIfc = true;

		public AutomationObjectCreateData()
		{
		}

		public AutomationObjectCreateData(ProjectObjectCreateData objectData, List<VbVector3> points, string generatorName, string toolType, Dictionary<string, string> parameters, bool isIfc, string jobName)
		{
			ProjectObjectCreateData = objectData;
			Points = points;
			GeneratorName = generatorName;
			ToolType = toolType;
			// A null dictionary serializes to the text "null", and DeserializeParameters turns
			// that text back into null.
			ParametersJson = JsonConvert.SerializeObject(parameters);
			IsIfc = isIfc;
			JobName = jobName;
		}

		[JsonIgnore]
		public override string EventPath => "new";
	}
}

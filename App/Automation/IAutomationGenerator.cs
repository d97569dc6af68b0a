/*
 * Contract for producing an automation instance from a definition, an instance name, string
 * parameters keyed by name and a shape. Generate also takes a project object and Download does
 * not. Each has a parameterless completion event.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.CompilerServices;
using UnityEngine.Networking;

namespace Automation
{
	public interface IAutomationGenerator
	{
		event Action OnGenerationComplete;
		event Action OnDownloadComplete;
		void Generate(AutomationDefinition definition, string instanceName, Dictionary<string, string> parameters, IShapeData shape, IProjectObject projectObject);
		void Download(AutomationDefinition definition, string instanceName, Dictionary<string, string> parameters, IShapeData shape);
	}
}

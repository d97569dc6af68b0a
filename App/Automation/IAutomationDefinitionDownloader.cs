/*
 * Contract for starting the download of one automation definition chosen by its name.
 */
using UnityEngine.Networking;

namespace Automation
{
	public interface IAutomationDefinitionDownloader
	{
		void Download(string definitionName);
	}
}

/*
 * Raises an event carrying a newly received alert datum and a project.
 */
using System;
using SensGrid;

public interface ISensGridAlertsEventSignalR
{
	event Action<AlertDatum, LorsaniaSensGridProject> OnNewAlertReceived;
}

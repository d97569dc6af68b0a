/*
 * Disposable holder of all alerts and active alerts, each an observable dictionary from a long to
 * an alert list.
 */
using System;
using System.Collections.Generic;

public interface ISensGridAlertsController : IDisposable
{
	EventfulDictionary<long, List<LorsaniaSensGridAlert>> AllAlerts { get; }
	EventfulDictionary<long, List<LorsaniaSensGridAlert>> ActiveAlerts { get; }
}

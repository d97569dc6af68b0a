/*
 * Initializes Unity Services, then starts analytics data collection once initialization completes.
 */
using Unity.Services.Core;
using Unity.Services.Analytics;

using UnityEngine;



public class UnityAnalytics : IInitializable, Zenject.IInitializable
{
	public async void Initialize()
	{
		await UnityServices.InitializeAsync();
		AnalyticsService.Instance.StartDataCollection();
	}
}

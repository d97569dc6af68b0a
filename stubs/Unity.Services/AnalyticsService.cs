// Stand-in for Unity.Services.Analytics.AnalyticsService: keeps whether data collection is on;
// nothing is collected or sent.
namespace Unity.Services.Analytics
{
    public interface IAnalyticsService
    {
        bool IsCollecting { get; }
        void StartDataCollection();
    }

    public static class AnalyticsService
    {
        public static IAnalyticsService Instance { get; } = new Service();

        sealed class Service : IAnalyticsService
        {
            public bool IsCollecting { get; private set; }
            public void StartDataCollection() => IsCollecting = true;
        }
    }
}

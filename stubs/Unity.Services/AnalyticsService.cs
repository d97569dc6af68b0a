// Stand-in for Unity.Services.Analytics.AnalyticsService: nothing is collected or sent.
namespace Unity.Services.Analytics
{
    public interface IAnalyticsService
    {
        void StartDataCollection();
    }

    public static class AnalyticsService
    {
        public static IAnalyticsService Instance { get; } = new Service();

        sealed class Service : IAnalyticsService
        {
            public void StartDataCollection() { }
        }
    }
}

// Stand-in for the engine's analytics service (UnityEngine.Analytics): records and sends nothing.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled }

    public static class Analytics
    {
        public static AnalyticsResult SetUserId(string userId) { return AnalyticsResult.AnalyticsDisabled; }
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData) { return AnalyticsResult.AnalyticsDisabled; }
    }
}

using System;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Wrapper
{
    /// <summary>
    /// Hands out the event log wrappers, named after the class that writes.
    /// </summary>
    public static class EventLogManager
    {
        public static IEventLog GetEventLogWrapper(Type type)
        {
            return new EventLogWrapper(type.Name);
        }
    }
}

/*
 * Serilog enricher that adds an UtcTimestamp property: the event time converted to UTC with zero
 * offset. An existing UtcTimestamp property on the event is left unchanged.
 */
using Serilog.Core;
using Serilog.Events;

namespace TalviTo.SMI.Install.Bootstrapper.Models
{
    public class UtcTimestampEnricher : ILogEventEnricher
    {
        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("UtcTimestamp", new DateTimeOffset(logEvent.Timestamp.UtcDateTime)));
        }
    }
}

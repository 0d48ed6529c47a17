/*
 * Carries display formatting for a setup event; here that is only boldness.
 */
namespace TalviTo.SMI.Common.ServiceAdapters.Models
{
    public class EventLogFormat
    {
        public bool IsBold { get; set; }
    }
}

namespace TalviTo.SMI.Common.ServiceAdapters.Models
{
    /// <summary>
    /// Kind of a setup event; Info is another name for Information.
    /// </summary>
    public enum LogEventType
    {
        Message,
        Information,
        Info = Information,
        Warning,
        Error,
        Success,
        Debug,
        Initialization,
    }
}

namespace TalviTo.SMI.Common.ServiceAdapters.GatherLogs.Configuration
{
    public class GatherLogsSettings
    {
    }
}

namespace TalviTo.SMI.Common.ServiceAdapters.OnlineInstall.Configuration
{
    public class InstallOnlineSettings
    {
    }
}

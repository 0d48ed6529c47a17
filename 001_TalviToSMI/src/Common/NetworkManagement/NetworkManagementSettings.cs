namespace TalviTo.SMI.Common.NetworkManagement
{
    public class NetworkManagementSettings
    {
    }
}

/*
 * Settings class that declares no properties for configuration to bind.
 */
namespace TalviTo.SMI.Tools.Common.ServiceAdapters.Configuration
{
    public class OidcSettings
    {
    }
}

/*
 * An empty implementation of IHealthMonitoringSettingsManagement that declares no members.
 */
namespace TalviTo.SMI.Tools.Common.ServiceAdapters.TelemetryServiceAdapter
{
    public class HealthMonitoringSettingsManagement : IHealthMonitoringSettingsManagement { }
}

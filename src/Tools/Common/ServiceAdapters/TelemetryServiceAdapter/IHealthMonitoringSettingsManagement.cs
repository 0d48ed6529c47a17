/*
 * An interface with no members, implemented by HealthMonitoringSettingsManagement.
 */
namespace TalviTo.SMI.Tools.Common.ServiceAdapters.TelemetryServiceAdapter
{
    public interface IHealthMonitoringSettingsManagement { }
}

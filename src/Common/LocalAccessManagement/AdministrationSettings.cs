/*
 * Holds two software update switches, both true unless set otherwise.
 */
namespace TalviTo.SMI.Common.LocalAccessManagement
{
    public class AdministrationSettings
    {
        public bool EnableSoftwareUpdate { get; set; } = true;
        public bool EnableOnlineSoftwareUpdate { get; set; } = true;
    }
}

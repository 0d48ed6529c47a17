/*
 * Contract to read and write instrument settings; a null or false result leaves the reason in
 * Error.
 */
namespace TalviTo.SMI.Common.Settings
{
    public interface IInstrumentSettingsManagement
    {
        string Error { get; set; }

        InstrumentSettings? Read();
        bool Write(InstrumentSettings instrumentSettings);
    }
}

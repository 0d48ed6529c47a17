/*
 * Contract for reading AtoMx connection settings, with failures reported through Error.
 */
using TalviTo.SMI.Tools.Common.ServiceAdapters.Configuration;

namespace TalviTo.SMI.Common.AtoMxAccessManagement
{
    public interface IAtoMxAccessManagement
    {
        string Error { get; set; }

        AtoMxConnectionSettings? Read();
    }
}

/*
 * Parses the argument array into a CmdLine asynchronously, or prints the arguments.
 */
using Microsoft.Extensions.Configuration.CommandLine;
using TalviTo.SMI.Install.Bootstrapper.Models;

namespace TalviTo.SMI.Install.Bootstrapper.ServiceAdapters
{
    public interface ICmdLineAdapter
    {
        Task<CmdLine> Parse(string[] args);

        Task Print(string[] args);
    }
}

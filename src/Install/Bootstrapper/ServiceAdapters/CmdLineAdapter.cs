using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using TalviTo.SMI.Install.Bootstrapper.Models;

namespace TalviTo.SMI.Install.Bootstrapper.ServiceAdapters
{
    /// <summary>
    /// Reads "--Key value", "--Key=value" and "/Key value" arguments with the Microsoft.Extensions
    /// command-line provider; arguments that are not switches, and unknown keys, are ignored.
    /// </summary>
    public class CmdLineAdapter : ICmdLineAdapter
    {
        private readonly ILogger<CmdLineAdapter> logger;

        public CmdLineAdapter(ILogger<CmdLineAdapter> logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// A malformed argument (such as "-x=1", or a switch value that is not a bool) is logged
        /// and leaves the rest of CmdLine as far as it was bound.
        /// </summary>
        public Task<CmdLine> Parse(string[] args)
        {
            CmdLine cmdLine = new CmdLine();
            try
            {
                new ConfigurationBuilder().AddCommandLine(args).Build().Bind(cmdLine);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed to read the command line arguments");
            }

            cmdLine.BootstrapperMethodType = Enum.TryParse(cmdLine.Method, out BootstrapperMethodTypes methodType)
                ? methodType
                : BootstrapperMethodTypes.None;
            return Task.FromResult(cmdLine);
        }

        public Task Print(string[] args)
        {
            try
            {
                IConfiguration configuration = new ConfigurationBuilder().AddCommandLine(args).Build();
                foreach (BootstrapperCmdLineArgTags tag in Enum.GetValues(typeof(BootstrapperCmdLineArgTags)))
                {
                    string? value = configuration[tag.ToString()];
                    if (value != null)
                    {
                        logger.LogInformation("Command line {Tag}: {Value}", tag, value);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed to read the command line arguments");
            }
            return Task.CompletedTask;
        }
    }
}

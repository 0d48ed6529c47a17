/*
 * Controls Windows services and firewall rules by running sc.exe and netsh.exe synchronously
 * through IProcessMgr, and checks reachability and health over HTTP. QueryState gets a service's
 * state by parsing `sc query` output. StartService and StopService issue the command, then poll
 * WaitForState until the target state is reached or 10 seconds pass. The bulk operations walk the
 * services in SMIServicesSettings using those single-service methods. Every method signals failure
 * by returning false and leaving the reason in the shared Error string, and progress goes out
 * through ToggleServicesEvent.
 */
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using TalviTo.SMI.Common.ProcessManager;
using TalviTo.SMI.Common.ProcessManager.Models;
using TalviTo.SMI.Common.ServiceAdapters.Models;
using TalviTo.SMI.Tools.Common.ServiceAdapters.Configuration;

namespace TalviTo.SMI.Tools.Common.ServiceAdapters.WindowsServiceAdapter
{
    /// <summary>
    /// Controls Windows services through sc.exe and firewall rules through netsh.exe.
    /// </summary>
    public class WindowsServiceAdapter : IWindowsServiceAdapter
    {
        private const string ScTool = "sc.exe";
        private const string NetshTool = "netsh.exe";
        /// <summary>
        /// RunTool gives each sc.exe or netsh.exe run this limit.
        /// </summary>
        private const int ToolTimeoutMs = 60000;
        /// <summary>How long StartService / StopService wait for the service to reach the state.</summary>
        private const int ServiceWaitMs = 10000;
        /// <summary>
        /// Pause between state queries, so a 10-second wait makes at most about 40 queries.
        /// </summary>
        private const int ServicePollMs = 250;
        /// <summary>
        /// Applies only to the HttpClient that CheckNetworkCommunication builds; the factory
        /// clients in EnsureServiceHealth do not use it.
        /// </summary>
        private const int NetworkTimeoutSeconds = 10;
        /// <summary>sc.exe's "The specified service does not exist as an installed service."</summary>
        private const string ServiceDoesNotExist = "1060";

        private readonly ILogger<WindowsServiceAdapter> _logger;
        private readonly IProcessMgr _processMgr;
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly SMIServicesSettings _servicesSettings;

        /// <summary>
        /// Shared by every method: each failure overwrites it and a success leaves it as is, so
        /// read it right after a false result.
        /// </summary>
        public string Error { get; set; }
        public ToggleServicesEvent ToggleServicesEvent { get; set; }

        public WindowsServiceAdapter(ILogger<WindowsServiceAdapter> logger, IProcessMgr processMgr,
            IHttpClientFactory httpClientFactory, IOptions<SMIServicesSettings> servicesSettings)
        {
            _logger = logger;
            _processMgr = processMgr;
            _httpClientFactory = httpClientFactory;
            _servicesSettings = servicesSettings.Value;
            ToggleServicesEvent = new ToggleServicesEvent();
            Error = "";
        }

        /// <summary>
        /// Error-level messages also become Error and are shown bold.
        /// </summary>
        private void LogEvent(LogEventType logEventType, string message)
        {
            EventLogFormat format = new EventLogFormat();
            if (logEventType == LogEventType.Error)
            {
                Error = message;
                format.IsBold = true;
            }
            // Every level goes to the logger as Information, Error messages included.
            _logger.LogInformation(message);
            ToggleServicesEvent.TriggerEvent(new DoWorkState { LogEventType = logEventType, Message = message, EventLogFormat = format });
        }

        /// <summary>
        /// Progress messages: no EventLogFormat, and Error is left unchanged.
        /// </summary>
        private void TriggerEvent(string msg, LogEventType logEventType)
        {
            ToggleServicesEvent.TriggerEvent(new DoWorkState { LogEventType = logEventType, Message = msg });
        }

        private ProcessResult RunTool(string tool, string args)
        {
            // Blocks the caller until the tool exits or the 60-second limit passes.
            // EnsureServiceHealth and CleanupHardwareDriverServices run such calls inside
            // Task.Run, off their caller's thread.
            return _processMgr.ExecuteShellCommand(tool, args, ToolTimeoutMs).GetAwaiter().GetResult();
        }

        /// <summary>
        /// The service's state as `sc query` names it (RUNNING, STOPPED, START_PENDING, ...); null
        /// with Error set when the service is not installed (notInstalled) or cannot be queried.
        /// </summary>
        private string? QueryState(string serviceName)
        {
            // For callers that need only the state; the not-installed flag is discarded.
            return QueryState(serviceName, out _);
        }

        private string? QueryState(string serviceName, out bool notInstalled)
        {
            var result = RunTool(ScTool, $"query \"{serviceName}\"");
            notInstalled = false;
            if (result.ExitCode == 0)
            {
                // sc query prints a line such as "STATE : 4 RUNNING"; the pattern skips the
                // numeric code and captures the word, here RUNNING.
                var match = Regex.Match(result.Output, @"STATE\s*:\s*\d+\s+(\w+)");
                if (match.Success)
                {
                    return match.Groups[1].Value;
                }
            }
            // Reached on a nonzero exit or when no STATE line matched. The code 1060 anywhere in
            // the output marks the service as not installed, and anything else counts as a failed
            // query; both cases set Error.
            notInstalled = result.Output.Contains(ServiceDoesNotExist);
            Error = notInstalled
                ? $"Service {serviceName} is not installed."
                : $"Unable to query service {serviceName}. {result.Output}";
            return null;
        }

        /// <summary>
        /// Returns true at once when the service is already in the state, and false at once when a
        /// query fails, keeping QueryState's Error. Otherwise it polls every 250 ms and gives up
        /// once more than 10000 ms have passed, e.g. "Service X did not reach state RUNNING within
        /// 10 seconds; it is START_PENDING."
        /// </summary>
        private bool WaitForState(string serviceName, string state)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            string? current;
            // The comparison is exact and case-sensitive, so state must be spelled in capitals as
            // sc prints it.
            while ((current = QueryState(serviceName)) != state)
            {
                if (current == null)
                {
                    return false;
                }
                if (watch.ElapsedMilliseconds > ServiceWaitMs)
                {
                    Error = $"Service {serviceName} did not reach state {state} within {ServiceWaitMs / 1000} seconds; it is {current}.";
                    return false;
                }
                Thread.Sleep(ServicePollMs);
            }
            return true;
        }

        /// <summary>
        /// One quoted command-line argument; inner quotes are escaped as \".
        /// </summary>
        private static string Quote(string value)
        {
            // For example, C:\Program Files\a.exe becomes "C:\Program Files\a.exe", keeping the
            // space inside one argument.
            return "\"" + (value ?? "").Replace("\"", "\\\"") + "\"";
        }

        /// <summary>
        /// Maps to sc.exe's start= values: Manual to demand, Disabled to disabled, and any other
        /// value to auto.
        /// </summary>
        private static string ToScStartType(StartupType startupType)
        {
            switch (startupType)
            {
                case StartupType.Manual:
                    return "demand";
                case StartupType.Disabled:
                    return "disabled";
                default:
                    return "auto";
            }
        }

        /// <summary>
        /// Any HTTP answer counts as reachable, even 404 or 500, because only an exception leads to
        /// false; the response is disposed without reading its status. HttpClient reports its own
        /// timeout as TaskCanceledException, which gets the no-answer message.
        /// </summary>
        public async Task<bool> CheckNetworkCommunication(string uri)
        {
            try
            {
                using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(NetworkTimeoutSeconds) })
                using (await client.GetAsync(uri).ConfigureAwait(false))
                {
                    return true;
                }
            }
            catch (TaskCanceledException)
            {
                Error = $"Unable to reach {uri}. No answer within {NetworkTimeoutSeconds} seconds.";
            }
            catch (Exception ex)
            {
                Error = $"Unable to reach {uri}. {ex.GetBaseException().Message}";
            }
            _logger.LogWarning(Error);
            return false;
        }

        /// <summary>
        /// A service that cannot be queried fails at once with QueryState's Error. A service
        /// already RUNNING gets no start command. Any other state sends sc start, where a failure
        /// whose output carries 1056 is accepted, and then waits for RUNNING.
        /// </summary>
        public bool StartService(string serviceName)
        {
            var state = QueryState(serviceName);
            if (state == null)
            {
                return false;
            }
            if (state != "RUNNING")
            {
                var result = RunTool(ScTool, $"start \"{serviceName}\"");
                // 1056: an instance of the service is already running.
                if (result.ExitCode != 0 && !result.Output.Contains("1056"))
                {
                    Error = $"Unable to start service {serviceName}. {result.Output}";
                    return false;
                }
            }
            return WaitForState(serviceName, "RUNNING");
        }

        /// <summary>
        /// Mirrors StartService: no stop command when the service is already STOPPED, a failure
        /// carrying 1062 is accepted, then it waits for STOPPED.
        /// </summary>
        public bool StopService(string serviceName)
        {
            var state = QueryState(serviceName);
            if (state == null)
            {
                return false;
            }
            if (state != "STOPPED")
            {
                var result = RunTool(ScTool, $"stop \"{serviceName}\"");
                // 1062: the service has not been started.
                if (result.ExitCode != 0 && !result.Output.Contains("1062"))
                {
                    Error = $"Unable to stop service {serviceName}. {result.Output}";
                    return false;
                }
            }
            return WaitForState(serviceName, "STOPPED");
        }

        public bool RestartService(string serviceName)
        {
            // StartService runs only if StopService succeeded; on failure, Error holds the reason
            // from whichever step failed.
            return StopService(serviceName) && StartService(serviceName);
        }

        public async Task<bool> EnsureServiceHealth(SMIWindowsService smiService)
        {
            // QueryState blocks on sc.exe, so it runs on the thread pool.
            var state = await Task.Run(() => QueryState(smiService.WindowsServiceName)).ConfigureAwait(false);
            if (state == null)
            {
                // Prefixes QueryState's reason, e.g. "Foo service is not healthy. Service foo is
                // not installed."
                Error = $"{smiService.Name} service is not healthy. {Error}";
                return false;
            }
            if (state != "RUNNING")
            {
                Error = $"{smiService.Name} service is not running. Current state: {state}";
                return false;
            }
            // A service with CheckHealth false counts as healthy once it is RUNNING.
            if (!smiService.CheckHealth)
            {
                return true;
            }
            try
            {
                // The named client is chosen by the service's Name; the relative "health" path is
                // resolved against that client's base address.
                var client = _httpClientFactory.CreateClient(smiService.Name);
                using (var response = await client.GetAsync("health").ConfigureAwait(false))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        return true;
                    }
                    // For example, a 503 answer gives "... The health check answered 503 Service
                    // Unavailable."
                    Error = $"{smiService.Name} service is not healthy. The health check answered {(int)response.StatusCode} {response.ReasonPhrase}.";
                }
            }
            catch (Exception ex)
            {
                Error = $"{smiService.Name} service is not healthy. {ex.GetBaseException().Message}";
            }
            _logger.LogWarning(Error);
            return false;
        }

        /// <summary>
        /// Start runs the services in StartOrder, Stop and Disable in StopOrder; -1 leaves a service
        /// out. Stop and Disable skip services that are not installed. Every service is handled
        /// even after a failure; Error holds the last one.
        /// </summary>
        public bool ToggleCosMxServices(ServiceControl serviceControl)
        {
            var services = _servicesSettings.Services.Values;
            // With StartOrder values A=2, B=0 and C=-1, Start handles B then A and skips C.
            // OrderBy keeps the order Values yields when two services share a number.
            var ordered = serviceControl.Mode == ServiceMode.Start
                ? services.Where(s => s.StartOrder >= 0).OrderBy(s => s.StartOrder)
                : services.Where(s => s.StopOrder >= 0).OrderBy(s => s.StopOrder);

            bool result = true;
            foreach (var service in ordered.ToList())
            {
                var name = service.WindowsServiceName;
                bool ok;
                if (serviceControl.Mode == ServiceMode.Start)
                {
                    TriggerEvent($"Starting {service.Name} service", LogEventType.Information);
                    ok = StartService(name);
                }
                else if (QueryState(name, out bool notInstalled) == null && notInstalled)
                {
                    TriggerEvent($"{service.Name} service is not installed", LogEventType.Information);
                    continue;
                }
                else if (serviceControl.Mode == ServiceMode.Stop)
                {
                    TriggerEvent($"Stopping {service.Name} service", LogEventType.Information);
                    ok = StopService(name);
                }
                else
                {
                    // Every mode besides Start and Stop lands here, which among the named modes is
                    // Disable. The startup type is changed only after the stop succeeds.
                    TriggerEvent($"Disabling {service.Name} service", LogEventType.Information);
                    ok = StopService(name) && SetServiceStartupType(name, StartupType.Disabled);
                }
                if (!ok)
                {
                    // Re-sends Error as a bold Error event; result turns false, but the loop goes
                    // on to the remaining services.
                    LogEvent(LogEventType.Error, Error);
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Stops and deletes the hardware driver services named in HardwareDriverServices; those
        /// not installed are skipped. False only when a delete fails.
        /// </summary>
        public Task<bool> CleanupHardwareDriverServices()
        {
            // Task.Run keeps the blocking sc.exe calls off the caller's thread.
            return Task.Run(() =>
            {
                bool result = true;
                foreach (var name in _servicesSettings.HardwareDriverServices)
                {
                    // IsServiceInstalled also returns false when the query fails for another
                    // reason, so those services are skipped too.
                    if (!IsServiceInstalled(name))
                    {
                        continue;
                    }
                    TriggerEvent($"Removing hardware driver service {name}", LogEventType.Information);
                    if (!StopService(name))
                    {
                        // A failed stop is only a warning; the delete is tried anyway and decides
                        // the result.
                        LogEvent(LogEventType.Warning, Error);
                    }
                    var delete = RunTool(ScTool, $"delete \"{name}\"");
                    if (delete.ExitCode != 0)
                    {
                        LogEvent(LogEventType.Error, $"Unable to delete service {name}. {delete.Output}");
                        // The loop continues with the remaining services after a failed delete.
                        result = false;
                    }
                }
                return result;
            });
        }

        /// <summary>
        /// Creates every configured service that has a BinaryPath, with its StartupType; an
        /// existing service of that name is stopped and deleted first.
        /// </summary>
        public bool InstallCosMxServices()
        {
            // Services without a BinaryPath are left untouched. Unlike ToggleCosMxServices, the
            // first failed delete or create returns false at once, leaving later services
            // unprocessed.
            foreach (var service in _servicesSettings.Services.Values.Where(s => !string.IsNullOrEmpty(s.BinaryPath)))
            {
                var name = service.WindowsServiceName;
                TriggerEvent($"Installing {service.Name} service", LogEventType.Information);
                if (IsServiceInstalled(name))
                {
                    // The stop result is not checked; the delete below decides whether to go on.
                    StopService(name);
                    var delete = RunTool(ScTool, $"delete \"{name}\"");
                    if (delete.ExitCode != 0)
                    {
                        LogEvent(LogEventType.Error, $"Unable to delete service {name}. {delete.Output}");
                        return false;
                    }
                }
                // sc.exe needs a space after binPath= and start=. For example, BinaryPath
                // C:\a\s.exe with Manual runs: create "Svc" binPath= "C:\a\s.exe" start= demand.
                var create = RunTool(ScTool, $"create \"{name}\" binPath= {Quote(service.BinaryPath)} start= {ToScStartType(service.StartupType)}");
                if (create.ExitCode != 0)
                {
                    LogEvent(LogEventType.Error, $"Unable to create service {name}. {create.Output}");
                    return false;
                }
            }
            return true;
        }

        public bool SetServiceStartupType(string serviceName, StartupType startupType)
        {
            var startType = ToScStartType(startupType);
            // For example, Disabled gives: config "Svc" start= disabled.
            var result = RunTool(ScTool, $"config \"{serviceName}\" start= {startType}");
            if (result.ExitCode != 0)
            {
                Error = $"Unable to set startup type of service {serviceName} to {startType}. {result.Output}";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs `netsh advfirewall firewall {action} rule name="{name}" program="{application}" {args}`;
        /// on failure Error holds netsh's own words, such as "No rules match the specified criteria.".
        /// </summary>
        public bool SetFirewallRule(string application, string name, string action, string args)
        {
            // action goes in unquoted and args are appended as given; an empty application or args
            // is left out. For example, add, name X, program C:\a.exe and args dir=in action=allow
            // give: advfirewall firewall add rule name="X" program="C:\a.exe" dir=in action=allow.
            var netshArgs = $"advfirewall firewall {action} rule name={Quote(name)}";
            if (!string.IsNullOrEmpty(application))
            {
                netshArgs += $" program={Quote(application)}";
            }
            if (!string.IsNullOrEmpty(args))
            {
                netshArgs += " " + args;
            }
            var result = RunTool(NetshTool, netshArgs);
            if (result.ExitCode != 0)
            {
                Error = $"Unable to {action} firewall rule '{name}'. {result.Output}";
                return false;
            }
            return true;
        }

        public bool IsServiceInstalled(string serviceName)
        {
            // Returns false both for a service that is not installed and for one whose query
            // failed; Error tells which.
            return QueryState(serviceName) != null;
        }
    }
}

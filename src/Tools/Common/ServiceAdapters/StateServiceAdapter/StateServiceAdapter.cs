/*
 * Polls instrument services over HTTP for their application state and decides whether they are
 * idle. IsCosMxIdle takes the Application service, and optionally the Hardware service, from
 * SMIServicesSettings by dictionary key, then calls EnsureServiceIdle for each in turn and stops
 * at the first one that is not idle. EnsureServiceIdle asks up to Attempts times, one second
 * apart, and succeeds on the first answer whose state property reads Idle. Only the last attempt's
 * failure is reported. Progress messages go out through TriggerEvent, while final failures go
 * through LogEvent, which also writes to the logger and sets Error.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using TalviTo.SMI.Common.ServiceAdapters.Models;
using TalviTo.SMI.Tools.Common.ServiceAdapters.Configuration;

namespace TalviTo.SMI.Tools.Common.ServiceAdapters.StateServiceAdapter
{
    /// <summary>
    /// Asks the instrument services for their application state (api/applicationstate).
    /// </summary>
    public class StateServiceAdapter : IStateServiceAdapter
    {
        /// <summary>
        /// Compared case-insensitively, so "idle" and "IDLE" also pass.
        /// </summary>
        private const string IdleState = "Idle";
        /// <summary>A service that has just started may not answer yet, so it is asked a few times.</summary>
        private const int Attempts = 5;
        /// <summary>
        /// Waited before every attempt except the first, so five failed attempts take at least four
        /// seconds plus the request time.
        /// </summary>
        private const int RetryDelayMs = 1000;

        private readonly ILogger<StateServiceAdapter> _logger;
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly SMIServicesSettings _servicesSettings;

        /// <summary>
        /// Holds the last failure; a later successful check does not clear it.
        /// </summary>
        public string Error { get; set; }
        public StateServiceEvent StateServiceEvent { get; set; }

        public StateServiceAdapter(ILogger<StateServiceAdapter> logger, IHttpClientFactory httpClientFactory,
            IOptions<SMIServicesSettings> servicesSettings)
        {
            _logger = logger;
            _httpClientFactory = httpClientFactory;
            _servicesSettings = servicesSettings.Value;
            StateServiceEvent = new StateServiceEvent();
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
            // Every message goes to the logger at Information level, whatever logEventType is; the
            // severity reaches listeners through the event and Error.
            _logger.LogInformation(message);
            StateServiceEvent.TriggerEvent(new DoWorkState { LogEventType = logEventType, Message = message, EventLogFormat = format });
        }

        /// <summary>
        /// Raises the event with no format, leaving Error and the logger untouched; it is used for
        /// progress messages.
        /// </summary>
        private void TriggerEvent(string msg, LogEventType logEventType)
        {
            StateServiceEvent.TriggerEvent(new DoWorkState { LogEventType = logEventType, Message = msg });
        }

        public async Task<bool> EnsureServiceIdle(SMIWindowsService smiService)
        {
            TriggerEvent($"Checking that {smiService.Name} service is idle", LogEventType.Information);
            // Overwritten by each failed attempt, so only the final attempt's reason survives the
            // loop.
            string failure = "";
            for (int attempt = 1; attempt <= Attempts; attempt++)
            {
                if (attempt > 1)
                {
                    await Task.Delay(RetryDelayMs).ConfigureAwait(false);
                }
                try
                {
                    // The client is created from the service's Name, so its settings come from the
                    // factory registration under that name.
                    var client = _httpClientFactory.CreateClient(smiService.Name);
                    using (var response = await client.GetAsync("api/applicationstate").ConfigureAwait(false))
                    {
                        // The body is read before the status check, and a non-success answer is
                        // retried like any other failure.
                        var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        if (!response.IsSuccessStatusCode)
                        {
                            failure = $"{smiService.Name} service did not give its state. It answered {(int)response.StatusCode} {response.ReasonPhrase}.";
                            continue;
                        }
                        string state = "";
                        using (var json = JsonDocument.Parse(body))
                        {
                            // Property names match case-insensitively and the last match wins. A
                            // missing state leaves "", which is not idle. A root that is not an
                            // object throws and is caught. For example, {"State":"idle"} counts as
                            // idle.
                            foreach (var property in json.RootElement.EnumerateObject())
                            {
                                if (property.Name.Equals("state", StringComparison.OrdinalIgnoreCase))
                                {
                                    // ToString gives the text of a string value and raw JSON for
                                    // any other kind, so a number or a boolean never equals Idle.
                                    state = property.Value.ToString();
                                }
                            }
                        }
                        if (state.Equals(IdleState, StringComparison.OrdinalIgnoreCase))
                        {
                            TriggerEvent($"{smiService.Name} service is idle", LogEventType.Information);
                            return true;
                        }
                        // A service that answers but is busy is retried as well, so one that
                        // becomes idle within the attempts still passes.
                        failure = $"{smiService.Name} service is not idle. Current state: {state}";
                    }
                }
                catch (Exception ex)
                {
                    // GetBaseException reaches the innermost cause, such as a socket error under
                    // an HttpRequestException, and also covers JSON parse errors.
                    failure = $"{smiService.Name} service state could not be read. {ex.GetBaseException().Message}";
                }
            }
            // Reached only after every attempt failed; failure is never empty here because each
            // failing path sets it.
            LogEvent(LogEventType.Error, failure);
            return false;
        }

        /// <summary>
        /// The Application service, and with checkHardware the Hardware service, must be idle.
        /// </summary>
        public async Task<bool> IsCosMxIdle(bool checkHardware)
        {
            TriggerEvent("Checking that the instrument is idle", LogEventType.Information);
            // Application is always checked first; Hardware is added only when checkHardware is
            // true. These are dictionary keys, not service names.
            var keys = checkHardware ? new[] { "Application", "Hardware" } : new[] { "Application" };
            foreach (var key in keys)
            {
                // A missing key fails the whole check at once, and no later service is contacted.
                if (!_servicesSettings.Services.TryGetValue(key, out var smiService))
                {
                    LogEvent(LogEventType.Error, $"No {key} service is configured in SMIServicesSettings.");
                    return false;
                }
                // The checks are sequential: Hardware is asked only after Application reports
                // idle.
                if (!await EnsureServiceIdle(smiService).ConfigureAwait(false))
                {
                    return false;
                }
            }
            return true;
        }
    }
}

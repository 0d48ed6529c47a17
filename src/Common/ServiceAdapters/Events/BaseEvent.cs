using TalviTo.SMI.Common.ServiceAdapters.Models;

namespace TalviTo.SMI.Common.ServiceAdapters.Events
{
    /// <summary>
    /// Carries an adapter's progress and messages to whoever subscribes.
    /// </summary>
    public class BaseEvent
    {
        public event Action<DoWorkState>? EventOccurred;

        public void TriggerEvent(DoWorkState state)
        {
            EventOccurred?.Invoke(state);
        }
    }
}

using ProjectHours;

namespace ProjectHoursApp.Model
{
    /// <summary>
    /// The state of the timer as the page last set it; Finished until updated.
    /// </summary>
    public class GlobalTimerState
    {
        private TimerState state = TimerState.Finished;

        public TimerState GetState()
        {
            return state;
        }

        public void UpdateState(TimerState newState)
        {
            state = newState;
        }
    }
}

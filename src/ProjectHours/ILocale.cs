/*
 * Declares a locale contract for reading, setting and looking up localized strings, and the three
 * timer states.
 */
namespace ProjectHours
{
    public interface ILocale
    {
        string GetCurrent();
        void SetLocale();
        string GetLocalizedString(string key);
    }

    public enum TimerState
    {
        Running,
        Paused,
        Finished
    }
}

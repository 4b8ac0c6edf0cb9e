/*
 * Declares one operation that shows a rating prompt.
 */
namespace ProjectHoursApp.Utilities
{
    public interface IRatingService
    {
        void ShowRatingPrompt();
    }
}

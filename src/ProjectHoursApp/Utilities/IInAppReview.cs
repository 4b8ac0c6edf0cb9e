/*
 * Declares one operation that launches an in-app review.
 */
namespace ProjectHoursApp.Utilities
{
    public interface IInAppReview
    {
        void LaunchReview();
    }


}

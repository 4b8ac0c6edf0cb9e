// Stand-in for the package Plugin.StoreReview, which no registry serves: the app-store review
// request. It records each request and does nothing else.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Plugin.StoreReview
{
    public class StoreReview
    {
        public List<bool> Requests { get; } = new List<bool>();

        public Task RequestReview(bool testMode)
        {
            Requests.Add(testMode);
            return Task.CompletedTask;
        }
    }

    public static class CrossStoreReview
    {
        public static StoreReview Current { get; } = new StoreReview();
    }
}

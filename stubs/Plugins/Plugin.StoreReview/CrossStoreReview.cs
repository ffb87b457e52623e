// Stand-in for Plugin.StoreReview: no app store is reachable here, so a review request only prints "[store] review requested" and nothing is ever reviewed.
namespace Plugin.StoreReview
{
    public static class CrossStoreReview
    {
        public static IStoreReview Current { get; } = new NoStore();

        private class NoStore : IStoreReview
        {
            public Task RequestReview(bool testMode)
            {
                Console.WriteLine("[store] review requested");
                return Task.CompletedTask;
            }
        }
    }

    public interface IStoreReview
    {
        Task RequestReview(bool testMode);
    }
}

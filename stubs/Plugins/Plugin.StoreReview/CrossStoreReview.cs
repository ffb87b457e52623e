// Stand-in for Plugin.StoreReview: no app store is reachable here, so a review request opens nothing and nothing is ever reviewed.
namespace Plugin.StoreReview
{
    public static class CrossStoreReview
    {
        public static IStoreReview Current { get; } = new NoStore();

        private class NoStore : IStoreReview
        {
            public Task RequestReview(bool testMode)
            {
                return Task.CompletedTask;
            }
        }
    }

    public interface IStoreReview
    {
        Task RequestReview(bool testMode);
    }
}

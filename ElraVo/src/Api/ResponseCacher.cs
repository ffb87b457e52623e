using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Akavache;
using ElraVo.Managers;
using Newtonsoft.Json;

namespace ElraVo.Api
{
    /// <summary>
    /// Loads one API response of the logged-in user and keeps the last one in the local cache,
    /// under "{user id}-{cache key suffix}". A logout or an app update drops the user's copy.
    /// </summary>
    public class ResponseCacher<T> where T : class
    {
        /// <summary>
        /// isUpdated is null when there was no cached copy or T is not a ComparableResponseModel;
        /// otherwise it tells whether the response differs from the cached copy.
        /// </summary>
        public delegate void ResponseLoadedEventHandler(T response, bool? isUpdated);
        public delegate void ResponseErrorEventHandler(ApiClientException exception);

        /// <summary>
        /// Raised after every successful load, whatever callbacks the load was given.
        /// </summary>
        public event ResponseLoadedEventHandler ResponseLoaded;
        public event ResponseErrorEventHandler ResponseError;

        private readonly UserManager userManager;
        private readonly string cacheKeySuffix;
        private readonly Func<Task<T>> request;

        /// <summary>
        /// UserManager is still in its constructor here, so it is only stored and subscribed to.
        /// </summary>
        public ResponseCacher(UserManager userManager, AppManager appManager, string cacheKeySuffix, Func<Task<T>> request)
        {
            this.userManager = userManager;
            this.cacheKeySuffix = cacheKeySuffix;
            this.request = request;

            userManager.UserLogOut += async user => await BlobCache.LocalMachine.Invalidate(GetCacheKey(user.Id));
            // A copy stored by an older version may no longer fit the models.
            appManager.AppUpdated += async () =>
            {
                if (userManager.IsLoggedIn)
                {
                    await BlobCache.LocalMachine.Invalidate(GetCacheKey(userManager.CurrentUser.Id));
                }
            };
        }

        private string GetCacheKey(string userId)
        {
            return $"{userId}-{cacheKeySuffix}";
        }

        /// <summary>
        /// Null when logged out or nothing is cached.
        /// </summary>
        public async Task<T> LoadCachedResponse()
        {
            if (!userManager.IsLoggedIn)
            {
                return null;
            }

            try
            {
                var json = await BlobCache.LocalMachine.GetObject<string>(GetCacheKey(userManager.CurrentUser.Id));
                return JsonConvert.DeserializeObject<T>(json, ComparableResponseModel.DataSettings);
            }
            catch (KeyNotFoundException)
            {
                return null;
            }
        }

        public Task LoadResponse(ResponseLoadedEventHandler loadedCallback = null)
        {
            return LoadResponse(null, loadedCallback);
        }

        /// <summary>
        /// Hands the cached copy, if any, to cachedCallback, then requests a fresh one. On success
        /// it is stored and given to loadedCallback and ResponseLoaded; on an API error the cached
        /// copy stays, errorCallback and ResponseError get the exception, and nothing is thrown.
        /// Does nothing while logged out.
        /// </summary>
        public async Task LoadResponse(Action<T> cachedCallback, ResponseLoadedEventHandler loadedCallback = null,
                                       ResponseErrorEventHandler errorCallback = null)
        {
            if (!userManager.IsLoggedIn)
            {
                return;
            }

            var cacheKey = GetCacheKey(userManager.CurrentUser.Id);
            var cached = await LoadCachedResponse();
            if (cached != null)
            {
                cachedCallback?.Invoke(cached);
            }

            T response;
            try
            {
                response = await request();
            }
            catch (ApiClientException exception)
            {
                errorCallback?.Invoke(exception);
                ResponseError?.Invoke(exception);
                return;
            }

            bool? isUpdated = null;
            if (cached is ComparableResponseModel cachedModel)
            {
                isUpdated = !cachedModel.ContentEquals(response as ComparableResponseModel);
            }

            await BlobCache.LocalMachine.InsertObject(cacheKey, JsonConvert.SerializeObject(response, ComparableResponseModel.DataSettings));
            loadedCallback?.Invoke(response, isUpdated);
            ResponseLoaded?.Invoke(response, isUpdated);
        }
    }
}

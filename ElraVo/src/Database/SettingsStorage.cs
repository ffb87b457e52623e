/*
 * Persists the signed-in user and per-user settings as JSON in the app's Properties dictionary,
 * and the auth token in Xamarin.Essentials SecureStorage. Load methods fall back to a new default
 * object or an empty string instead of throwing. Secure-storage failures are written to the
 * console and passed to the SegmentManager's TrackError.
 */
using System;
using System.Threading.Tasks;
using ElraVo.Managers;
using ElraVo.Models;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace ElraVo.Database
{
	public class SettingsStorage
	{
		SegmentManager trackingManager;

		public SettingsStorage(SegmentManager trackingManager)
        {
			this.trackingManager = trackingManager;
        }

		const string UserKey = "user";
		const string AuthTokenKey = "authToken";

		public bool CurrentUserExists()
		{
			return App.Instance.Properties.ContainsKey(UserKey);
		}

		public UserModel LoadCurrentUser()
		{
            try
            {
                // A missing key yields null here, which makes deserialization throw and lands in
                // the fallback below.
                var userJson = App.Instance.Properties[UserKey] as string;
                return JsonConvert.DeserializeObject<UserModel>(userJson);
            }
            catch (Exception e)
            {
                // An empty UserModel comes back for a missing or unreadable entry, so
                // CurrentUserExists is the way to tell whether a user was saved.
                return new UserModel();
            }
		}

		public void SaveCurrentUser(UserModel userModel)
		{
			// A null user is ignored, leaving any stored user in place.
			if (userModel == null)
				return;

			var userJson = JsonConvert.SerializeObject(userModel);
			App.Instance.Properties[UserKey] = userJson;
			// The save task is started but not awaited, so this returns before the write
			// completes.
			App.Instance.SavePropertiesAsync();
		}

        public void RemoveCurrentUser()
        {
            // Only the in-memory dictionary changes here; no save is started.
            App.Instance.Properties.Remove(UserKey);
        }

        #region UserSettings

        public bool UserSettingsExists(string userId)
        {
			return App.Instance.Properties.ContainsKey(GetCurrentUserSettingsKey(userId));
        }

		public UserSettings LoadUserSettings(string userId)
		{
			try
			{
				// The fallback covers stored JSON text null, which deserializes to null instead of
				// throwing.
				return JsonConvert.DeserializeObject<UserSettings>(App.Instance.Properties[GetCurrentUserSettingsKey(userId)] as string) 
					?? new UserSettings();
			}
			catch (Exception e)
			{
				return new UserSettings();
			}
		}

		public void SaveUserSettings(string userId, UserSettings settings)
		{
			var userSettingsJson = JsonConvert.SerializeObject(settings);
			App.Instance.Properties[GetCurrentUserSettingsKey(userId)] = userSettingsJson;
			App.Instance.SavePropertiesAsync();
		}

        #endregion

		public async Task<string> LoadAuthToken()
        {
			try
			{
				return await SecureStorage.GetAsync(AuthTokenKey);
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
				trackingManager.TrackError(e, true);
				// Returning an empty token lets callers treat a secure-storage error like an
				// absent token.
				return "";
			}
        }

		public async Task SaveAuthToken(string authToken)
		{
            try
            {
                await SecureStorage.SetAsync(AuthTokenKey, authToken);
            }
            catch (Exception e)
            {
				Console.WriteLine(e.Message);
				trackingManager.TrackError(e, true);
            }
		}

		public void RemoveAuthToken()
		{
			SecureStorage.Remove(AuthTokenKey);
		}

        private string GetCurrentUserSettingsKey(string userId)
        {
			// The user id is appended as given, so each user gets a separate settings entry.
			return $"user-settings-{userId}";
        }
	}
}

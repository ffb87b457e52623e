/*
 * Launcher activity shown in portrait with the splash theme: on resume it starts MainActivity,
 * copying this activity's intent extras across, and NoHistory keeps it off the back stack.
 */
using Android.App;
using Android.Content;

using Android.Content.PM;

using Android.Media;
using Android.Provider;

namespace ElraVo.Droid
{
    [Activity(Theme = "@style/SplashScreen", MainLauncher = true, NoHistory = true, ScreenOrientation = ScreenOrientation.Portrait)]
    public class SplashScreenActivity : Activity
    {
        protected override void OnResume()
        {
            base.OnResume();
            Intent startActivity = new Intent(Application.Context, typeof(MainActivity));
            if(Intent != null)
            {
                startActivity.PutExtras(this.Intent);
            }
            this.StartActivity(startActivity);
        }

        // Disable physical back button
        public override void OnBackPressed()
        {
        }
    }
}

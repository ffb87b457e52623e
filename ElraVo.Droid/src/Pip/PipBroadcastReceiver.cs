/*
 * Handles picture-in-picture media-control broadcasts: when the action matches and control_type is
 * 1, it awaits the headset ramp-down and then removes the activity's PiP actions; other values,
 * including a missing extra read as 0, are ignored.
 */
using Android.Content;

using ElraVo.Droid.Pip;


using Xamarin.Forms;

namespace ElraVo.Droid.Pip
{
    public class PipBroadcastReceiver : BroadcastReceiver
    {
        private readonly MainActivity self;

        public PipBroadcastReceiver(MainActivity self)
        {
            this.self = self;
        }

        public override async void OnReceive(Context context, Intent intent)
        {
            if (intent == null || !"media_control".Equals(intent.Action))
            {
                return;
            }

            int controlType = intent.GetIntExtra("control_type", 0);

            if (controlType == 1)
            {
                await App.AppManager.Headset.RampDown();
                self.RemovePipActions();
            }
        }
    }
}

using ElraVo.Managers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Plugin.BLE;

namespace ElraVo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        public App()
        {
            // Loads the resources declared in App.xaml; BulletList resolves its styles from them
            // by key.
            this.InitializeComponent();
        }
    }
}

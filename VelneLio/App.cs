/*
 * Starts the app on the hybrid web view page and, on each resume, keeps the screen on and
 * broadcasts an "onResume" message.
 */
using Xamarin.Forms;
using Xamarin.Essentials;

namespace VelneLio
{
    public class App : Application
    {
        public App()
        {
            MainPage = new HybridWebViewPageCS();
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
            DeviceDisplay.KeepScreenOn = true;
            MessagingCenter.Send<App>(this, "onResume");
        }
    }
}

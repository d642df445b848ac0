/*
 * Builds the single page that holds the hybrid web view and wires it to an AppClient. The client
 * starts with the stored device identifiers, a storage path from the platform IFileSystemService
 * and any saved temperature unit. It also gets callbacks that save device and unit changes back
 * through the view. Client events are turned into JSON and sent to the view, and web function
 * calls go to client.ProcessMessage with the result returned as JSON.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

using MILEVIA.AppCore.Utils;
using MILEVIA.AppCore;

namespace VelneLio
{
    public class HybridWebViewPageCS : ContentPage
    {
        HybridWebView hybridWebView;

        public readonly AppClient client;

        public HybridWebViewPageCS()
        {
            hybridWebView = new HybridWebView
            {
                Uri = "index.html",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            string model = Xamarin.Essentials.DeviceInfo.Model;
            // Only the exact model string "M700" sets this flag.
            bool is_M700 = model == "M700";
            client = new AppClient(hybridWebView.LastConnectedDevices, true, is_M700);
            client.EventListener += Client_EventListener;
            client.InitAction = hybridWebView.InvokeInit;


            // Resolved through DependencyService, so each platform project must register an
            // IFileSystemService implementation, or Get returns null and this line throws.
            client.StoragePath = DependencyService.Get<IFileSystemService>().GetStorage();
            client.LastConnectedDevice = (device) =>  hybridWebView.AddLastDevice(device);
            client.LastDisconnectedDevice = (device) => hybridWebView.DeleteLastDevice(device);
            // Replaces the client's unit only when one was saved; the TempUnit callback below
            // saves any later change.
            if (hybridWebView.TemperatureUnit != null)
                client.TemperatureUnit = hybridWebView.TemperatureUnit;
            client.TempUnit = (unit) => hybridWebView.TemperatureUnit = unit;
            client.OpenFile = (path) => hybridWebView.OpenFile(path);

            hybridWebView.RegisterAction(HandleAction);
            hybridWebView.RegisterFunction(HandleFunc);

            MessagingCenter.Send(this, "TEST");

            // Build the page.
            Content = hybridWebView;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<App>(this, "onResume");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The subscription is removed in OnDisappearing, so the page receives the App's
            // "onResume" message only while it is shown.
            MessagingCenter.Subscribe<App>(this, "onResume", (app) =>
            {

            });
        }


        private void Client_EventListener(object sender, MILEVIA.AppCore.Events.StationEventArgs e)
        {
            Console.WriteLine("Client_EventListener");
            var json = Common.ToJson(e.Message);
            Console.WriteLine(json);
            hybridWebView.DispatchMessage(json);
        }

        /// <summary>
        /// Any exception from processing or serialization is logged and yields null, the same value
        /// the view returns when no function is registered.
        /// </summary>
        private async Task<string> HandleFunc(string json)
        {
            string jsonResponse = null;
            try
            {
                var result = await client.ProcessMessage(json);
                jsonResponse = Common.ToJson(result);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            return jsonResponse;
        }

        private void HandleAction(string json)
        {
        }
    }
}

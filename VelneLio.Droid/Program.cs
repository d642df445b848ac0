using MILEVIA.AppCore.Messaging;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace VelneLio.Droid
{
    /// <summary>
    /// The start on this machine, which has no phone: it does what MainActivity and the
    /// HybridWebView renderer do there. The page's messages are read as JSON lines from standard
    /// input; what would run in the page, and each message's answer, is written to standard output.
    /// </summary>
    public static class Program
    {
        public static async Task Main()
        {
            // A phone gives every app its data folder; on a fresh machine it may not exist yet.
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
            Forms.Init();
            var app = new App();
            app.SendStart();

            var webView = (HybridWebView)((ContentPage)app.MainPage).Content;
            webView.RegisterInit(() => Console.WriteLine(JSDispatchFactory.CreateJavascriptDispatchFunction()));
            webView.DispatchedMessage += (sender, json) => Console.WriteLine(JSDispatchFactory.CreateJavascriptDispatchCaller(json));

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                Console.WriteLine(await webView.InvokeFunction(line));
            }
        }
    }
}

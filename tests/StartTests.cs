/*
 * Runs the program's start and the Xamarin pieces around it. Start feeds Program.Main JSON
 * messages on its standard input; each message's true or false answer and each JavaScript dispatch
 * come back as printed lines. The other tests create App, HybridWebViewPage and HybridWebView
 * directly after Forms.Init. Remembered stations, the temperature unit and
 * FilePickerImplementation.PickedFile outlast a single test, so the tests that change them set
 * them back.
 */
using MILEVIA.AppCore;
using JSDispatchFactory = MILEVIA.AppCore.Messaging.JSDispatchFactory;
using Plugin.FilePicker;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using VelneLio;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace MILEVIA.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Every dispatch line the start prints begins with this text, which tells script calls
        /// apart from plain answers.
        /// </summary>
        private const string Dispatch = "javascript: (function() { var msg = ";

        /// <summary>
        /// The same JSON shape that Page.Send uses.
        /// </summary>
        private static string Message(string type, string guid = null, string payload = null)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(new { type, payload, guid });
        }

        /// <summary>
        /// App created as the start creates it, with its page's HybridWebView.
        /// </summary>
        private static (App, HybridWebView) NewApp()
        {
            // Must run before App is created, because the pages need Device.PlatformServices.
            Forms.Init();
            var app = new App();
            return (app, (HybridWebView)((ContentPage)app.MainPage).Content);
        }

        [Fact]
        public async Task TheStartPassesThePagesMessagesAndPrintsWhatRunsInThePage()
        {
            var station = StationTests.NewStation();
            string guid = station.Id.ToString();
            var start = new Start();
            start.Type(Message("APP_INIT"));
            // The dispatch function appears in the output once APP_INIT has been handled.
            Assert.NotNull(await start.WaitFor(20, JSDispatchFactory.CreateJavascriptDispatchFunction()));

            start.Type(Message("CONNECT_BTDEVICE", guid));
            // Bluetooth data for this station's guid with a software version shows that the
            // connection was made.
            Assert.NotNull(await start.WaitFor(20, Dispatch, "\"type\":\"BLUETOOTH_DATA\"", "\"guid\":\"" + guid + "\"", "softwareVersion"));
            Assert.Contains(guid, new HybridWebView().LastConnectedDevices);

            start.Type(Message("DISCONNECT_BTDEVICE", guid));
            await start.End();
            // Each of the three messages answers "true" on its own line.
            Assert.Equal(3, start.Lines.Count(l => l == "true"));
            Assert.DoesNotContain(guid, new HybridWebView().LastConnectedDevices);
        }

        [Fact]
        public async Task TheTemperatureUnitIsSavedForTheNextStart()
        {
            // Cleared so that a unit saved by an earlier run can't decide the result.
            Preferences.Set("tempUnit", null);
            var first = new Start();
            first.Type(Message("APP_INIT"));
            first.Type(Message("BTDEVICE_SET_TEMP_UNIT", payload: "F"));
            await first.End();
            // With zero seconds WaitFor looks only once. The unit is set after the init, so the
            // first start never dispatches INIT_TEMP_UNIT_F.
            Assert.Null(await first.WaitFor(0, "INIT_TEMP_UNIT_F"));

            var next = new Start();
            next.Type(Message("APP_INIT"));
            await next.End();
            // Only the next start's init reports the saved unit.
            Assert.NotNull(await next.WaitFor(0, Dispatch, "\"type\":\"INIT_TEMP_UNIT_F\""));
            Preferences.Set("tempUnit", null);
        }

        [Fact]
        public async Task ManualsAreListedAndOpenedFromTheStorageFolderOnly()
        {
            var storage = Directory.CreateDirectory(Path.Combine(TestSetup.Home, "manuals-" + Guid.NewGuid().ToString("N"))).FullName;
            var manual = Path.Combine(storage, "BT2 manual.pdf");
            File.WriteAllText(manual, "%PDF-1.4");
            var outside = Path.Combine(TestSetup.Home, "outside.pdf");
            File.WriteAllText(outside, "%PDF-1.4");
            Environment.SetEnvironmentVariable("STORAGE_FOLDER", storage);
            try
            {
                var start = new Start();
                start.Type(Message("BTDEVICE_GET_PDF_FILES"));
                start.Type(Message("BTDEVICE_OPEN_PDF_FILE", payload: manual));
                // The ".." path leads out of the storage folder, so this request is answered
                // "false" and the file is not opened.
                start.Type(Message("BTDEVICE_OPEN_PDF_FILE", payload: Path.Combine(storage, "..", "outside.pdf")));
                await start.End();

                var list = await start.WaitFor(0, Dispatch, "\"type\":\"PDF_FILES\"");
                // The payload is a JSON string inside the printed JSON, so its quotes appear
                // escaped twice; the name has no ".pdf".
                Assert.Contains("\\\"name\\\":\\\"BT2 manual\\\"", list);
                Assert.Contains("OPEN FILE " + manual, start.Lines);
                Assert.DoesNotContain(start.Lines, l => l.StartsWith("OPEN FILE") && l.Contains("outside"));
                Assert.Equal(new[] { "true", "true", "false" }, start.Lines.Where(l => l == "true" || l == "false"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("STORAGE_FOLDER", null);
            }
        }

        [Fact]
        public void TheXamlPageHoldsItsHybridWebView()
        {
            Forms.Init();
            var page = new HybridWebViewPage();
            Assert.IsType<HybridWebView>(page.Content);
            // FindByName returns the same view the page holds as its content.
            Assert.Same(page.Content, page.FindByName<HybridWebView>("hybridWebView"));
        }

        [Fact]
        public void ResumeKeepsTheScreenOnAndTellsThePage()
        {
            var (app, _) = NewApp();
            int resumed = 0;
            MessagingCenter.Subscribe<App>(this, "onResume", a => resumed++);
            // Reset first, so the assertion shows that resuming turns it on.
            DeviceDisplay.KeepScreenOn = false;

            app.SendResume();
            Assert.True(DeviceDisplay.KeepScreenOn);
            Assert.Equal(1, resumed);
            // Unsubscribed so that resumes in other tests are not counted.
            MessagingCenter.Unsubscribe<App>(this, "onResume");
        }

        [Fact]
        public async Task TheFileDialogGivesThePickedFirmwareOrNothing()
        {
            var webView = new HybridWebView();
            var picked = Path.Combine(TestSetup.Home, "picked.hex.b16");
            // A single record: the little-endian length 3 and then "WHW".
            File.WriteAllBytes(picked, new byte[] { 3, 0, (byte)'W', (byte)'H', (byte)'W' });
            try
            {
                FilePickerImplementation.PickedFile = picked;
                using (var reader = await webView.OpenFileDialog())
                {
                    Assert.Equal("WHW", System.Text.Encoding.Default.GetString(new FirmwareEncoderH16(reader).GetCommands().Single()));
                }
                FilePickerImplementation.PickedFile = null;
                // With no picked file the dialog gives null.
                Assert.Null(await webView.OpenFileDialog());
            }
            finally
            {
                // Reset even on failure, because the picked file is static and would be picked in
                // other tests.
                FilePickerImplementation.PickedFile = null;
            }
        }

        [Fact]
        public async Task TheWebViewsCallbacksAndRememberedStations()
        {
            var webView = new HybridWebView();
            var actions = new List<string>();
            int inits = 0;
            webView.RegisterAction(actions.Add);
            webView.RegisterInit(() => inits++);
            // Before any function is registered, InvokeFunction gives null.
            Assert.Null(await webView.InvokeFunction("x"));
            webView.RegisterFunction(data => Task.FromResult(data + "!"));

            webView.InvokeAction("a");
            // A null action is not passed to the registered action, so only "a" is recorded.
            webView.InvokeAction(null);
            webView.InvokeInit();
            Assert.Equal("x!", await webView.InvokeFunction("x"));
            Assert.Null(await webView.InvokeFunction(null));
            // Cleanup drops the action and init callbacks, but the registered function still
            // answers, as "y!" shows.
            webView.Cleanup();
            webView.InvokeAction("b");
            Assert.Equal(new[] { "a" }, actions);
            Assert.Equal(1, inits);
            Assert.Equal("y!", await webView.InvokeFunction("y"));

            webView.LastConnectedDevices = new List<string>();
            webView.AddLastDevice("one");
            webView.AddLastDevice("two");
            // The test expects only "two" to remain after "one" is added twice and deleted once,
            // and deleting an unknown station changes nothing.
            webView.AddLastDevice("one");
            webView.DeleteLastDevice("one");
            webView.DeleteLastDevice("unknown");
            // A new HybridWebView sees the same list, so remembered stations outlast the instance.
            Assert.Equal(new[] { "two" }, new HybridWebView().LastConnectedDevices);
            webView.DeleteLastDevice("two");
        }

        [Fact]
        public void TheDispatchCallCarriesTheMessageAndNothingForAnEmptyOne()
        {
            // An empty or null message gives no call at all.
            Assert.Null(JSDispatchFactory.CreateJavascriptDispatchCaller(""));
            Assert.Null(JSDispatchFactory.CreateJavascriptDispatchCaller(null));
            // The payload arrives as a JSON string and is parsed inside the script.
            Assert.Contains("var msg = {\"type\":\"X\"}; msg.payload = JSON.parse(msg.payload);", JSDispatchFactory.CreateJavascriptDispatchCaller("{\"type\":\"X\"}"));
            Assert.StartsWith("function invokeCSharpAction(data)", JSDispatchFactory.CreateJavascriptDispatchFunction());
        }
    }
}

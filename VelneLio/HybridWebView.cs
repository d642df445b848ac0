/*
 * Defines a Xamarin.Forms view that connects page code to a web page named by Uri. The Register
 * methods store an action, a function and an init callback in fields, and the matching Invoke
 * methods run them. DispatchMessage raises an event for outgoing messages. Device identifiers and
 * the temperature unit are kept in Xamarin.Essentials Preferences, with the identifier list stored
 * as a JSON array.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Xamarin.Essentials;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace VelneLio
{
    public class HybridWebView : View
    {
        public static readonly BindableProperty UriProperty = BindableProperty.Create(
            propertyName: "Uri",
            returnType: typeof(string),
            declaringType: typeof(HybridWebView),
            defaultValue: default(string));

        public event EventHandler<string> DispatchedMessage;

        /// <summary>
        /// Lets the user pick one file with the "b16" type filter and wraps its full in-memory
        /// contents in a BinaryReader; returns null when the picker yields nothing.
        /// </summary>
        public async Task<BinaryReader> OpenFileDialog()
        {
            var data = await CrossFilePicker.Current.PickFile(new string[] { "b16" });
            if (data == null)
                return null;//cancelled
            var stream = new MemoryStream(data.DataArray);
            return new BinaryReader(stream);
        }

        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }

        /// <summary>
        /// Opens the file at path with the platform's default handler on the main thread; any
        /// launch exception is written to the console and not passed to the caller.
        /// </summary>
        public async void OpenFile(string path)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await Launcher.OpenAsync(new OpenFileRequest
                    {
                        File = new ReadOnlyFile(path)
                    });
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.ToString());
                }
            }
            );
        }

        public String LastConnectedDevice
        {
            get { return Preferences.Get("uuid", null); }
            set { Preferences.Set("uuid", value); }
        }

        public List<String> LastConnectedDevices
        {
            // Reads the "uuids" key as a JSON string list, defaulting to "[]" so an unset key
            // gives an empty list; each get deserializes a fresh list, so changes must be written
            // back through the setter.
            get { return JsonConvert.DeserializeObject<List<String>>(Preferences.Get("uuids", "[]")); }
            set { Preferences.Set("uuids", JsonConvert.SerializeObject(value)); }
        }

        /// <summary>
        /// Appends uuid only if it is not already stored, so the list holds no duplicates; e.g.
        /// with ["a"] stored, adding "a" returns early and adding "b" stores ["a","b"].
        /// </summary>
        public void AddLastDevice(string uuid)
        {
            var devices = LastConnectedDevices;
            if (LastConnectedDevices.Find((d) => d == uuid) != null)
                return;
            devices.Add(uuid);
            LastConnectedDevices = devices;
        }

        /// <summary>
        /// Rebuilds the list without every entry equal to uuid and writes it back, even when
        /// nothing matched.
        /// </summary>
        public void DeleteLastDevice(string uuid)
        {
            var devices = LastConnectedDevices;
            var newDevices = new List<string>();
            foreach(var device in devices)
                if (device != uuid)
                    newDevices.Add(device);
            LastConnectedDevices = newDevices;
        }

        public String TemperatureUnit
        {
            get { return Preferences.Get("tempUnit", null); }
            set { Preferences.Set("tempUnit", value); }
        }

        /// <summary>
        /// Callbacks set by the Register methods; each Register call replaces the previous one.
        /// </summary>
        Action<string> action;
        Func<string, Task<string>> process;
        Action actionInit;

        public void RegisterAction(Action<string> callback)
        {
            action = callback;
        }

        public void RegisterFunction(Func<string, Task<string>> callback)
        {
            process = callback;
        }

        public void RegisterInit(Action callback)
        {
            actionInit = callback;
        }

        public void DispatchMessage(string args)
        {
            DispatchedMessage?.Invoke(this, args);
        }

        /// <summary>
        /// Clears only the action callback; the function and init callbacks stay registered.
        /// </summary>
        public void Cleanup()
        {
            action = null;
        }

        public void InvokeInit()
        {
            actionInit?.Invoke();
        }

        /// <summary>
        /// Does nothing when no action is registered or data is null.
        /// </summary>
        public void InvokeAction(string data)
        {
            if (action == null || data == null)
            {
                return;
            }
            action.Invoke(data);
        }

        /// <summary>
        /// Returns null without calling anything when no function is registered or data is null, so
        /// callers cannot tell that case from a null result.
        /// </summary>
        public async Task<string> InvokeFunction(string data)
        {
            if (process == null || data == null)
            {
                return null;
            }
            return await process.Invoke(data);
        }
    }
}

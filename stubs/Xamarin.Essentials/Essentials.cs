// Stand-in for Xamarin.Essentials (served by NuGet, but its portable build throws
// NotImplementedInReferenceAssemblyException for these): the members the app calls, done on this
// machine. The device model is the setting DEVICE_MODEL; preferences are kept in a file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        /// <summary>
        /// The setting DEVICE_MODEL ("M700" is the handheld), empty when it is not set.
        /// </summary>
        public static string Model
        {
            get { return Environment.GetEnvironmentVariable("DEVICE_MODEL") ?? string.Empty; }
        }
    }

    public static class DeviceDisplay
    {
        public static bool KeepScreenOn { get; set; }
    }

    /// <summary>
    /// Kept in VelneLio.preferences.json under the local application data folder, so that they last
    /// from one start to the next. Setting null removes a key.
    /// </summary>
    public static class Preferences
    {
        private static readonly object gate = new object();

        private static string FilePath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VelneLio.preferences.json"); }
        }

        public static string Get(string key, string defaultValue)
        {
            lock (gate)
            {
                return Load().TryGetValue(key, out var value) ? value : defaultValue;
            }
        }

        public static void Set(string key, string value)
        {
            lock (gate)
            {
                var values = Load();
                if (value == null) values.Remove(key); else values[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
            }
        }

        private static Dictionary<string, string> Load()
        {
            return File.Exists(FilePath)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                : new Dictionary<string, string>();
        }
    }

    public static class MainThread
    {
        /// <summary>
        /// The start on this machine runs no UI loop: the action runs at once on the calling thread.
        /// </summary>
        public static void BeginInvokeOnMainThread(Action action)
        {
            action();
        }
    }

    public static class Launcher
    {
        /// <summary>
        /// A phone hands the file to the app that opens its kind; here the launcher says on standard
        /// output which file it opens.
        /// </summary>
        public static Task OpenAsync(OpenFileRequest request)
        {
            Console.WriteLine("OPEN FILE " + request.File.FullPath);
            return Task.CompletedTask;
        }
    }

    public class OpenFileRequest
    {
        public ReadOnlyFile File { get; set; }
    }

    public class ReadOnlyFile
    {
        public ReadOnlyFile(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }
}

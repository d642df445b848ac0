// Stand-in for Xamarin.Forms' Android platform (Forms.Init in Xamarin.Forms.Platform.Android, which
// needs a phone): Init sets Device.PlatformServices and an ISystemResourcesProvider in
// DependencyService, as Forms.Init does, so that App and its pages can be created on this machine.
// Nothing is drawn: the members that only drawing, animation or the network use are not supported.
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init()
        {
            Device.PlatformServices = new ConsolePlatformServices();
            DependencyService.Register<ISystemResourcesProvider, ConsoleSystemResourcesProvider>();
        }
    }

    internal class ConsoleSystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary();
        }
    }

    internal class ConsolePlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => false;

        public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// There is no UI loop: the action runs at once.
        /// </summary>
        public void BeginInvokeOnMainThread(Action action)
        {
            action();
        }

        /// <summary>
        /// DependencyService looks for [assembly: Dependency] in these.
        /// </summary>
        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public Ticker CreateTicker() => throw new NotSupportedException();

        public string GetHash(string input) => throw new NotSupportedException();

        public string GetMD5Hash(string input) => throw new NotSupportedException();

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => throw new NotSupportedException();

        public Color GetNamedColor(string name) => throw new NotSupportedException();

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        public void OpenUriAction(Uri uri) => throw new NotSupportedException();

        public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException();

        public void QuitApplication() => throw new NotSupportedException();

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => throw new NotSupportedException();
    }
}

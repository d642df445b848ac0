using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The Bluetooth singleton and the databases are static: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MILEVIA.Tests
{
    internal static class TestSetup
    {
        public static readonly string Home = Path.Combine(Path.GetTempPath(), "milevia-tests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// DbPath lies under LocalApplicationData: point it at a fresh folder before its first use.
        /// </summary>
        [ModuleInitializer]
        internal static void Init()
        {
            Directory.CreateDirectory(Home);
            Environment.SetEnvironmentVariable("HOME", Home);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Home);
        }
    }
}

using System;
using System.IO;
using Xamarin.Forms;

[assembly: Dependency(typeof(VelneLio.Droid.FileSystemService))]
namespace VelneLio.Droid
{
    /// <summary>
    /// The storage folder, where the page finds firmware files and manuals: the setting
    /// STORAGE_FOLDER, else VelneLio in the local application data folder.
    /// </summary>
    public class FileSystemService : IFileSystemService
    {
        public string GetStorage()
        {
            var folder = Environment.GetEnvironmentVariable("STORAGE_FOLDER")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VelneLio");
            return Directory.CreateDirectory(folder).FullName;
        }
    }
}

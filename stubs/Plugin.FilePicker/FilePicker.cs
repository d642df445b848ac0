// Stand-in for Plugin.FilePicker (Xam.Plugin.FilePicker, not served by NuGet here): the file the
// user picks is the setting PICKED_FILE, or what FilePickerImplementation.PickedFile is set to; with
// none, the user cancels.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.FilePicker.Abstractions;

namespace Plugin.FilePicker.Abstractions
{
    public class FileData
    {
        public FileData(string filePath, byte[] dataArray)
        {
            FilePath = filePath;
            DataArray = dataArray;
        }

        public string FilePath { get; }

        public byte[] DataArray { get; }
    }

    public interface IFilePicker
    {
        Task<FileData> PickFile(string[] allowedTypes = null);
    }
}

namespace Plugin.FilePicker
{
    public static class CrossFilePicker
    {
        public static IFilePicker Current { get; } = new FilePickerImplementation();
    }

    public class FilePickerImplementation : IFilePicker
    {
        public static string PickedFile { get; set; } = Environment.GetEnvironmentVariable("PICKED_FILE");

        /// <summary>
        /// Only a file of the allowed types can be picked; null when none is.
        /// </summary>
        public Task<FileData> PickFile(string[] allowedTypes = null)
        {
            var path = PickedFile;
            if (string.IsNullOrEmpty(path) || (allowedTypes != null && !allowedTypes.Any(t => path.EndsWith("." + t.TrimStart('.'), StringComparison.OrdinalIgnoreCase))))
            {
                return Task.FromResult<FileData>(null);
            }
            return Task.FromResult(new FileData(path, File.ReadAllBytes(path)));
        }
    }
}

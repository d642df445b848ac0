/*
 * Declares the platform service that supplies the app's storage path.
 */
namespace VelneLio
{
    public interface IFileSystemService
    {
        string GetStorage();
    }
}

// Stand-in for Xamarin.Android's Android.Runtime.ResourceIdManager, which the generated
// Resource.Designer.cs calls; there is no Android on this machine.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>
        /// On a phone this copies the app's resource ids into the Resource classes of its libraries;
        /// the console head has no Android resources, so there is nothing to copy.
        /// </summary>
        public static void UpdateIdValues()
        {
        }
    }
}

/*
 * String keys for in-app events; only the resume key is defined.
 */
#nullable enable
namespace MILEVIA.AppCore.Messaging
{
    public static class InAppEventMessageKeys
    {
        public const string ON_RESUME_KEY = "onResume";
       
    }
}

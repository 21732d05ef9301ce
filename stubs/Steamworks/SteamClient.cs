// Stands in for Facepunch.Steamworks' SteamClient: signs in one local user, no Steam client needed.
namespace Steamworks
{
    /// <summary>
    /// Init always succeeds and signs in the local user: the environment's user name and a fixed
    /// SteamId. Calling Init again while signed in keeps the same user.
    /// </summary>
    public static class SteamClient
    {
        internal const ulong LocalSteamId = 76561197960265729;

        static bool initialized;

        internal static string LocalName
        {
            get { return System.Environment.UserName; }
        }

        public static string Name
        {
            get { return initialized ? LocalName : null; }
        }

        public static SteamId SteamId
        {
            get { return new SteamId(initialized ? LocalSteamId : 0); }
        }

        public static void Init(uint appid, bool asyncCallbacks = true)
        {
            initialized = true;
        }

        public static void RunCallbacks()
        {
        }

        public static void Shutdown()
        {
            initialized = false;
        }
    }
}

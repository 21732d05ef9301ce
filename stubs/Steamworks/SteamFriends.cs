// Stands in for Facepunch.Steamworks' SteamFriends: the web overlay prints its URL.
namespace Steamworks
{
    public static class SteamFriends
    {
        public static void OpenWebOverlay(string url, bool modal = false)
        {
            System.Console.WriteLine(url);
        }
    }
}

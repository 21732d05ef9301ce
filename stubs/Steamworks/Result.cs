// Stands in for Facepunch.Steamworks' Result (Steam's EResult), the values the stand-in returns.
namespace Steamworks
{
    public enum Result
    {
        None = 0,
        OK = 1,
        Fail = 2
    }
}

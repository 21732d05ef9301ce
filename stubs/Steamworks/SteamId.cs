// Stands in for Facepunch.Steamworks' SteamId: a 64-bit Steam account id.
namespace Steamworks
{
    public struct SteamId
    {
        internal ulong Value;

        internal SteamId(ulong value)
        {
            Value = value;
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}

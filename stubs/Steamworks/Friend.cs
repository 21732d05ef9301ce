// Stands in for Facepunch.Steamworks' Friend: a Steam user, here only its persona name.
namespace Steamworks
{
    public struct Friend
    {
        internal Friend(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}

// Stands in for Facepunch.Steamworks' Steamworks.Data.PublishedFileId: a workshop item's id.
namespace Steamworks.Data
{
    public struct PublishedFileId
    {
        public ulong Value;

        public static implicit operator PublishedFileId(ulong value)
        {
            return new PublishedFileId { Value = value };
        }

        public static implicit operator ulong(PublishedFileId value)
        {
            return value.Value;
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}

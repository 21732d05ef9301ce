// Stands in for Facepunch.Steamworks' Steamworks.Ugc.Item: a workshop item read from its stand-in folder.
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Steamworks.Data;

namespace Steamworks.Ugc
{
    /// <summary>Every item is subscribed, installed and up to date; Directory is its folder.</summary>
    public struct Item
    {
        internal Item(ulong id, ItemInfo info)
        {
            Id = id;
            Title = info.Title;
            Description = info.Description;
            Owner = new Friend(info.Owner);
            Directory = StandInFolder.ItemFolder(id);
            PreviewImageUrl = info.Preview != null ? Path.Combine(Directory, info.Preview) : null;
        }

        public PublishedFileId Id { get; }

        public string Title { get; }

        public string Description { get; }

        public Friend Owner { get; }

        public string Directory { get; }

        /// <summary>The path of the preview file in the item's folder (null when it has none).</summary>
        public string PreviewImageUrl { get; }

        public bool IsInstalled
        {
            get { return true; }
        }

        public bool NeedsUpdate
        {
            get { return false; }
        }

        public Task<bool> DownloadAsync(System.Action<float> progress = null, int milisecondsUpdateDelay = 60, CancellationToken ct = default(CancellationToken))
        {
            if (progress != null)
            {
                progress(1f);
            }

            return Task.FromResult(true);
        }

        /// <summary>Records the vote ("up" or "down") in the item's workshop_item.json.</summary>
        public Task<Result?> Vote(bool up)
        {
            ItemInfo info = Directory != null ? StandInFolder.ReadInfo(Directory) : null;

            if (info == null)
            {
                return Task.FromResult<Result?>(Result.Fail);
            }

            info.Vote = up ? "up" : "down";
            StandInFolder.WriteInfo(Directory, info);
            return Task.FromResult<Result?>(Result.OK);
        }
    }
}

// Stands in for Facepunch.Steamworks' Steamworks.Ugc.Query: lists the items in the stand-in folder.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Steamworks.Ugc
{
    /// <summary>
    /// Every item in the folder counts as subscribed by the user, and the newest item (highest id)
    /// comes first. Pages hold 50 items and start at 1; a page past the end has ResultCount 0.
    /// </summary>
    public struct Query
    {
        const int PageSize = 50;

        public static Query Items
        {
            get { return new Query(); }
        }

        public Query WhereUserSubscribed(SteamId user = default(SteamId))
        {
            return this;
        }

        public Query SortBySubscriptionDate()
        {
            return this;
        }

        public Task<ResultPage?> GetPageAsync(int page)
        {
            if (page <= 0)
            {
                throw new ArgumentException("page should be > 0");
            }

            List<ulong> ids = StandInFolder.ItemIds();
            List<Item> entries = new List<Item>();

            for (int i = (page - 1) * PageSize; i < ids.Count && entries.Count < PageSize; i++)
            {
                ItemInfo info = StandInFolder.ReadInfo(StandInFolder.ItemFolder(ids[i]));

                if (info != null)
                {
                    entries.Add(new Item(ids[i], info));
                }
            }

            return Task.FromResult<ResultPage?>(new ResultPage(entries));
        }
    }
}

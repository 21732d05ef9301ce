// Stands in for Facepunch.Steamworks' Steamworks.Ugc.ResultPage: one page of a workshop query.
using System;
using System.Collections.Generic;

namespace Steamworks.Ugc
{
    public struct ResultPage : IDisposable
    {
        List<Item> entries;

        internal ResultPage(List<Item> entries)
        {
            this.entries = entries;
        }

        public int ResultCount
        {
            get { return entries != null ? entries.Count : 0; }
        }

        public IEnumerable<Item> Entries
        {
            get { return entries ?? new List<Item>(); }
        }

        public void Dispose()
        {
        }
    }
}

// Stands in for Facepunch.Steamworks' Steamworks.Ugc.PublishResult: the outcome of Editor.SubmitAsync.
using Steamworks.Data;

namespace Steamworks.Ugc
{
    public struct PublishResult
    {
        internal PublishResult(bool success, PublishedFileId fileId)
        {
            Success = success;
            FileId = fileId;
        }

        public bool Success { get; }

        public PublishedFileId FileId { get; }

        /// <summary>The stand-in has no workshop legal agreement to accept.</summary>
        public bool NeedsWorkshopAgreement
        {
            get { return false; }
        }
    }
}

// Stands in for Facepunch.Steamworks' Steamworks.Ugc.Editor: publishes a workshop item into the stand-in folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Steamworks.Data;

namespace Steamworks.Ugc
{
    /// <summary>
    /// NewCommunityFile creates an item, new Editor(id) updates one. The With... calls return a
    /// changed copy; SubmitAsync applies the changes and completes at once.
    /// </summary>
    public struct Editor
    {
        PublishedFileId fileId;
        bool creating;
        string title;
        string description;
        string contentFolder;
        string previewFile;
        string visibility;
        List<string> tags;

        public Editor(PublishedFileId fileId)
        {
            this = default(Editor);
            this.fileId = fileId;
        }

        public static Editor NewCommunityFile
        {
            get { return new Editor { creating = true }; }
        }

        public Editor WithTitle(string t)
        {
            title = t;
            return this;
        }

        public Editor WithDescription(string t)
        {
            description = t;
            return this;
        }

        public Editor WithContent(string folderName)
        {
            contentFolder = folderName;
            return this;
        }

        public Editor WithPreviewFile(string path)
        {
            previewFile = path;
            return this;
        }

        public Editor WithPublicVisibility()
        {
            visibility = "Public";
            return this;
        }

        public Editor WithTag(string tag)
        {
            if (tags == null)
            {
                tags = new List<string>();
            }

            tags.Add(tag);
            return this;
        }

        /// <summary>
        /// Fails (Success false) when the item to update does not exist or the content folder is
        /// missing. The item's folder gets a copy of the content folder (replacing the old
        /// content) and of the preview file, when that file exists.
        /// </summary>
        public Task<PublishResult> SubmitAsync(IProgress<float> progress = null)
        {
            ulong id = creating ? NextId() : fileId.Value;
            string folder = StandInFolder.ItemFolder(id);
            ItemInfo info = creating ? new ItemInfo { Owner = SteamClient.LocalName, OwnerId = SteamClient.LocalSteamId } : StandInFolder.ReadInfo(folder);

            if (id == 0 || info == null || (contentFolder != null && !Directory.Exists(contentFolder)))
            {
                return Task.FromResult(new PublishResult(false, fileId));
            }

            byte[] preview = previewFile != null && File.Exists(previewFile) ? File.ReadAllBytes(previewFile) : null;

            if (contentFolder != null && Path.GetFullPath(contentFolder).TrimEnd('/', '\\') != Path.GetFullPath(folder))
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }

                CopyFolder(contentFolder, folder);
            }

            Directory.CreateDirectory(folder);

            if (preview != null)
            {
                info.Preview = Path.GetFileName(previewFile);
                File.WriteAllBytes(Path.Combine(folder, info.Preview), preview);
            }

            info.Title = title ?? info.Title;
            info.Description = description ?? info.Description;
            info.Visibility = visibility ?? info.Visibility;

            if (tags != null)
            {
                info.Tags = new List<string>(tags);
            }

            StandInFolder.WriteInfo(folder, info);

            if (progress != null)
            {
                progress.Report(1f);
            }

            return Task.FromResult(new PublishResult(true, id));
        }

        static ulong NextId()
        {
            List<ulong> ids = StandInFolder.ItemIds();

            return ids.Count > 0 ? ids[0] + 1 : 1;
        }

        static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);

            foreach (string file in Directory.GetFiles(from))
            {
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
            }

            foreach (string dir in Directory.GetDirectories(from))
            {
                CopyFolder(dir, Path.Combine(to, Path.GetFileName(dir)));
            }
        }
    }
}

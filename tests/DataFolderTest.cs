using System;
using System.IO;
using Poller;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Every test starts from an empty program data folder; a folder that was there before is put
    /// back afterwards.
    /// </summary>
    public abstract class DataFolderTest : IDisposable
    {
        protected static readonly string Folder = Utilities.GetProgramDataPath();
        static readonly string Saved = Folder + ".saved-by-tests";

        protected DataFolderTest()
        {
            if (Directory.Exists(Saved))
            {
                if (Directory.Exists(Folder))
                    Directory.Delete(Folder, true);
            }
            else if (Directory.Exists(Folder))
            {
                Directory.Move(Folder, Saved);
            }
            Utilities.CreateProgramDataFolder();
        }

        public virtual void Dispose()
        {
            Directory.Delete(Folder, true);
            if (Directory.Exists(Saved))
                Directory.Move(Saved, Folder);
        }
    }
}

// Stand-in for the Windows platform's app storage (Windows.Storage): the Windows Runtime does not
// run here, so the app's local folder is a plain folder "LocalState" beside the running program.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Windows.Storage
{
    public sealed class ApplicationData
    {
        public static ApplicationData Current { get; } = new ApplicationData();

        public StorageFolder LocalFolder { get; } = new StorageFolder(System.IO.Path.Combine(AppContext.BaseDirectory, "LocalState"));
    }

    public sealed class StorageFolder
    {
        public StorageFolder(string path)
        {
            Path = path;
        }

        public string Path { get; }

        /// <summary>
        /// Creates the sub-folder (and this folder) when missing and returns it.
        /// </summary>
        public Task<StorageFolder> CreateFolderAsync(string desiredName, CreationCollisionOption options)
        {
            var folder = new StorageFolder(System.IO.Path.Combine(Path, desiredName));
            Directory.CreateDirectory(folder.Path);
            return Task.FromResult(folder);
        }
    }

    public enum CreationCollisionOption
    {
        OpenIfExists
    }
}

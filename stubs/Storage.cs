// Stands in for XNA 4.0's Microsoft.Xna.Framework.Storage: a storage container is a folder on disk.
using System;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        // The one device is the user's local application data folder, or PARASITUS_SAVE_DIR when that is set.
        private readonly string root;

        private StorageDevice(string root)
        {
            this.root = root;
        }

        public bool IsConnected
        {
            // Always true in this stub, unlike XNA, where it turns false once the storage device
            // is removed.
            get { return true; }
        }

        public static IAsyncResult BeginShowSelector(AsyncCallback callback, object state)
        {
            string root = Environment.GetEnvironmentVariable("PARASITUS_SAVE_DIR");
            if (string.IsNullOrEmpty(root))
                root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
            return CompletedResult.Finish(new StorageDevice(root), callback, state);
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return (StorageDevice)((CompletedResult)result).Value;
        }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            string path = Path.Combine(root, displayName);
            Directory.CreateDirectory(path);
            return CompletedResult.Finish(new StorageContainer(path), callback, state);
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return (StorageContainer)((CompletedResult)result).Value;
        }
    }

    public sealed class StorageContainer : IDisposable
    {
        private readonly string path;

        internal StorageContainer(string path)
        {
            this.path = path;
        }

        public bool IsDisposed { get; private set; }

        public Stream OpenFile(string file, FileMode fileMode)
        {
            return OpenFile(file, fileMode, FileAccess.ReadWrite);
        }

        public Stream OpenFile(string file, FileMode fileMode, FileAccess fileAccess)
        {
            return File.Open(Path.Combine(path, file), fileMode, fileAccess);
        }

        public void DeleteFile(string file)
        {
            File.Delete(Path.Combine(path, file));
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}

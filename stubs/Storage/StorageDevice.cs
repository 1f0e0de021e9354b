// Stand-in for XNA 3.1: storage, a small working replacement. A container is a real folder under the data folder,
// which is <local application data>/Octagon, or the folder that the environment variable XNA_STORAGE_PATH names.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageDevice
    {
        internal StorageDevice()
        {
        }

        public bool IsConnected { get { return true; } }

        public StorageContainer OpenContainer(string titleName)
        {
            string root = Environment.GetEnvironmentVariable("XNA_STORAGE_PATH");
            if (string.IsNullOrEmpty(root))
            {
                root = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Octagon");
            }
            return new StorageContainer(Directory.CreateDirectory(System.IO.Path.Combine(root, titleName)).FullName);
        }
    }

    public class StorageContainer : IDisposable
    {
        internal StorageContainer(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }

        public void Dispose()
        {
        }
    }
}

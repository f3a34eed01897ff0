/*
 * Stand-in for XNA's Microsoft.Xna.Framework.Storage, which MonoGame does not have. A storage
 * device is a real folder per player under a per-user data folder (or under the folder named by
 * the XNA_STORAGE_ROOT environment variable), and a container is a sub-folder of it. Selecting a
 * device completes at once.
 */
using System;
using System.IO;
using System.Threading;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        private readonly string m_Folder;

        private StorageDevice(PlayerIndex player)
        {
            string root = Environment.GetEnvironmentVariable("XNA_STORAGE_ROOT");
            if (string.IsNullOrEmpty(root))
                root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "XnaStorage");
            m_Folder = Path.Combine(root, player.ToString());
        }

        /// <summary>
        /// IsConnected is always true in this stub, while XNA reports whether the device is still
        /// attached.
        /// </summary>
        public bool IsConnected { get { return true; } }

        public static IAsyncResult BeginShowSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            return Complete(new StorageDevice(player), callback, state);
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return (StorageDevice)((CompletedResult)result).Value;
        }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            return Complete(new StorageContainer(Path.Combine(m_Folder, displayName)), callback, state);
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return (StorageContainer)((CompletedResult)result).Value;
        }

        private static IAsyncResult Complete(object value, AsyncCallback callback, object state)
        {
            CompletedResult result = new CompletedResult(value, state);
            if (callback != null)
                callback(result);
            return result;
        }

        private sealed class CompletedResult : IAsyncResult
        {
            public readonly object Value;

            public CompletedResult(object value, object state)
            {
                Value = value;
                AsyncState = state;
            }

            public object AsyncState { get; private set; }
            public WaitHandle AsyncWaitHandle { get { return new ManualResetEvent(true); } }
            public bool CompletedSynchronously { get { return true; } }
            public bool IsCompleted { get { return true; } }
        }
    }

    public sealed class StorageContainer : IDisposable
    {
        private readonly string m_Folder;

        internal StorageContainer(string folder)
        {
            m_Folder = folder;
            Directory.CreateDirectory(m_Folder);
        }

        public bool FileExists(string file)
        {
            return File.Exists(Path.Combine(m_Folder, file));
        }

        public Stream OpenFile(string file, FileMode fileMode, FileAccess fileAccess)
        {
            return File.Open(Path.Combine(m_Folder, file), fileMode, fileAccess);
        }

        /// <summary>
        /// Dispose does nothing here, since OpenFile writes straight into the folder; in XNA,
        /// disposing a container commits its changes to the device.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

/*
 * Tracks one player's storage device, chosen through the platform's device selector, and reads or
 * writes XML-serialized values to files on it. OpenPlayerStorageDevice starts the selector without
 * waiting for it. Its callback stores the chosen device, sets the guide state to Succeeded or
 * Cancelled, and calls the OnStorageDeviceSelected hook. UpdateValidityOfPlayerDevice clears a
 * device that has been unplugged, so a later open can ask the player again. LoadPlayerData and
 * SavePlayerData go through private helpers that open a container named after the game's title,
 * use XmlSerializer on one file and report success as a bool instead of throwing.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using System.Xml.Serialization;
using System.IO;

namespace BulletEngine
{
    public abstract class GameSaveData
    {
        /// <summary>
        /// The state is NotOpened before any request or after the device disconnects. It is Open
        /// while the selector is showing. It becomes Succeeded or Cancelled when the callback runs,
        /// and Cancelled when the player leaves.
        /// </summary>
        public enum DeviceSelectGuideState
        {
            NotOpened,
            Open,
            Succeeded,
            Cancelled,
        }
        protected DeviceSelectGuideState ShowingDeviceSelectGuide { get; private set; }

        public StorageDevice StorageDevicePlayer { get; private set; }
        
        private IAsyncResult StorageAsyncResult;

        private GameBase GameBase;

        protected GameSaveData(GameBase game)
        {
            GameBase = game;
        }

        /// <summary>
        /// Copies the game and the device from an existing save object but resets the guide state.
        /// The other object must already hold a device, or this constructor throws
        /// ArgumentNullException.
        /// </summary>
        protected GameSaveData(GameSaveData otherSaveData)
        {
            GameBase = otherSaveData.GameBase;

            ShowingDeviceSelectGuide = DeviceSelectGuideState.NotOpened;
            StorageDevicePlayer = otherSaveData.StorageDevicePlayer;

            if (StorageDevicePlayer == null)
            {
                throw new ArgumentNullException("StorageDevicePlayer");
            }
        }
        
        protected void OpenPlayerStorageDevice(SignedInGamer gamer)
        {
            // The selector starts only when no device is held, no earlier request is still Open
            // and no other Guide screen is visible. Repeated calls, such as one per frame,
            // therefore start at most one selector at a time.
            if (StorageDevicePlayer == null &&
                ShowingDeviceSelectGuide != DeviceSelectGuideState.Open &&
                !Guide.IsVisible)
            {
                // The state is set to Open before the call, so the guard above rejects further
                // calls until the callback records a result.
                ShowingDeviceSelectGuide = DeviceSelectGuideState.Open;
                StorageAsyncResult = StorageDevice.BeginShowSelector(gamer.PlayerIndex,
                    OpenPlayerStorageDeviceCallback, null);
            }
        }

        /// <summary>
        /// The Cancelled state does not block a later OpenPlayerStorageDevice, because that method
        /// refuses only while the state is Open.
        /// </summary>
        protected void CancelPlayerStorageDevice(PlayerIndex playerIndex)
        {
            // player has quit or left the game
            StorageDevicePlayer = null;
            ShowingDeviceSelectGuide = DeviceSelectGuideState.Cancelled;
        }

        /// <summary>
        /// Meant to be called regularly. When the held device reports it is no longer connected, it
        /// is cleared and the state returns to NotOpened, which lets OpenPlayerStorageDevice show
        /// the selector again.
        /// </summary>
        protected void UpdateValidityOfPlayerDevice()
        {
            if (StorageDevicePlayer != null && !StorageDevicePlayer.IsConnected)
            {
                StorageDevicePlayer = null;
                ShowingDeviceSelectGuide = DeviceSelectGuideState.NotOpened;
            }
        }

        /// <summary>
        /// A null device from EndShowSelector means the player closed the selector without choosing
        /// one. That case is recorded as Cancelled before the hook runs.
        /// </summary>
        private void OpenPlayerStorageDeviceCallback(IAsyncResult ar)
        {
            if (ar.IsCompleted)
            {
                StorageDevicePlayer = StorageDevice.EndShowSelector(ar);
                ShowingDeviceSelectGuide = ((StorageDevicePlayer == null) ? 
                    DeviceSelectGuideState.Cancelled : 
                    DeviceSelectGuideState.Succeeded);
                OnStorageDeviceSelected();
            }
        }

        /// <summary>
        /// Subclasses override this hook. It runs after every completed selector, including one
        /// where no device was chosen, so an override should check StorageDevicePlayer or
        /// ShowingDeviceSelectGuide.
        /// </summary>
        protected virtual void OnStorageDeviceSelected()
        { }

        /// <summary>
        /// Blocks the calling thread on the async wait handle until the container is open, and only
        /// then calls EndOpenContainer.
        /// </summary>
        private static StorageContainer OpenContainerSynchronous(string containerName, StorageDevice device)
        {
            IAsyncResult async = device.BeginOpenContainer(containerName, null, null);
            async.AsyncWaitHandle.WaitOne();
            StorageContainer container = device.EndOpenContainer(async);
            return container;
        }

        /// <summary>
        /// Returns true only when the file exists, opens and deserializes. On every other path
        /// outVal is left as the caller passed it, so callers should preset it to a default. A
        /// missing or disconnected device, a missing file and any exception all return false.
        /// </summary>
        private bool LoadData<T>(StorageDevice device, string filename, ref T outVal)
        {
            bool loadCompleted = false;

            try
            {
                // Check device is valid
                if (device == null || !device.IsConnected)
                {
                    return false;
                }

                StorageContainer container = OpenContainerSynchronous(GameBase.TitleName, device);

                if (container != null)
                {
                    if (container.FileExists(filename))
                    {
                        System.IO.Stream stream = container.OpenFile(filename, FileMode.Open, FileAccess.Read);

                        if (stream != null)
                        {
                            // Success is assumed once the stream opens and is withdrawn if
                            // deserialization throws. The stream is closed in both cases.
                            loadCompleted = true;

                            XmlSerializer serializer = new XmlSerializer(typeof(T));
                            try
                            {
                                outVal = (T)serializer.Deserialize(stream);
                            }
                            catch (Exception)
                            {
                                loadCompleted = false;
                            }

                            stream.Close();
                        }
                    }

                    // The container is disposed whether or not the file existed.
                    container.Dispose();
                }
            }
            catch (Exception)
            {
                loadCompleted = false;
            }

            return loadCompleted;
        }

        /// <summary>
        /// Writes inVal as XML. FileMode.Create replaces any existing file of that name. Returns
        /// false for a missing or disconnected device or for any exception.
        /// </summary>
        private bool SaveData<T>(StorageDevice device, string filename, T inVal)
        {
            bool saveCompleted = false;

            try
            {
                // Check device is valid
                if (device == null || !device.IsConnected)
                {
                    return false;
                }

                StorageContainer container = OpenContainerSynchronous(GameBase.TitleName, device);

                if (container != null)
                {
                    System.IO.Stream stream = container.OpenFile(filename, FileMode.Create, FileAccess.Write);

                    if (stream != null)
                    {
                        // As in LoadData, success is assumed once the stream opens and is
                        // withdrawn if serialization throws.
                        saveCompleted = true;

                        XmlSerializer serializer = new XmlSerializer(typeof(T));
                        try
                        {
                            serializer.Serialize(stream, inVal);
                        }
                        catch (Exception)
                        {
                            saveCompleted = false;
                        }

                        stream.Close();
                    }

                    container.Dispose();
                }
            }
            catch (Exception)
            {
                saveCompleted = false;
            }

            return saveCompleted;
        }

        /// <summary>
        /// Both wrappers use the device chosen through the selector. Until one is chosen they
        /// return false, and LoadPlayerData leaves outVal unchanged.
        /// </summary>
        protected bool LoadPlayerData<T>(string filename, ref T outVal)
        {
            return LoadData<T>(StorageDevicePlayer, filename, ref outVal);
        }

        protected bool SavePlayerData<T>(string filename, T inVal)
        {
            return SaveData<T>(StorageDevicePlayer, filename, inVal);
        }
    }
}

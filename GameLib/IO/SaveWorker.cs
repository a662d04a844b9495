using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;

namespace GameLib.IO
{
    /// <summary>
    /// Writes saved data away from the frame loop: addSaveClient queues a SavedDataBase, and a
    /// worker thread writes each queued client into its file in the container of its storage
    /// type (NORMAL: the shared device, data of all players; USER: the signed-in player's device).
    /// </summary>
    public class SaveWorker
    {
        public enum StorageType { NORMAL, USER }

        private readonly GameBase mGame;
        private readonly List<KeyValuePair<SavedDataBase, StorageDevice>> mQueue = new List<KeyValuePair<SavedDataBase, StorageDevice>>();
        private volatile StorageDevice mSharedDevice;
        private volatile StorageDevice mUserDevice;
        private bool mWriting;
        private volatile bool mExitRequested;

        public SaveWorker(GameBase game)
        {
            mGame = game;
            Thread thread = new Thread(run);
            thread.IsBackground = true;
            thread.Name = "SaveWorker";
            thread.Start();
        }

        /// <summary>The signed-in player's storage device; null while none is chosen (then the
        /// player's data is not saved).</summary>
        public StorageDevice StorageDevice
        {
            get { return mUserDevice; }
        }

        /// <summary>Queues the client to be written (once, however often it is queued before the
        /// write starts). Nothing is queued while its storage device is missing. Any thread.</summary>
        public void addSaveClient(SavedDataBase client)
        {
            StorageDevice device = getDevice(client.StorageType);
            if (device == null)
            {
                return;
            }
            lock (mQueue)
            {
                if (!mQueue.Exists(e => e.Key == client && e.Value == device))
                {
                    mQueue.Add(new KeyValuePair<SavedDataBase, StorageDevice>(client, device));
                }
                Monitor.Pulse(mQueue);
            }
        }

        /// <summary>Ends the game as soon as every queued client is written.</summary>
        public void exitGameAfterSaveComplete()
        {
            mExitRequested = true;
        }

        /// <summary>Called by GameBase every frame: exits when asked to and nothing is left to write.</summary>
        internal void update()
        {
            if (mExitRequested && isIdle())
            {
                mGame.Exit();
            }
        }

        internal bool isIdle()
        {
            lock (mQueue)
            {
                return mQueue.Count == 0 && !mWriting;
            }
        }

        /// <summary>Waits (at most the given time) until every queued client is written.</summary>
        internal void waitUntilIdle(int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!isIdle() && DateTime.Now < end)
            {
                Thread.Sleep(10);
            }
        }

        /// <summary>Chooses the shared device (blocks until chosen).</summary>
        internal void selectSharedDevice()
        {
            mSharedDevice = select(Guide.BeginShowStorageDeviceSelector(null, null));
        }

        /// <summary>Chooses the player's device (blocks until chosen).</summary>
        internal void selectUserDevice(PlayerIndex player)
        {
            mUserDevice = select(Guide.BeginShowStorageDeviceSelector(player, null, null));
        }

        /// <summary>Forgets the player's device (sign-out); saves already queued still go to it.</summary>
        internal void releaseUserDevice()
        {
            mUserDevice = null;
        }

        /// <summary>The path of the file in the container of the storage type, or null without a
        /// (connected) device.</summary>
        internal string getFilePath(StorageType type, string fileName)
        {
            return getFilePath(getDevice(type), fileName);
        }

        /// <summary>Tells the player that the data of the storage type could not be loaded or saved
        /// (kind: errorLoadingDialog or errorSavingDialog). Any thread.</summary>
        internal void showErrorDialog(string kind, StorageType type)
        {
            mGame.GameInitComponent.showMessageDialog("saveWorker_" + kind + "_title",
                "saveWorker_" + kind + (type == StorageType.NORMAL ? "_msg_GameData" : "_msg_PlayerData"));
        }

        private static StorageDevice select(IAsyncResult result)
        {
            result.AsyncWaitHandle.WaitOne();
            return Guide.EndShowStorageDeviceSelector(result);
        }

        private StorageDevice getDevice(StorageType type)
        {
            return type == StorageType.NORMAL ? mSharedDevice : mUserDevice;
        }

        private string getFilePath(StorageDevice device, string fileName)
        {
            if (device == null || !device.IsConnected)
            {
                return null;
            }
            using (StorageContainer container = device.OpenContainer(mGame.GameName))
            {
                return Path.Combine(container.Path, fileName);
            }
        }

        private void run()
        {
            while (true)
            {
                KeyValuePair<SavedDataBase, StorageDevice> entry;
                lock (mQueue)
                {
                    mWriting = false;
                    while (mQueue.Count == 0)
                    {
                        Monitor.Wait(mQueue);
                    }
                    entry = mQueue[0];
                    mQueue.RemoveAt(0);
                    mWriting = true;
                }
                write(entry.Key, entry.Value);
            }
        }

        /// <summary>Writes into a temporary file that then replaces the old one, so a write that
        /// is cut short never leaves a damaged file.</summary>
        private void write(SavedDataBase client, StorageDevice device)
        {
            try
            {
                string path = getFilePath(device, client.FileName);
                if (path == null)
                {
                    throw new IOException("storage device not connected");
                }
                using (FileStream stream = new FileStream(path + ".tmp", FileMode.Create, FileAccess.Write))
                {
                    client.save(stream);
                }
                File.Move(path + ".tmp", path, true);
            }
            catch (InvalidOperationException)
            {
                // The data was changed by the game while it was written: write it again.
                Thread.Sleep(10);
                lock (mQueue)
                {
                    if (!mQueue.Exists(e => e.Key == client && e.Value == device))
                    {
                        mQueue.Add(new KeyValuePair<SavedDataBase, StorageDevice>(client, device));
                    }
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Can't save " + client.FileName + ": " + e.Message);
                showErrorDialog("errorSavingDialog", client.StorageType);
            }
        }
    }
}

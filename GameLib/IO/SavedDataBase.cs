using System;
using System.IO;

namespace GameLib.IO
{
    /// <summary>
    /// Data kept in one file of a storage container. The constructor loads it at once (loadData,
    /// or initFreshData when there is no file or no storage device); a file that can't be read
    /// starts fresh and the player is told. Subclasses queue themselves with
    /// SaveWorker.addSaveClient whenever they change.
    /// </summary>
    public abstract class SavedDataBase
    {
        protected GameBase mMyGame;
        private readonly SaveWorker.StorageType mStorageType;
        private readonly string mFileName;

        protected SavedDataBase(SaveWorker.StorageType storageType, string fileName, GameBase myGame)
        {
            mStorageType = storageType;
            mFileName = fileName;
            mMyGame = myGame;
            string path = myGame.SaveWorker.getFilePath(storageType, fileName);
            if (path == null || !File.Exists(path))
            {
                initFreshData();
                return;
            }
            try
            {
                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    loadData(stream);
                    if (stream.Position != stream.Length)
                    {
                        throw new InvalidDataException("unread data at the end");
                    }
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Can't read " + path + ": " + e.Message);
                initFreshData();
                myGame.SaveWorker.showErrorDialog("errorLoadingDialog", storageType);
            }
        }

        internal SaveWorker.StorageType StorageType
        {
            get { return mStorageType; }
        }

        internal string FileName
        {
            get { return mFileName; }
        }

        /// <summary>Writes the data (called on the save worker's thread).</summary>
        protected abstract void saveData(FileStream sout);

        /// <summary>Reads the data written by saveData.</summary>
        protected abstract void loadData(FileStream sin);

        /// <summary>Sets the data of a first start.</summary>
        protected abstract void initFreshData();

        internal void save(FileStream sout)
        {
            saveData(sout);
        }
    }
}

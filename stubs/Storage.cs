// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Storage (MonoGame has none): storage devices and
// containers are real folders on disk under the root TANGRAM_DATA_DIR (environment variable), else
// <user's data directory>/Tangram: <root>/<title>/AllPlayers for shared data, <root>/<title>/<gamertag>
// for each profile. TitleLocation is the folder of the game's executable (where Content/ is).
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    /// <summary>A storage device: the shared one, or the one of a profile.</summary>
    public class StorageDevice
    {
        private readonly string mGamertag;

        /// <summary>gamertag null: the shared device.</summary>
        internal StorageDevice(string gamertag)
        {
            mGamertag = gamertag;
        }

        /// <summary>The root folder of all containers.</summary>
        public static string RootPath
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("TANGRAM_DATA_DIR");
                return string.IsNullOrEmpty(root)
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Tangram")
                    : root;
            }
        }

        /// <summary>True while the root folder can be used.</summary>
        public bool IsConnected
        {
            get
            {
                try
                {
                    return Directory.CreateDirectory(RootPath).Exists;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>Opens (creates) the container folder of the title on this device.</summary>
        public StorageContainer OpenContainer(string titleName)
        {
            string owner = mGamertag == null ? "AllPlayers" : string.Join("_", mGamertag.Split(Path.GetInvalidFileNameChars()));
            string path = Path.Combine(RootPath, titleName, owner);
            Directory.CreateDirectory(path);
            return new StorageContainer(this, path);
        }
    }

    /// <summary>An open container: a folder whose files are read and written directly.</summary>
    public class StorageContainer : IDisposable
    {
        internal StorageContainer(StorageDevice device, string path)
        {
            StorageDevice = device;
            Path = path;
        }

        /// <summary>The folder of the game's executable (where Content/ is).</summary>
        public static string TitleLocation { get { return AppContext.BaseDirectory; } }

        /// <summary>The container's folder.</summary>
        public string Path { get; private set; }

        public StorageDevice StorageDevice { get; private set; }

        /// <summary>Closes the container: nothing to do, its files are written straight to disk.</summary>
        public void Dispose()
        {
        }
    }
}

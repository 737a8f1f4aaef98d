// Replacement of the Xamarin.Essentials package: the app data folder on this machine and the
// files the preferences and the secure storage are kept in.
using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Xamarin.Essentials
{
    /// <summary>
    /// A JSON object of named values in one file under the app data folder. The folder is the one
    /// named by the environment variable VALSANIX_DATA, else a folder under the user's local
    /// application data; it is looked up on every access, so a test or the launcher can point it
    /// elsewhere.
    /// </summary>
    internal class AppDataStore
    {
        private readonly string fileName;

        public AppDataStore(string fileName)
        {
            this.fileName = fileName;
        }

        public static string Folder
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("VALSANIX_DATA");
                if (string.IsNullOrEmpty(folder))
                {
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ValsaNix");
                }

                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        private string FilePath => Path.Combine(Folder, this.fileName);

        public T Read<T>(Func<JObject, T> read)
        {
            lock (this)
            {
                return read(this.Load());
            }
        }

        public void Change(Action<JObject> change)
        {
            lock (this)
            {
                var values = this.Load();
                change(values);
                File.WriteAllText(this.FilePath, values.ToString());
            }
        }

        private JObject Load()
        {
            return File.Exists(this.FilePath) ? JObject.Parse(File.ReadAllText(this.FilePath)) : new JObject();
        }
    }
}

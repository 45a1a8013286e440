// Stand-in of the phone's storage: the app's settings, kept in a file of its isolated store, and
// the media library (Microsoft.Xna.Framework.Media), a folder: MEDIA_LIBRARY, else MediaLibrary/
// under the working folder.
using System;
using System.Collections.Generic;
using System.IO;
using Stubs;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        private const string FileName = "__ApplicationSettings";

        private static IsolatedStorageSettings settings;

        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        /// <summary>
        /// Read from the store at first use in each run of the app.
        /// </summary>
        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                if (settings == null)
                {
                    settings = new IsolatedStorageSettings();
                    IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
                    if (store.FileExists(FileName))
                    {
                        using (StreamReader reader = new StreamReader(store.OpenFile(FileName, FileMode.Open, FileAccess.Read)))
                        {
                            for (string line; (line = reader.ReadLine()) != null;)
                            {
                                string[] entry = line.Split('\t');
                                settings.values[entry[0]] = entry[1] == "int" ? int.Parse(entry[2]) : (object)entry[2];
                            }
                        }
                    }
                }
                return settings;
            }
        }

        /// <summary>
        /// A new run of the app reads the settings again.
        /// </summary>
        internal static void Forget()
        {
            settings = null;
        }

        public object this[string key]
        {
            get
            {
                return values[key];
            }
            set
            {
                values[key] = value;
                Save();
            }
        }

        public bool Contains(string key)
        {
            return values.ContainsKey(key);
        }

        public void Add(string key, object value)
        {
            values.Add(key, value);
            Save();
        }

        /// <summary>
        /// Keeps ints and strings, a line each: key, type and value.
        /// </summary>
        private void Save()
        {
            using (StreamWriter writer = new StreamWriter(IsolatedStorageFile.GetUserStoreForApplication().CreateFile(FileName)))
            {
                foreach (KeyValuePair<string, object> entry in values)
                    writer.WriteLine(entry.Key + "\t" + (entry.Value is int ? "int" : "string") + "\t" + entry.Value);
            }
        }
    }
}

namespace Microsoft.Xna.Framework.Media
{
    public sealed class MediaLibrary : IDisposable
    {
        private static string Folder
        {
            get { return Environment.GetEnvironmentVariable("MEDIA_LIBRARY") ?? Path.Combine(Directory.GetCurrentDirectory(), "MediaLibrary"); }
        }

        /// <summary>
        /// The token names a picture in the library's folder.
        /// </summary>
        public Picture GetPictureFromToken(string token)
        {
            return new Picture(Path.Combine(Folder, token));
        }

        public Picture SavePicture(string name, Stream source)
        {
            Directory.CreateDirectory(Folder);
            string path = Path.Combine(Folder, name);
            using (FileStream file = File.Create(path))
            {
                source.CopyTo(file);
            }
            Handset.Show("saved: " + path);
            return new Picture(path);
        }

        public void Dispose()
        {
        }
    }

    public sealed class Picture
    {
        private readonly string path;

        internal Picture(string path)
        {
            this.path = path;
        }

        public string Name { get { return Path.GetFileName(path); } }

        public Stream GetImage()
        {
            return new MemoryStream(File.ReadAllBytes(path));
        }
    }
}

using System;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Utilizr
{
    /// <summary>
    /// One persisted instance per type, kept as JSON in the data folder. The folder comes from the
    /// SECURITY_DATA_DIR environment variable, else the user's local application data.
    /// </summary>
    public abstract class Loadable<T> where T : Loadable<T>, new()
    {
        private static readonly object _lock = new object();
        private static T _instance;

        private static readonly JsonSerializerOptions _jsonOptions = new JsonSerializerOptions { WriteIndented = true };

        public static T Instance
        {
            get
            {
                lock (_lock)
                {
                    return _instance ?? (_instance = Load());
                }
            }
        }

        public static void SaveInstance()
        {
            Instance.Save();
        }

        public static void SaveInstanceAsync()
        {
            Instance.SaveAsync();
        }

        /// <summary>
        /// Writes this instance to the given file, or to the type's own file when none is given.
        /// </summary>
        public void Save(string path = null)
        {
            path = string.IsNullOrEmpty(path) ? DefaultPath : path;
            lock (_lock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonSerializer.Serialize((T)this, _jsonOptions));
            }
        }

        public Task SaveAsync(string path = null)
        {
            return Task.Run(() => Save(path));
        }

        private static string DefaultPath => Path.Combine(DataFolder.Path, typeof(T).FullName + ".json");

        private static T Load()
        {
            var path = DefaultPath;
            if (!File.Exists(path))
                return new T();

            try
            {
                return JsonSerializer.Deserialize<T>(File.ReadAllText(path), _jsonOptions) ?? new T();
            }
            catch (JsonException)
            {
                // An unreadable file starts the type afresh; the next save overwrites it.
                return new T();
            }
        }
    }

    public static class DataFolder
    {
        public static string Path => Environment.GetEnvironmentVariable("SECURITY_DATA_DIR") is string dir && dir.Length > 0
            ? dir
            : System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Security");
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using Utilizr.Logging;

namespace SystemToolsWindows.WebData.Implementation
{
    /// <summary>
    /// A Chromium-family browser profile: History (urls, visits, downloads), Cookies (or
    /// Network/Cookies), Login Data, all SQLite, and the Cache folder, which may be kept in another
    /// profile folder.
    /// </summary>
    public class ChromiumWebData : AbstractWebData
    {
        private readonly string _profileFolder;
        private readonly string _cacheProfileFolder;
        private readonly string _processName;

        /// <summary>
        /// cacheProfileFolder is used only for the Cache folder; every database path is built from
        /// profileFolder.
        /// </summary>
        public ChromiumWebData(Browser browser, string profileFolder, string cacheProfileFolder, string processName) : base(browser)
        {
            _profileFolder = profileFolder;
            _cacheProfileFolder = cacheProfileFolder;
            _processName = processName;
        }

        public override bool HasExtendedSupport => true;

        /// <summary>
        /// This is true when any process of that name runs on the machine, whichever profile it
        /// uses.
        /// </summary>
        public override bool IsCurrentlyRunning => Process.GetProcessesByName(_processName).Length > 0;

        private string HistoryFile => Path.Combine(_profileFolder, "History");
        private string LoginFile => Path.Combine(_profileFolder, "Login Data");
        private string CacheFolder => Path.Combine(_cacheProfileFolder, "Cache");
        private string CookiesFile
        {
            get
            {
                // The Network location wins when both files exist. If neither exists, Query
                // returns no rows and Execute does nothing.
                var network = Path.Combine(_profileFolder, "Network", "Cookies");
                return File.Exists(network) ? network : Path.Combine(_profileFolder, "Cookies");
            }
        }

        /// <summary>
        /// HistoryCount is the number of rows in urls, most recently visited first, not the number
        /// of rows in visits.
        /// </summary>
        protected override IEnumerable<string> ReadHistory() => Query(HistoryFile, "SELECT url FROM urls ORDER BY last_visit_time DESC", r => r.GetString(0));

        protected override IEnumerable<CookieInfo> ReadCookies() => Query(CookiesFile, "SELECT host_key, name, path FROM cookies", r => new CookieInfo(r.GetString(0), r.GetString(1), r.GetString(2)));

        protected override IEnumerable<WebsiteLoginInfo> ReadLogons() => Query(LoginFile, "SELECT origin_url, username_value FROM logins", r => new WebsiteLoginInfo(r.GetString(0), r.GetString(1)));

        protected override IEnumerable<string> ReadDownloadedItems() => Query(HistoryFile, "SELECT target_path FROM downloads", r => r.GetString(0));

        protected override IEnumerable<string> ReadCachedItems()
        {
            if (!Directory.Exists(CacheFolder))
                return Enumerable.Empty<string>();

            // Paths are made relative to CacheFolder so ClearCachedItems can rebuild them with
            // Path.Combine; a file at CacheFolder\x\y becomes x\y.
            return Directory.GetFiles(CacheFolder, "*", SearchOption.AllDirectories).Select(p => Path.GetRelativePath(CacheFolder, p));
        }

        /// <summary>
        /// visits is emptied before urls, and both deletes run in one transaction.
        /// </summary>
        public override void ClearHistory() => Execute(HistoryFile, "DELETE FROM visits", "DELETE FROM urls");

        public override void ClearCookies() => Execute(CookiesFile, "DELETE FROM cookies");

        public override void ClearLogons() => Execute(LoginFile, "DELETE FROM logins");

        public override void ClearDownloadedItems() => Execute(HistoryFile, "DELETE FROM downloads_url_chains", "DELETE FROM downloads");

        /// <summary>
        /// Deletes every cache file that can be deleted; files the browser holds open stay, and
        /// the next count shows them.
        /// </summary>
        public override void ClearCachedItems()
        {
            // The listing is taken in full first. A missing Cache folder gives an empty list and
            // nothing is deleted, and only files are removed, so subfolders stay.
            foreach (var file in ReadCachedItems().ToList())
            {
                try
                {
                    File.Delete(Path.Combine(CacheFolder, file));
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    Log.Info("webdata", "{0}: cache file kept: {1}", WebBrowser, ex.Message);
                }
            }
        }

        public override void DeleteCookie(CookieInfo cookie)
        {
            // There is no explicit transaction, so the single DELETE commits on its own. All three
            // columns must match, so a cookie with the same name on another path stays.
            using var connection = Open(CookiesFile, SqliteOpenMode.ReadWrite);
            using var command = connection.CreateCommand();
            command.CommandText = "DELETE FROM cookies WHERE host_key = $host AND name = $name AND path = $path";
            // Bound parameters keep the cookie's values out of the SQL text, so a quote in a name
            // or path does not alter the statement.
            command.Parameters.AddWithValue("$host", cookie.Host);
            command.Parameters.AddWithValue("$name", cookie.Name);
            command.Parameters.AddWithValue("$path", cookie.Path);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// A store the profile does not have holds nothing.
        /// </summary>
        private static IEnumerable<T> Query<T>(string file, string sql, Func<SqliteDataReader, T> read)
        {
            // All rows are copied into the list before the reader and connection close at the end
            // of this method, so the file is not held open after it returns.
            var rows = new List<T>();
            if (!File.Exists(file))
                return rows;

            using var connection = Open(file, SqliteOpenMode.ReadOnly);
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            using var reader = command.ExecuteReader();
            while (reader.Read())
                rows.Add(read(reader));
            return rows;
        }

        private static void Execute(string file, params string[] statements)
        {
            // A missing store makes a clear do nothing instead of failing to open.
            if (!File.Exists(file))
                return;

            using var connection = Open(file, SqliteOpenMode.ReadWrite);
            using var transaction = connection.BeginTransaction();
            foreach (var sql in statements)
            {
                using var command = connection.CreateCommand();
                command.Transaction = transaction;
                command.CommandText = sql;
                command.ExecuteNonQuery();
            }
            // The commit happens only after every statement has run; if one throws, disposing the
            // uncommitted transaction rolls back the earlier deletes.
            transaction.Commit();
        }

        /// <summary>
        /// A store locked by the running browser fails at its first busy answer: a negative timeout
        /// stops the reader from retrying it (0 would retry for ever, the default for 30 s).
        /// </summary>
        private static SqliteConnection Open(string file, SqliteOpenMode mode)
        {
            // With pooling off, disposing the connection closes the file itself rather than
            // parking it in a pool, so the browser is not kept from its own files afterwards.
            var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file, Mode = mode, Pooling = false, DefaultTimeout = -1 }.ToString());
            connection.Open();
            return connection;
        }
    }
}

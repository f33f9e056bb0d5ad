using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using SystemToolsWindows.WebData.Implementation;

namespace SystemToolsWindows.WebData
{
    /// <summary>
    /// The Chromium-family browsers installed for one user, each found by its profile folder under
    /// that user's local application data, or for the Opera family its roaming one; the Cache is
    /// always in the local one.
    /// </summary>
    public class WebDataManagement
    {
        private static readonly (Browser Browser, string ProfileFolder, string ProcessName, bool Roaming)[] KnownBrowsers =
        {
            (Browser.Chrome, Path.Combine("Google", "Chrome", "User Data", "Default"), "chrome", false),
            (Browser.Edge, Path.Combine("Microsoft", "Edge", "User Data", "Default"), "msedge", false),
            (Browser.Opera, Path.Combine("Opera Software", "Opera Stable"), "opera", true),
            (Browser.OperaDeveloper, Path.Combine("Opera Software", "Opera Developer"), "opera", true),
            (Browser.OperaGX, Path.Combine("Opera Software", "Opera GX Stable"), "opera", true),
            (Browser.Brave, Path.Combine("BraveSoftware", "Brave-Browser", "User Data", "Default"), "brave", false),
        };

        public List<AbstractWebData> Browsers { get; }

        private WebDataManagement(string localAppData, string roamingAppData)
        {
            Browsers = KnownBrowsers
                .Where(b => Directory.Exists(Path.Combine(b.Roaming ? roamingAppData : localAppData, b.ProfileFolder)))
                .Select(b => (AbstractWebData)new ChromiumWebData(b.Browser, Path.Combine(b.Roaming ? roamingAppData : localAppData, b.ProfileFolder), Path.Combine(localAppData, b.ProfileFolder), b.ProcessName))
                .ToList();
        }

        public static WebDataManagement Create(string userSid)
        {
            return new WebDataManagement(AppData(userSid, "Local", Environment.SpecialFolder.LocalApplicationData), AppData(userSid, "Roaming", Environment.SpecialFolder.ApplicationData));
        }

        /// <summary>
        /// On Windows the folder in the profile registered for the SID; otherwise, or when the SID
        /// has none, the current user's.
        /// </summary>
        private static string AppData(string userSid, string name, Environment.SpecialFolder folder)
        {
            if (OperatingSystem.IsWindows() && !string.IsNullOrEmpty(userSid))
            {
                using var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList\" + userSid);
                if (key?.GetValue("ProfileImagePath") is string profile)
                    return Path.Combine(Environment.ExpandEnvironmentVariables(profile), "AppData", name);
            }

            return Environment.GetFolderPath(folder);
        }
    }
}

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
    /// that user's local application data.
    /// </summary>
    public class WebDataManagement
    {
        private static readonly (Browser Browser, string ProfileFolder, string ProcessName)[] KnownBrowsers =
        {
            (Browser.Chrome, Path.Combine("Google", "Chrome", "User Data", "Default"), "chrome"),
            (Browser.Edge, Path.Combine("Microsoft", "Edge", "User Data", "Default"), "msedge"),
            (Browser.Opera, Path.Combine("Opera Software", "Opera Stable"), "opera"),
            (Browser.OperaDeveloper, Path.Combine("Opera Software", "Opera Developer"), "opera"),
            (Browser.OperaGX, Path.Combine("Opera Software", "Opera GX Stable"), "opera"),
            (Browser.Brave, Path.Combine("BraveSoftware", "Brave-Browser", "User Data", "Default"), "brave"),
        };

        public List<AbstractWebData> Browsers { get; }

        private WebDataManagement(string localAppData)
        {
            Browsers = KnownBrowsers
                .Where(b => Directory.Exists(Path.Combine(localAppData, b.ProfileFolder)))
                .Select(b => (AbstractWebData)new ChromiumWebData(b.Browser, Path.Combine(localAppData, b.ProfileFolder), b.ProcessName))
                .ToList();
        }

        public static WebDataManagement Create(string userSid)
        {
            return new WebDataManagement(LocalAppData(userSid));
        }

        /// <summary>
        /// On Windows the profile folder registered for the SID; otherwise, or when the SID has
        /// none, the current user's.
        /// </summary>
        private static string LocalAppData(string userSid)
        {
            if (OperatingSystem.IsWindows() && !string.IsNullOrEmpty(userSid))
            {
                using var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList\" + userSid);
                if (key?.GetValue("ProfileImagePath") is string profile)
                    return Path.Combine(Environment.ExpandEnvironmentVariables(profile), "AppData", "Local");
            }

            return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Utilizr;

namespace Engine.Win.UrlBlock
{
    /// <summary>
    /// A site or page the Web Shield blocks or lets through.
    /// </summary>
    public class DomainListItem
    {
        public string Domain { get; set; }
        public bool IsBlocked { get; set; }
        public bool IsAllowed { get; set; }

        public DomainListItem()
        {
        }

        public DomainListItem(string domain, bool isBlocked, bool isAllowed)
        {
            Domain = domain;
            IsBlocked = isBlocked;
            IsAllowed = isAllowed;
        }
    }

    /// <summary>
    /// The Web Shield's stored list of sites and pages.
    /// </summary>
    public class WebShieldDomains : Loadable<WebShieldDomains>
    {
        public List<DomainListItem> Domains { get; set; } = new List<DomainListItem>();

        public IEnumerable<DomainListItem> AllowList => Domains.Where(d => d.IsAllowed);

        /// <summary>
        /// Adds and saves the item unless the list holds its domain already (case ignored); an
        /// item with no domain is refused.
        /// </summary>
        public bool TryAdd(DomainListItem item, out bool alreadyExisted)
        {
            alreadyExisted = false;
            if (string.IsNullOrWhiteSpace(item?.Domain))
                return false;

            alreadyExisted = Domains.Any(d => string.Equals(d.Domain, item.Domain, StringComparison.OrdinalIgnoreCase));
            if (!alreadyExisted)
            {
                Domains.Add(item);
                Save();
            }
            return true;
        }
    }

    public static class WebshieldSettingHelper
    {
        /// <summary>
        /// The page (host and path, without scheme, query, "www." or a trailing slash) and the
        /// site (host) a typed address names; both null when the text is not a web address.
        /// For example "https://www.Example.com/news/?id=1" gives "example.com/news" and
        /// "example.com".
        /// </summary>
        public static void SanitizeUrl(string text, out string fullUrl, out string baseUrl)
        {
            fullUrl = null;
            baseUrl = null;

            var trimmed = text?.Trim();
            if (string.IsNullOrEmpty(trimmed))
                return;
            if (!trimmed.Contains("://"))
                trimmed = "http://" + trimmed;

            if (!Uri.TryCreate(trimmed, UriKind.Absolute, out var uri)
                || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
                || !uri.Host.Contains('.'))
                return;

            var host = uri.Host.ToLowerInvariant();
            if (host.StartsWith("www."))
                host = host.Substring(4);

            baseUrl = host;
            fullUrl = (host + uri.AbsolutePath).TrimEnd('/');
        }
    }
}

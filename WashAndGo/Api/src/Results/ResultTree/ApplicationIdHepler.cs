using System.Collections.Generic;
using System.Linq;
using AbLogger;

namespace WashAndGo.Api.Results.ResultTree
{
    /// <summary>
    /// Ids of the applications of the "WashAndGo" catalogue that belong to a browser or an e-mail
    /// client, and their catalogue nodes.
    /// </summary>
    public static class ApplicationIdHepler
    {
        /// <summary>
        /// The catalogue every lookup in this class reads. It is fixed here, whatever name a search
        /// was started with.
        /// </summary>
        private const string APP_NAME = "WashAndGo";

        /// <summary>
        /// Each list holds the catalogue ids of one application's nodes. GetNodes skips an id the
        /// catalogue lacks, and nothing reports it.
        /// </summary>
        public static IEnumerable<long> InternetExplorerIds()
        {
            return new long[] { 634249845746782811, 634249845749782983, 634249845749082943 };
        }

        public static IEnumerable<long> FirefoxIds()
        {
            return new long[] { 634249845853038889, 634249845866019631, 634249845866319648 };
        }

        public static IEnumerable<long> ChromeIds()
        {
            return new long[] { 634249845949564409, 634256795788775367 };
        }

        public static IEnumerable<long> OperaIds()
        {
            return new long[] { 634255087598004569, 634256937763345848 };
        }

        public static IEnumerable<long> SafariIds()
        {
            return new long[] { 634308782128499830, 634310473115455546 };
        }

        /// <summary>
        /// Private, read only by GetSilverlightCookies, and not part of the e-mail check.
        /// </summary>
        private static IEnumerable<long> SilverlightIds()
        {
            return new long[] { 634330213872374807 };
        }

        public static IEnumerable<long> OutlookIds()
        {
            return new long[] { 634363072548889804, 634363078405244768 };
        }

        public static IEnumerable<long> InternetThunderbirdIds()
        {
            return new long[] { 634363079210590831, 634363079575101680 };
        }

        public static IEnumerable<long> WinMailIds()
        {
            return new long[] { 634363078607486336, 634383762309617317 };
        }

        public static IEnumerable<long> OutlookExpressIds()
        {
            return new long[] { 634363078823568695 };
        }

        /// <summary>
        /// Leaves out the ids whose application, or a software above it, is excluded from
        /// cleaning.
        /// </summary>
        public static IEnumerable<long> RemoveIgnoredByCleaner(IEnumerable<long> ids)
        {
            var applications = GetApplications(null);
            // Ids unknown to the catalogue are kept, so this filter never drops them.
            // IgnoredByCleaner also looks at every parent of a node.
            return ids.Where(id => !applications.ContainsKey(id) || !applications[id].IgnoredByCleaner).ToList();
        }

        /// <summary>
        /// True when any e-mail application is to be cleaned.
        /// </summary>
        public static bool GetCleaningEmailsEnabled(ErrorHandler errorHandler)
        {
            // Only the four mail clients count. The result is false just when every one of their
            // ids is in the catalogue and ignored.
            var ids = OutlookIds().Concat(InternetThunderbirdIds()).Concat(WinMailIds()).Concat(OutlookExpressIds());
            return RemoveIgnoredByCleaner(ids).Any();
        }

        public static IEnumerable<IResultTreeNode> GetChrome(ErrorHandler errorHandler)
        {
            return GetNodes(ChromeIds(), errorHandler);
        }

        public static IEnumerable<IResultTreeNode> GetInternetExplorer(ErrorHandler errorHandler)
        {
            return GetNodes(InternetExplorerIds(), errorHandler);
        }

        public static IEnumerable<IResultTreeNode> GetFirefox(ErrorHandler errorHandler)
        {
            return GetNodes(FirefoxIds(), errorHandler);
        }

        public static IEnumerable<IResultTreeNode> GetOpera(ErrorHandler errorHandler)
        {
            return GetNodes(OperaIds(), errorHandler);
        }

        public static IEnumerable<IResultTreeNode> GetSafari(ErrorHandler errorHandler)
        {
            return GetNodes(SafariIds(), errorHandler);
        }

        public static IEnumerable<IResultTreeNode> GetOutlook(ErrorHandler errorHandler)
        {
            return GetNodes(OutlookIds(), errorHandler);
        }

        public static IEnumerable<IResultTreeNode> GetThunderbird(ErrorHandler errorHandler)
        {
            return GetNodes(InternetThunderbirdIds(), errorHandler);
        }

        public static IEnumerable<IResultTreeNode> GetSilverlightCookies(ErrorHandler errorHandler)
        {
            return GetNodes(SilverlightIds(), errorHandler);
        }

        /// <summary>
        /// Maps only Application nodes by id. A software id is not a key, so the methods here treat
        /// it as unknown.
        /// </summary>
        private static Dictionary<long, IResultTreeNode> GetApplications(ErrorHandler errorHandler)
        {
            return Search.GetAllApplicationsInDictionary(Search.GetAllSoftwares(APP_NAME, errorHandler));
        }

        private static IEnumerable<IResultTreeNode> GetNodes(IEnumerable<long> ids, ErrorHandler errorHandler)
        {
            var applications = GetApplications(errorHandler);
            // Keeps the order of ids and drops those not in the catalogue. The result is an empty
            // list when none match.
            return ids.Where(applications.ContainsKey).Select(id => applications[id]).ToList();
        }
    }
}

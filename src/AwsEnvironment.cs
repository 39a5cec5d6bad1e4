using System;

namespace Autodesk.C4R.PAC
{
    /// <summary>
    /// We rely on AWS to host the configuration used by PAC.
    /// The PAC installer (or IT admin) can override these settings by using the following app.config file settings:  "ServiceConfigLocation", "PollConfigFrequencySec".
    /// </summary>
    public static class AwsEnvironment
    {
        /// <summary>
        /// UriBuilder treats port -1 as the scheme's default port, so no port appears in the built
        /// URI.
        /// </summary>
        internal static readonly string CloudFrontScheme = "https";
        internal static readonly string CloudFrontHost = "rvtcfg.example";
        internal static readonly int CloudFrontPort = -1; /* leverage the default port according to the scheme */

        internal static readonly string CloudFrontPrefix = "155b01e6d2";

        internal static Uri CloudFrontUri
        {
            get
            {
                var builder = new UriBuilder(CloudFrontScheme, CloudFrontHost, CloudFrontPort, $"{CloudFrontPrefix}/config.json");

                return builder.Uri;
            }
        }

        internal static readonly string ServiceConfigLocationKey = "ServiceConfigLocation";
    }
}

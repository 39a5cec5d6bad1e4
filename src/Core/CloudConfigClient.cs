using System;
using System.Configuration;
using System.Net;
using Newtonsoft.Json.Linq;

namespace Autodesk.C4R.PAC.Core
{
    public interface ICloudConfigClient
    {
        JObject Config { get; set; }
        void Init(Uri uri);
        void Refresh();
    }

    /// <summary>
    /// Downloads PAC's JSON config from CloudFront, or from the development config server that
    /// ServiceConfigLocation names.
    /// </summary>
    public class CloudConfigClient : ICloudConfigClient
    {
        private Uri _uri;

        /// <summary>
        /// Null until a download or the settings cache fills it.
        /// </summary>
        public JObject Config { get; set; }

        public void Init(Uri uri)
        {
            _uri = uri ?? new Uri(ConfigurationManager.AppSettings[AwsEnvironment.ServiceConfigLocationKey]);
            try
            {
                Refresh();
            }
            catch (WebException)
            {
                // The config stays empty, and the settings cache provides the last fetched one.
            }
        }

        public void Refresh()
        {
            using (var webClient = new WebClient())
            {
                Config = JObject.Parse(webClient.DownloadString(_uri));
            }
        }
    }
}

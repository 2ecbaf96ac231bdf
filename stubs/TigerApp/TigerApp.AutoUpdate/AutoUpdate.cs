// Stand-in for the maker's TigerApp.AutoUpdate library (not available): reads a small XML update manifest,
// <update><version>1.2.0</version><url>http://host/setup.msi</url></update>, and runs the installer it names.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Xml.Linq;
using TigerApp.Logging;

namespace TigerApp.AutoUpdate
{
    /// <summary>
    /// Compares the manifest's version with the running one and starts the newer installer.
    /// </summary>
    public class AutoUpdate
    {
        private const int TimeoutMs = 5000;
        private readonly Version _version;
        private Uri _installerUri;

        public AutoUpdate(string version)
        {
            _version = new Version(version);
        }

        /// <summary>
        /// True once the downloaded installer has been started.
        /// </summary>
        public bool IsInstallStarted { get; private set; }

        /// <summary>
        /// Reads the manifest at url. Network failures throw WebException (a timeout too).
        /// </summary>
        public bool UpdateAvailable(string url)
        {
            using (var response = Open(new Uri(url)))
            using (var stream = response.GetResponseStream())
            {
                var manifest = XElement.Load(stream);
                // A relative installer address is taken relative to the manifest.
                _installerUri = new Uri(new Uri(url), (string)manifest.Element("url"));
                return new Version((string)manifest.Element("version")) > _version;
            }
        }

        /// <summary>
        /// Downloads the installer into the temp folder and starts it. A failure leaves IsInstallStarted false.
        /// </summary>
        public void Update()
        {
            try
            {
                var file = Path.Combine(Path.GetTempPath(), Path.GetFileName(_installerUri.LocalPath));
                using (var response = Open(_installerUri))
                using (var stream = response.GetResponseStream())
                using (var output = File.Create(file))
                {
                    stream.CopyTo(output);
                }
                IsInstallStarted = Process.Start(file) != null;
            }
            catch (Exception ex)
            {
                Log.Warn("The update could not be installed.", ex, "Update");
            }
        }

        private static WebResponse Open(Uri uri)
        {
            var request = WebRequest.Create(uri);
            request.Timeout = TimeoutMs;
            return request.GetResponse();
        }
    }
}

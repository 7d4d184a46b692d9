using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace IXVEVO.SCCM.HPSMInterface.Resources
{
    /// <summary>
    /// Loads the display strings, as lines of "id=text", from the management server or from the
    /// copy that ships with the library.
    /// </summary>
    public class HPSMManager
    {
        /// <summary>
        /// The setting that holds the address of the management server's display strings.
        /// </summary>
        private const string ServerUrlSetting = "HPSM_SERVER_URL";

        private static HPSMManager _Instance;

        public static HPSMManager Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new HPSMManager();
                }
                return _Instance;
            }
        }

        private HPSMManager() { }

        /// <summary>
        /// Loads the display strings from the management server; fails when the setting is missing
        /// or the server does not answer.
        /// </summary>
        /// <returns>The display texts by lowercase id.</returns>
        public async Task<Dictionary<string, string>> GetDisplayStrings()
        {
            string url = Environment.GetEnvironmentVariable(ServerUrlSetting);
            if (string.IsNullOrEmpty(url))
            {
                throw new InvalidOperationException(ServerUrlSetting + " is not set.");
            }
            using (var client = new HttpClient())
            {
                return Parse(await client.GetStringAsync(url).ConfigureAwait(false));
            }
        }

        /// <summary>
        /// Loads the local copy of the display strings that ships with the library.
        /// </summary>
        /// <returns>The display texts by lowercase id.</returns>
        public async Task<Dictionary<string, string>> GetLocalDisplayStrings()
        {
            using (var reader = new StreamReader(typeof(HPSMManager).Assembly.GetManifestResourceStream("IXVEVO.SCCM.HPSMInterface.Resources.DisplayStrings.txt"), Encoding.UTF8))
            {
                return Parse(await reader.ReadToEndAsync().ConfigureAwait(false));
            }
        }

        /// <summary>
        /// Reads lines of "id=text"; the id is lowercased and the text may hold further '='.
        /// </summary>
        private static Dictionary<string, string> Parse(string content)
        {
            var strings = new Dictionary<string, string>();
            foreach (string line in content.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int separator = line.IndexOf('=');
                if (separator > 0)
                {
                    strings[line.Substring(0, separator).Trim().ToLower()] = line.Substring(separator + 1);
                }
            }
            return strings;
        }
    }
}

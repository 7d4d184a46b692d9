/*
 * Each test gets a fresh instance, which writes ServerStrings to a temporary file, serves it over
 * HTTP on a free loopback port through HPSMServer.Program.Start, and points the server setting at
 * it, clearing MUIManager's loaded strings so the next lookup fetches that file. Dispose then
 * closes the listener, clears the setting and deletes the file. The setting and the MUIManager
 * instance are shared across the process, so the assembly attribute below turns off parallel test
 * runs.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Resources;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IXVEVO.SCCM.HPSMInterface.Resources.Tests
{
    /// <summary>
    /// Runs the lookups against the stand-in management server, which serves these strings.
    /// </summary>
    public class MUIManagerTests : IDisposable
    {
        /// <summary>
        /// Ids are lowercase, as Parse stores them, and each text carries a suffix so an assertion
        /// shows whether its text came from the server by name, by pattern or by format.
        /// </summary>
        private const string ServerStrings =
            "devicesettingsdisplaytext=Device Settings (server)\n" +
            "keycustomsetting=Custom Setting\n" +
            "readydisplaytext=Ready (pattern)\n" +
            "aiprinter=Printer (pattern)\n" +
            "stringrecommendationsfirmware=Firmware (pattern)\n" +
            "criticalseveritydisplaytext=Critical (pattern)\n" +
            "timeoutreasondisplaytext=Timeout (pattern)\n" +
            "choiceyesdisplaytext=Yes (pattern)\n" +
            "print jobtaskdetail=Print Job (pattern)\n" +
            "passstatus=Pass (format)\n" +
            "suggestedautomaticallystatus=Suggested (format)\n";

        private readonly string _File = Path.GetTempFileName();

        private readonly HttpListener _Server;

        public MUIManagerTests()
        {
            File.WriteAllText(_File, ServerStrings);
            int port = FreePort();
            // The listener is kept so Dispose, or a test, can close it; closing makes GetContext
            // throw, which ends the serving thread.
            _Server = HPSMServer.Program.Start(_File, port);
            Reload("http://127.0.0.1:" + port + "/");
        }

        public void Dispose()
        {
            _Server.Close();
            Environment.SetEnvironmentVariable("HPSM_SERVER_URL", null);
            File.Delete(_File);
        }

        private static int FreePort()
        {
            // Port 0 lets the system pick an unused port; stopping the listener releases it for
            // HttpListener or, in the fallback test, leaves nothing listening there.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Points the setting at the given address and makes the next lookup load the strings again.
        /// </summary>
        private static void Reload(string serverUrl)
        {
            Environment.SetEnvironmentVariable("HPSM_SERVER_URL", serverUrl);
            // The field name must match MUIManager's private field exactly, or GetField returns
            // null and SetValue throws.
            typeof(MUIManager).GetField("_LangDictionary", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(MUIManager.Instance, null);
        }

        [Fact]
        public void GetString_GivesTheTextThatTheTableNames()
        {
            Assert.Equal("Device Settings (server)", MUIManager.Instance.GetString("Device Settings"));
        }

        [Fact]
        public void GetString_FindsAKeyThatTheTableLacksUnderItsOwnId()
        {
            // The served file holds only keycustomsetting, so this passes only if the lookup
            // derives that id from the punctuated key.
            Assert.Equal("Custom Setting", MUIManager.Instance.GetString("Custom-Setting!"));
        }

        [Theory]
        [InlineData("Ready", "Ready (pattern)")]
        [InlineData("Printer", "Printer (pattern)")]
        [InlineData("Firmware", "Firmware (pattern)")]
        [InlineData("Critical", "Critical (pattern)")]
        [InlineData("Timeout", "Timeout (pattern)")]
        [InlineData("Yes", "Yes (pattern)")]
        [InlineData("Print Job", "Print Job (pattern)")]
        public void GetString_FollowsTheNamingPatternsOnTheRawKey(string key, string text)
        {
            Assert.Equal(text, MUIManager.Instance.GetString(key));
        }

        [Fact]
        public void GetString_GivesAnUnknownKeyBackAndAnEmptyKeyEmpty()
        {
            // An unknown key comes back unchanged, while both empty and null give an empty string.
            Assert.Equal("No Such Key", MUIManager.Instance.GetString("No Such Key"));
            Assert.Equal("", MUIManager.Instance.GetString(""));
            Assert.Equal("", MUIManager.Instance.GetString(null));
        }

        [Theory]
        [InlineData("Pass", "Pass (format)")]
        [InlineData("SuggestedAutomatically", "Suggested Automatically")]
        [InlineData("Ready", "Ready (pattern)")]
        public void GetStringWithFormat_TakesBuiltInTextsThenTheFormatThenTheKey(string key, string text)
        {
            // With "{0}Status", "Pass" finds passstatus. "SuggestedAutomatically" must give spaced
            // text even though suggestedautomaticallystatus is served. "Ready" has no readystatus,
            // so it falls back to its pattern.
            Assert.Equal(text, MUIManager.Instance.GetString(key, "{0}Status"));
        }

        [Fact]
        public void GetString_LoadsTheServerStringsOnce()
        {
            Assert.Equal("Device Settings (server)", MUIManager.Instance.GetString("Device Settings"));
            // Closing the server between the two calls shows that the second lookup does not fetch
            // again.
            _Server.Close();
            Assert.Equal("Device Settings (server)", MUIManager.Instance.GetString("Device Settings"));
        }

        [Theory]
        [InlineData(null)]
        [InlineData("http://127.0.0.1:{0}/")]
        public void GetString_FallsBackToTheLocalCopyWhenTheServerFails(string serverUrl)
        {
            // A null URL makes GetDisplayStrings throw for the missing setting, and a port with
            // nothing listening makes the request fail; both must yield the library's local text.
            Reload(serverUrl == null ? null : string.Format(serverUrl, FreePort()));
            Assert.Equal("Device Settings", MUIManager.Instance.GetString("Device Settings"));
        }

        [Fact]
        public async Task GetLocalDisplayStrings_HasATextForEveryIdThatTheTableNames()
        {
            var strings = await HPSMManager.Instance.GetLocalDisplayStrings();
            var table = new ResourceManager("IXVEVO.SCCM.HPSMInterface.Resources.StringKeyMap", typeof(MUIManager).Assembly)
                .GetResourceSet(CultureInfo.InvariantCulture, true, false);
            foreach (DictionaryEntry entry in table)
            {
                // Each value in StringKeyMap is an id that the local copy must hold; the entry's
                // key is the failure message, so a failure names it.
                Assert.True(strings.ContainsKey((string)entry.Value), (string)entry.Key);
            }
        }
    }
}

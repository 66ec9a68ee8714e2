using System.Collections;
using System.IO;
using Xunit;

namespace WPF_SignageUtility.Tests
{
    /// <summary>The System.ini section readers and writers, on a copy of the shipped System.ini.</summary>
    public class IniFileTests
    {
        private readonly string ini = Path.Combine(Path.GetTempPath(), "SystemIniTest.ini");

        public IniFileTests()
        {
            File.Copy(CommonFunction.GetProgramPos("System.ini"), ini, true);
        }

        private string Section(string begin, string end)
        {
            string text = File.ReadAllText(ini);
            int from = text.IndexOf(begin) + begin.Length;
            return text.Substring(from, text.IndexOf(end) - from).Trim();
        }

        [Fact]
        public void SectionReaderTakesKeyValueLinesOfItsSectionOnly()
        {
            File.WriteAllText(ini, "server=outside;\n[MariaDBSetup]\nserver = 10.0.0.5 ;\n#port=1;\nport=3307; rest\nserver=second;\n[EndMariaDBSetup]\nport=9;\n");

            Hashtable ht = CommonFunction.TxtToHashtable(ini, "[MariaDBSetup]", "[EndMariaDBSetup]");

            Assert.Equal(2, ht.Count);
            Assert.Equal("10.0.0.5", ht["server"]);
            Assert.Equal("3307", ht["port"]);
        }

        [Fact]
        public void DatabaseSettingsAreRewrittenInPlace()
        {
            // A line is matched by its own key, not by another key found in its value.
            File.WriteAllText(ini, File.ReadAllText(ini).Replace("server=127.0.0.1;", "server=reports.example;"));
            Hashtable settings = new Hashtable { { "server", "192.0.2.7" }, { "port", "3310" }, { "charset", "utf8" } };

            CommonFunction.HashtableToTxt(ini, "[MariaDBSetup]", "[EndMariaDBSetup]", settings);

            Hashtable ht = CommonFunction.TxtToHashtable(ini, "[MariaDBSetup]", "[EndMariaDBSetup]");
            Assert.Equal("192.0.2.7", ht["server"]);
            Assert.Equal("3310", ht["port"]);
            Assert.Equal("dss", ht["database"]);
            // Only keys already in the file are written.
            Assert.False(ht.Contains("charset"));
            Assert.Equal("6f1c2a7e-3b9d-4e58-a2c4-0d8e5b7f9a13", Section("[UUID]", "[EndUUID]"));
        }

        [Fact]
        public void ActivationIsAddedOnceAndRemoved()
        {
            File.WriteAllText(ini, "[UUID]\nabc\n[EndUUID]\n");

            CommonFunction.TxtCreateNode(ini, "[License]", "[EndLicense]");
            Assert.True(CommonFunction.TxtCreateValue(ini, "[License]", "[EndLicense]", "ACT-1"));
            Assert.True(CommonFunction.TxtCreateValue(ini, "[License]", "[EndLicense]", "ACT-2"));
            Assert.False(CommonFunction.TxtCreateValue(ini, "[License]", "[EndLicense]", "ACT-1"));
            Assert.Equal(new[] { "ACT-1", "ACT-2" }, Section("[License]", "[EndLicense]").Split(new[] { "\r\n" }, System.StringSplitOptions.RemoveEmptyEntries));

            CommonFunction.TxtRemoveValue(ini, "[License]", "[EndLicense]", "ACT-1");
            Assert.Equal("ACT-2", Section("[License]", "[EndLicense]"));
            Assert.Equal("abc", Section("[UUID]", "[EndUUID]"));
        }

        [Fact]
        public void ProfileIsReplacedAsTheUuidApplyDoes()
        {
            CommonFunction.TxtRemoveDiv(ini, "[UUID]", "[EndUUID]");
            CommonFunction.TxtCreateNode(ini, "[UUID]", "[EndUUID]");
            CommonFunction.TxtCreateValue(ini, "[UUID]", "[EndUUID]", "new-profile");

            Assert.Equal("new-profile", Section("[UUID]", "[EndUUID]"));
            Assert.Equal("dss", CommonFunction.TxtToHashtable(ini, "[MariaDBSetup]", "[EndMariaDBSetup]")["database"]);
        }
    }
}

using System.Collections;
using System.Data;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace WPF_SignageUtility.Tests
{
    public class FileTests
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "SignageFileTests");

        public FileTests()
        {
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            Directory.CreateDirectory(dir);
        }

        [Fact]
        public void BatchImportReadsTheRowsBetweenTheTags()
        {
            string file = Path.Combine(dir, "devices.txt");
            File.WriteAllText(file, "Lobby\t1.1.1.1\n#Device#\nDevice Name\tIP Address\tPort\tAccount\t\tPassword\tDescription\n"
                + "Taipei_01\t127.0.0.2\t80\tadmin\t\t123456\t\tThis is a Device, in the lobby.\nHall,127.0.0.3,80,root,pw,Second\n#EndDevice#\nAfter\n");

            DataTable dt = CommonFunction.TxtToDataTable(file, 2, "#Device#", "#EndDevice#");

            Assert.Equal(6, dt.Columns.Count);
            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal("127.0.0.2", dt.Rows[0]["IP Address"]);
            // A comma inside the last column stays in it.
            Assert.Equal("This is a Device, in the lobby.", dt.Rows[0]["Description"]);
            Assert.Equal("root", dt.Rows[1]["Account"]);
        }

        [Fact]
        public void LanguageFileIsReleasedAfterReading()
        {
            string file = Path.Combine(dir, "English.ini");
            File.WriteAllText(file, "M01 = Text;\n");

            Assert.Equal("Text", CommonFunction.ReadTxt(file)["M01"]);
            using (new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
        }

        [Fact]
        public void PasswordRoundTripsAndPlainTextPassesThrough()
        {
            string secret = CommonFunction.desEncryptBase64("dss pass");

            Assert.NotEqual("dss pass", secret);
            Assert.Equal("dss pass", CommonFunction.desDecryptBase64(secret));
            Assert.Equal("dss_pw!", CommonFunction.desDecryptBase64("dss_pw!"));
        }

        [Fact]
        public void TaskFilesAreZippedUnderFiles()
        {
            string a = Path.Combine(dir, "a.jpg"), b = Path.Combine(dir, "b.raw");
            File.WriteAllText(a, "image");
            File.WriteAllText(b, "video");
            string task = Path.Combine(dir, "T1");

            string result = CommonFunction.Zip(task, new ArrayList { a, b });

            Assert.EndsWith("created", result);
            Assert.False(Directory.Exists(Path.Combine(task, "TempZipFile")));
            using (ZipFile zip = new ZipFile(Path.Combine(task, "files.zip")))
            {
                Assert.Equal(2, zip.Count);
                Assert.NotNull(zip.GetEntry("files/a.jpg"));
                Assert.NotNull(zip.GetEntry("files/b.raw"));
            }

            Assert.StartsWith("File is not exist.", CommonFunction.Zip(task, new ArrayList { Path.Combine(dir, "gone.jpg") }));
        }
    }
}

using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Xml;
using Xunit;

namespace WPF_SignageUtility.Tests
{
    /// <summary>The start of each program: App.xaml's StartupUri names a page that the build compiled into the exe.</summary>
    public class StartupTests
    {
        [Theory]
        [InlineData("WPF_SignageUtility", "WPF_SignageUtility/bin/{0}/net48/Digital Signage Station.exe")]
        [InlineData("ValnoNex", "ValnoNex/bin/{0}/net48/ValnoNex.exe")]
        [InlineData("WPF_WatchDog", "WPF_SignageUtility/bin/{0}/net48/WatchDog/WatchDog.exe")]
        public void StartupUriIsACompiledPage(string project, string exe)
        {
            // This exe runs from tests/WPF_SignageUtility.Tests/bin/<Configuration>/net48/.
            DirectoryInfo bin = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'));
            string root = bin.Parent.Parent.Parent.Parent.Parent.FullName;
            XmlDocument app = new XmlDocument();
            app.Load(Path.Combine(root, project, "App.xaml"));
            // WPF looks a relative StartupUri up from the assembly's root, lower-cased, as BAML.
            string page = app.DocumentElement.GetAttribute("StartupUri").ToLowerInvariant().Replace(".xaml", ".baml");

            Assembly assembly = Assembly.LoadFile(Path.Combine(root, string.Format(exe, bin.Parent.Name)));
            ArrayList pages = new ArrayList();
            using (ResourceReader reader = new ResourceReader(assembly.GetManifestResourceStream(assembly.GetName().Name + ".g.resources")))
                foreach (DictionaryEntry entry in reader) pages.Add(entry.Key);
            Assert.Contains(page, pages.ToArray());
        }
    }
}

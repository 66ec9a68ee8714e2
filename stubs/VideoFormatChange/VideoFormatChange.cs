// Stand-in for the converter into the signage device's RAW video format, which nothing here
// defines: it writes <name>.raw beside the .avi from the AVI's bytes.
using System.IO;
using System.Text;

namespace WPF_SignageUtility
{
    public class VideoFormatChange
    {
        /// <summary>False, and no .raw, for a file that is not a RIFF AVI.</summary>
        public static bool ParseAVI2Raw(string aviFullPath)
        {
            byte[] data = File.ReadAllBytes(aviFullPath);
            if (data.Length < 12 || Encoding.ASCII.GetString(data, 0, 4) != "RIFF" || Encoding.ASCII.GetString(data, 8, 4) != "AVI ")
                return false;
            File.WriteAllBytes(Path.ChangeExtension(aviFullPath, ".raw"), data);
            return true;
        }
    }
}

// Stand-in for the licence component and its licence server, which cannot be had here. It knows
// no key and always refuses: no registration succeeds and no activation is valid.
namespace WPF_SignageUtility.util
{
    public class ActivationInfoResult
    {
        public bool Success;
        public string Key;
        public string ChannelNumber;
        public string Address;
    }

    public class LicenseHelper
    {
        public enum ErrorCode : uint
        {
            LicenseServerUnavailable = 1
        }

        public static bool RegisterByLicenseKey(string licenseKey, string mac, string userName, string password, bool option, out string activationKey, out uint errorCode)
        {
            activationKey = string.Empty;
            errorCode = (uint)ErrorCode.LicenseServerUnavailable;
            return false;
        }

        public static bool RegisterByActivationKey(string activationKey, string mac)
        {
            return false;
        }

        public static ActivationInfoResult GetActivationInfoByActivationKey(string activationKey)
        {
            return new ActivationInfoResult { Success = false, Key = string.Empty, ChannelNumber = "0", Address = string.Empty };
        }
    }
}

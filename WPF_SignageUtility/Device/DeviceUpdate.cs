namespace WPF_SignageUtility.Device
{
    /// <summary>
    /// Edits one device in the DeviceAdd window.
    /// </summary>
    public class DeviceUpdate : DeviceAdd
    {
        public DeviceUpdate(string aliasName, MainWindow main) : base(aliasName, main)
        {
        }
    }
}

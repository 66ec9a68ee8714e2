namespace WPF_SignageUtility.Group
{
    /// <summary>
    /// Edits one subgroup and its devices in the GroupAdd window.
    /// </summary>
    public class GroupUpdate : GroupAdd
    {
        public GroupUpdate(string groupName, MainWindow main) : base(groupName, main)
        {
        }
    }
}

namespace WPF_SignageUtility.Bookmark
{
    /// <summary>
    /// Edits one group and its subgroups in the BmAdd window.
    /// </summary>
    public class BmUpdate : BmAdd
    {
        public BmUpdate(string bookmarkName, MainWindow main) : base(bookmarkName, main)
        {
        }
    }
}

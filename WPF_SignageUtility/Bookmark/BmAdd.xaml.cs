/*
 * Edits one c_bookmark row and its links in l_group_bookmark from a single window. The public
 * constructor fills the name from the Bookmark default setting and lists every subgroup unticked.
 * The protected constructor, used by BmUpdate, waits for Loaded to look the group up by name, keep
 * its BookmarkID and tick its current subgroups. btSave_Click commits the grid, writes the group
 * row, deletes all its links and re-inserts one per ticked row in a single UpdateDB batch. It then
 * refreshes the main window's list through LoadBmInfo and closes. An empty bookmarkID is what
 * selects insert over update.
 */
using System.Collections.Specialized;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using MessageBox = System.Windows.MessageBox;

namespace WPF_SignageUtility.Bookmark
{
    /// <summary>
    /// Adds one group (c_bookmark) and its subgroups (l_group_bookmark). An existing BookmarkName
    /// is overwritten, as in the batch import. BmUpdate edits a group in the same window.
    /// </summary>
    public partial class BmAdd : Window
    {
        /// <summary>
        /// Owner window: it supplies the message texts in htCurrentMutiMsg and is refreshed after a
        /// save.
        /// </summary>
        private MainWindow main;
        /// <summary>
        /// Subgroup list bound to dgGroup; its Member column is read back on save.
        /// </summary>
        private DataTable dtGroup = new DataTable();
        // The group being edited (BmUpdate): found by its name, saved by its BookmarkID.
        private string bookmarkName;
        /// <summary>
        /// Empty until Window_Loaded finds the group; its length decides insert versus update in
        /// btSave_Click.
        /// </summary>
        private string bookmarkID = string.Empty;

        public BmAdd(MainWindow main)
        {
            InitializeComponent();
            this.main = main;

            // Only the first default row is used; with no row the name box stays empty.
            DataTable dtDefault = CommonFunction.LoadDefaultSetting("Bookmark");
            if (dtDefault.Rows.Count > 0)
            {
                tbName.Text = dtDefault.Rows[0]["BookmarkName"].ToString();
            }

            dtGroup = LoadGroup();
            dgGroup.ItemsSource = dtGroup.DefaultView;
        }

        /// <summary>
        /// Defers all loading to Window_Loaded, so the default setting is not applied when editing.
        /// </summary>
        protected BmAdd(string bookmarkName, MainWindow main)
        {
            InitializeComponent();
            this.main = main;
            this.bookmarkName = bookmarkName;
            Title = "Edit Group";
            Loaded += Window_Loaded;
        }

        // Loaded rather than the constructor, because the caller calls Show() on the new window.
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string sqlCMD = string.Empty;
            sqlCMD += " select BookmarkID, BookmarkName, Description ";
            sqlCMD += " from c_bookmark ";
            sqlCMD += " where BookmarkName=@BookmarkName ";
            DataTable dt = API.DB.SelectDB(sqlCMD, new ListDictionary { { "BookmarkName", bookmarkName } });

            // No row matches the name, so the window closes without showing the form.
            if (dt.Rows.Count == 0)
            {
                ShowNotExist();
                Close();
                return;
            }

            // Set before LoadGroup, which passes it as @BookmarkID to tick this group's subgroups.
            bookmarkID = dt.Rows[0]["BookmarkID"].ToString();
            tbName.Text = dt.Rows[0]["BookmarkName"].ToString();
            tbDescription.Text = dt.Rows[0]["Description"].ToString();

            dtGroup = LoadGroup();
            dgGroup.ItemsSource = dtGroup.DefaultView;
        }

        /// <summary> All subgroups; Member is ticked for the subgroups of the edited group </summary>
        private DataTable LoadGroup()
        {
            string sqlCMD = string.Empty;
            sqlCMD += " select c.GroupID, c.GroupName, c.Description, l.BookmarkID ";
            sqlCMD += " from c_group c ";
            // The BookmarkID test sits in the join rather than a where clause, so every subgroup
            // is listed and only links to this group fill l.BookmarkID.
            sqlCMD += " left join l_group_bookmark l on l.GroupID=c.GroupID and l.BookmarkID=@BookmarkID ";
            sqlCMD += " order by c.GroupName ";
            DataTable dt = API.DB.SelectDB(sqlCMD, new ListDictionary { { "BookmarkID", bookmarkID } });

            DataColumn dataCol = new DataColumn();
            dataCol.DataType = System.Type.GetType("System.Boolean");
            dataCol.AllowDBNull = false;
            dataCol.ColumnName = "Member";
            dataCol.DefaultValue = false;
            dt.Columns.Add(dataCol);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Example: a subgroup linked to the edited group gets a non-null l.BookmarkID and
                // Member true; an unlinked one reads DBNull and stays false.
                dt.Rows[i]["Member"] = !(dt.Rows[i]["BookmarkID"] is System.DBNull);
            }
            return dt;
        }

        private void btSave_Click(object sender, RoutedEventArgs e)
        {
            // The name is trimmed and required; the description is saved as typed.
            string strBookmarkName = tbName.Text.Trim();
            if (strBookmarkName.Length == 0)
            {
                if (main.htCurrentMutiMsg.Contains("M24")) MessageBox.Show(main.htCurrentMutiMsg["M24"].ToString());
                else MessageBox.Show("Please fill out all the fields.");
                return;
            }

            string sqlCMD = string.Empty;
            if (bookmarkID.Length > 0)
            {
                // The row may have been removed since this window opened.
                sqlCMD += " select BookmarkID from c_bookmark where BookmarkID=@BookmarkID ";
                if (API.DB.SelectDB(sqlCMD, new ListDictionary { { "BookmarkID", bookmarkID } }).Rows.Count == 0)
                {
                    ShowNotExist();
                    Close();
                    return;
                }
            }

            // Pushes a checkbox still in edit into dtGroup; otherwise the last tick could be
            // missed by the Member loop.
            dgGroup.CommitEdit(DataGridEditingUnit.Row, true);

            ListDictionary DBPar = new ListDictionary
                {
                    { "BookmarkName", strBookmarkName },
                    { "Description", tbDescription.Text }
                };

            sqlCMD = string.Empty;
            if (bookmarkID.Length == 0)
            {
                sqlCMD += " insert into c_bookmark set ";
                sqlCMD += " BookmarkName=@BookmarkName, Description=@Description ";
                sqlCMD += " on DUPLICATE key update ";
                sqlCMD += " BookmarkName=@BookmarkName, Description=@Description; ";
            }
            else
            {
                DBPar.Add("BookmarkID", bookmarkID);
                sqlCMD += " update c_bookmark set ";
                sqlCMD += " BookmarkName=@BookmarkName, Description=@Description ";
                sqlCMD += " where BookmarkID=@BookmarkID; ";
            }
            sqlCMD += " delete from l_group_bookmark ";
            // Runs after the insert or update in the same batch, so the subquery finds the group
            // under the name just saved, including a renamed one.
            sqlCMD += " where BookmarkID=(select BookmarkID from c_bookmark where BookmarkName=@BookmarkName); ";
            for (int i = 0; i < dtGroup.Rows.Count; i++)
            {
                if (dtGroup.Rows[i]["Member"].Equals(true))
                {
                    // The join skips a subgroup removed since this window opened.
                    sqlCMD += " insert into l_group_bookmark (GroupID, BookmarkID) ";
                    sqlCMD += " select g.GroupID, b.BookmarkID from c_group g, c_bookmark b ";
                    // Parameter names carry the row index so each insert has its own; for example,
                    // ticked rows 0 and 4 add @GroupID0 and @GroupID4.
                    sqlCMD += " where g.GroupID=@GroupID" + i + " and b.BookmarkName=@BookmarkName; ";
                    DBPar.Add("GroupID" + i, dtGroup.Rows[i]["GroupID"].ToString());
                }
            }

            // On failure the window stays open with the entered values.
            if (API.DB.UpdateDB(sqlCMD, DBPar))
            {
                main.LoadBmInfo();
                Close();
            }
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Shown when the group row is missing, either on load or just before saving.
        /// </summary>
        private void ShowNotExist()
        {
            if (main.htCurrentMutiMsg.Contains("M43")) MessageBox.Show(main.htCurrentMutiMsg["M43"].ToString());
            else MessageBox.Show("This data is not exist from the database");
        }
    }
}

using System.Collections.Specialized;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using MessageBox = System.Windows.MessageBox;

namespace WPF_SignageUtility.Bookmark
{
    /// <summary>
    /// Edits one group (c_bookmark), found by its BookmarkName and saved by its BookmarkID, and
    /// its subgroups (l_group_bookmark).
    /// </summary>
    public partial class BmUpdate : Window
    {
        private MainWindow main;
        private string bookmarkName;
        private string bookmarkID = string.Empty;
        private DataTable dtGroup = new DataTable();

        public BmUpdate(string bookmarkName, MainWindow main)
        {
            InitializeComponent();
            this.main = main;
            this.bookmarkName = bookmarkName;
        }

        // Loaded rather than the constructor, because the caller calls Show() on the new window.
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string sqlCMD = string.Empty;
            sqlCMD += " select BookmarkID, BookmarkName, Description ";
            sqlCMD += " from c_bookmark ";
            sqlCMD += " where BookmarkName=@BookmarkName ";
            DataTable dt = API.DB.SelectDB(sqlCMD, new ListDictionary { { "BookmarkName", bookmarkName } });

            if (dt.Rows.Count == 0)
            {
                ShowNotExist();
                Close();
                return;
            }

            bookmarkID = dt.Rows[0]["BookmarkID"].ToString();
            tbName.Text = dt.Rows[0]["BookmarkName"].ToString();
            tbDescription.Text = dt.Rows[0]["Description"].ToString();

            dtGroup = LoadGroup();
            dgGroup.ItemsSource = dtGroup.DefaultView;
        }

        /// <summary> All subgroups; Member is ticked for the subgroups of this group </summary>
        private DataTable LoadGroup()
        {
            string sqlCMD = string.Empty;
            sqlCMD += " select c.GroupID, c.GroupName, c.Description, l.BookmarkID ";
            sqlCMD += " from c_group c ";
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
                dt.Rows[i]["Member"] = !(dt.Rows[i]["BookmarkID"] is System.DBNull);
            }
            return dt;
        }

        private void btSave_Click(object sender, RoutedEventArgs e)
        {
            string strBookmarkName = tbName.Text.Trim();
            if (strBookmarkName.Length == 0)
            {
                if (main.htCurrentMutiMsg.Contains("M24")) MessageBox.Show(main.htCurrentMutiMsg["M24"].ToString());
                else MessageBox.Show("Please fill out all the fields.");
                return;
            }

            // The row may have been removed since this window opened.
            string sqlCMD = string.Empty;
            sqlCMD += " select BookmarkID from c_bookmark where BookmarkID=@BookmarkID ";
            if (API.DB.SelectDB(sqlCMD, new ListDictionary { { "BookmarkID", bookmarkID } }).Rows.Count == 0)
            {
                ShowNotExist();
                Close();
                return;
            }

            dgGroup.CommitEdit(DataGridEditingUnit.Row, true);

            ListDictionary DBPar = new ListDictionary
                {
                    { "BookmarkID", bookmarkID },
                    { "BookmarkName", strBookmarkName },
                    { "Description", tbDescription.Text }
                };

            sqlCMD = string.Empty;
            sqlCMD += " update c_bookmark set ";
            sqlCMD += " BookmarkName=@BookmarkName, Description=@Description ";
            sqlCMD += " where BookmarkID=@BookmarkID; ";
            sqlCMD += " delete from l_group_bookmark where BookmarkID=@BookmarkID; ";
            for (int i = 0; i < dtGroup.Rows.Count; i++)
            {
                if (dtGroup.Rows[i]["Member"].Equals(true))
                {
                    // The join skips a subgroup or group removed since this window opened.
                    sqlCMD += " insert into l_group_bookmark (GroupID, BookmarkID) ";
                    sqlCMD += " select g.GroupID, b.BookmarkID from c_group g, c_bookmark b ";
                    sqlCMD += " where g.GroupID=@GroupID" + i + " and b.BookmarkID=@BookmarkID; ";
                    DBPar.Add("GroupID" + i, dtGroup.Rows[i]["GroupID"].ToString());
                }
            }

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

        private void ShowNotExist()
        {
            if (main.htCurrentMutiMsg.Contains("M43")) MessageBox.Show(main.htCurrentMutiMsg["M43"].ToString());
            else MessageBox.Show("This data is not exist from the database");
        }
    }
}

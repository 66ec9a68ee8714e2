using System.Collections.Specialized;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using MessageBox = System.Windows.MessageBox;

namespace WPF_SignageUtility.Bookmark
{
    /// <summary>
    /// Adds one group (c_bookmark) and its subgroups (l_group_bookmark). An existing BookmarkName
    /// is overwritten, as in the batch import.
    /// </summary>
    public partial class BmAdd : Window
    {
        private MainWindow main;
        private DataTable dtGroup = new DataTable();

        public BmAdd(MainWindow main)
        {
            InitializeComponent();
            this.main = main;

            DataTable dtDefault = CommonFunction.LoadDefaultSetting("Bookmark");
            if (dtDefault.Rows.Count > 0)
            {
                tbName.Text = dtDefault.Rows[0]["BookmarkName"].ToString();
            }

            dtGroup = LoadGroup();
            dgGroup.ItemsSource = dtGroup.DefaultView;
        }

        /// <summary> All subgroups, with an unticked Member column </summary>
        private DataTable LoadGroup()
        {
            string sqlCMD = string.Empty;
            sqlCMD += " select GroupID, GroupName, Description ";
            sqlCMD += " from c_group order by GroupName ";
            DataTable dt = API.DB.SelectDB(sqlCMD, new ListDictionary());

            DataColumn dataCol = new DataColumn();
            dataCol.DataType = System.Type.GetType("System.Boolean");
            dataCol.AllowDBNull = false;
            dataCol.ColumnName = "Member";
            dataCol.DefaultValue = false;
            dt.Columns.Add(dataCol);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                dt.Rows[i]["Member"] = false;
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

            dgGroup.CommitEdit(DataGridEditingUnit.Row, true);

            ListDictionary DBPar = new ListDictionary
                {
                    { "BookmarkName", strBookmarkName },
                    { "Description", tbDescription.Text }
                };

            string sqlCMD = string.Empty;
            sqlCMD += " insert into c_bookmark set ";
            sqlCMD += " BookmarkName=@BookmarkName, Description=@Description ";
            sqlCMD += " on DUPLICATE key update ";
            sqlCMD += " BookmarkName=@BookmarkName, Description=@Description; ";
            sqlCMD += " delete from l_group_bookmark ";
            sqlCMD += " where BookmarkID=(select BookmarkID from c_bookmark where BookmarkName=@BookmarkName); ";
            for (int i = 0; i < dtGroup.Rows.Count; i++)
            {
                if (dtGroup.Rows[i]["Member"].Equals(true))
                {
                    // The join skips a subgroup removed since this window opened.
                    sqlCMD += " insert into l_group_bookmark (GroupID, BookmarkID) ";
                    sqlCMD += " select g.GroupID, b.BookmarkID from c_group g, c_bookmark b ";
                    sqlCMD += " where g.GroupID=@GroupID" + i + " and b.BookmarkName=@BookmarkName; ";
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
    }
}

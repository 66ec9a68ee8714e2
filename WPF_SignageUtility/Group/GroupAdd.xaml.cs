/*
 * Edits one c_group row and its device links in l_dev_group. The public constructor takes the
 * default subgroup name and lists every device unticked. The protected constructor, used by
 * GroupUpdate, looks the subgroup up by name on Loaded, keeps its GroupID and ticks its devices.
 * btSave_Click commits pending grid edits, writes the subgroup, deletes all of its links and
 * inserts one per ticked device in one UpdateDB batch. It then reloads the main window's subgroup
 * list and closes. An empty groupID means add; a non-empty one means edit.
 */
using System.Collections.Specialized;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using MessageBox = System.Windows.MessageBox;

namespace WPF_SignageUtility.Group
{
    /// <summary>
    /// Adds one subgroup (c_group) and its devices (l_dev_group). An existing GroupName is
    /// overwritten, as in the batch import. GroupUpdate edits a subgroup in the same window.
    /// </summary>
    public partial class GroupAdd : Window
    {
        /// <summary>
        /// Owner window: it provides the message texts and the LoadGroupInfo refresh.
        /// </summary>
        private MainWindow main;
        /// <summary>
        /// Device list bound to dgDevice; Member holds the ticks read on save.
        /// </summary>
        private DataTable dtDevice = new DataTable();
        // The subgroup being edited (GroupUpdate): found by its name, saved by its GroupID.
        private string groupName;
        /// <summary>
        /// Filled by Window_Loaded; its length picks insert or update on save.
        /// </summary>
        private string groupID = string.Empty;

        public GroupAdd(MainWindow main)
        {
            InitializeComponent();
            this.main = main;

            // Only GroupName is taken from the first default row, if there is one.
            DataTable dtDefault = CommonFunction.LoadDefaultSetting("Group");
            if (dtDefault.Rows.Count > 0)
            {
                tbName.Text = dtDefault.Rows[0]["GroupName"].ToString();
            }

            dtDevice = LoadDevice();
            dgDevice.ItemsSource = dtDevice.DefaultView;
        }

        protected GroupAdd(string groupName, MainWindow main)
        {
            InitializeComponent();
            this.main = main;
            this.groupName = groupName;
            Title = "Edit Subgroup";
            Loaded += Window_Loaded;
        }

        // Loaded rather than the constructor, because the caller calls Show() on the new window.
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string sqlCMD = string.Empty;
            sqlCMD += " select GroupID, GroupName, Description ";
            sqlCMD += " from c_group ";
            sqlCMD += " where GroupName=@GroupName ";
            DataTable dt = API.DB.SelectDB(sqlCMD, new ListDictionary { { "GroupName", groupName } });

            // No subgroup has that name, so the window closes without loading devices.
            if (dt.Rows.Count == 0)
            {
                ShowNotExist();
                Close();
                return;
            }

            // Must be set before LoadDevice, which uses it to mark the subgroup's current devices.
            groupID = dt.Rows[0]["GroupID"].ToString();
            tbName.Text = dt.Rows[0]["GroupName"].ToString();
            tbDescription.Text = dt.Rows[0]["Description"].ToString();

            dtDevice = LoadDevice();
            dgDevice.ItemsSource = dtDevice.DefaultView;
        }

        /// <summary> All devices; Member is ticked for the devices of the edited subgroup </summary>
        private DataTable LoadDevice()
        {
            string sqlCMD = string.Empty;
            sqlCMD += " select c.DeviceID, c.AliasName, c.IP, l.GroupID ";
            sqlCMD += " from c_device c ";
            // Keeping the GroupID test in the join lets devices outside this subgroup still
            // appear, with l.GroupID null.
            sqlCMD += " left join l_dev_group l on l.DeviceID=c.DeviceID and l.GroupID=@GroupID ";
            sqlCMD += " order by c.AliasName ";
            DataTable dt = API.DB.SelectDB(sqlCMD, new ListDictionary { { "GroupID", groupID } });

            DataColumn dataCol = new DataColumn();
            dataCol.DataType = System.Type.GetType("System.Boolean");
            dataCol.AllowDBNull = false;
            dataCol.ColumnName = "Member";
            dataCol.DefaultValue = false;
            dt.Columns.Add(dataCol);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Example: a device linked to this subgroup has l.GroupID set and becomes ticked;
                // one without a link reads DBNull and stays unticked.
                dt.Rows[i]["Member"] = !(dt.Rows[i]["GroupID"] is System.DBNull);
            }
            return dt;
        }

        private void btSave_Click(object sender, RoutedEventArgs e)
        {
            // Only the name is trimmed and required; the description is stored as typed.
            string strGroupName = tbName.Text.Trim();
            if (strGroupName.Length == 0)
            {
                if (main.htCurrentMutiMsg.Contains("M24")) MessageBox.Show(main.htCurrentMutiMsg["M24"].ToString());
                else MessageBox.Show("Please fill out all the fields.");
                return;
            }

            string sqlCMD = string.Empty;
            if (groupID.Length > 0)
            {
                // The row may have been removed since this window opened.
                sqlCMD += " select GroupID from c_group where GroupID=@GroupID ";
                if (API.DB.SelectDB(sqlCMD, new ListDictionary { { "GroupID", groupID } }).Rows.Count == 0)
                {
                    ShowNotExist();
                    Close();
                    return;
                }
            }

            // Commits a checkbox edit still open in dgDevice, so its tick reaches dtDevice before
            // the Member loop reads it.
            dgDevice.CommitEdit(DataGridEditingUnit.Row, true);

            ListDictionary DBPar = new ListDictionary
                {
                    { "GroupName", strGroupName },
                    { "Description", tbDescription.Text }
                };

            sqlCMD = string.Empty;
            if (groupID.Length == 0)
            {
                sqlCMD += " insert into c_group set ";
                sqlCMD += " GroupName=@GroupName, Description=@Description ";
                sqlCMD += " on DUPLICATE key update ";
                sqlCMD += " GroupName=@GroupName, Description=@Description; ";
            }
            else
            {
                DBPar.Add("GroupID", groupID);
                sqlCMD += " update c_group set ";
                sqlCMD += " GroupName=@GroupName, Description=@Description ";
                sqlCMD += " where GroupID=@GroupID; ";
            }
            sqlCMD += " delete from l_dev_group ";
            // Evaluated after the insert or update above in the same batch, so it resolves the
            // name just saved, covering a rename.
            sqlCMD += " where GroupID=(select GroupID from c_group where GroupName=@GroupName); ";
            for (int i = 0; i < dtDevice.Rows.Count; i++)
            {
                if (dtDevice.Rows[i]["Member"].Equals(true))
                {
                    // The join skips a device removed since this window opened.
                    sqlCMD += " insert into l_dev_group (DeviceID, GroupID) ";
                    sqlCMD += " select d.DeviceID, g.GroupID from c_device d, c_group g ";
                    // The row index in the parameter name keeps each insert's parameter distinct;
                    // for example, ticked rows 1 and 3 bind @DeviceID1 and @DeviceID3.
                    sqlCMD += " where d.DeviceID=@DeviceID" + i + " and g.GroupName=@GroupName; ";
                    DBPar.Add("DeviceID" + i, dtDevice.Rows[i]["DeviceID"].ToString());
                }
            }

            // If UpdateDB reports failure, the window stays open with the user's choices.
            if (API.DB.UpdateDB(sqlCMD, DBPar))
            {
                main.LoadGroupInfo();
                Close();
            }
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Used both on load and before saving when the subgroup row is gone.
        /// </summary>
        private void ShowNotExist()
        {
            if (main.htCurrentMutiMsg.Contains("M43")) MessageBox.Show(main.htCurrentMutiMsg["M43"].ToString());
            else MessageBox.Show("This data is not exist from the database");
        }
    }
}

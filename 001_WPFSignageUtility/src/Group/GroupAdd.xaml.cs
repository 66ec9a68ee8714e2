using System.Collections.Specialized;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using MessageBox = System.Windows.MessageBox;

namespace WPF_SignageUtility.Group
{
    /// <summary>
    /// Adds one subgroup (c_group) and its devices (l_dev_group). An existing GroupName is
    /// overwritten, as in the batch import.
    /// </summary>
    public partial class GroupAdd : Window
    {
        private MainWindow main;
        private DataTable dtDevice = new DataTable();

        public GroupAdd(MainWindow main)
        {
            InitializeComponent();
            this.main = main;

            DataTable dtDefault = CommonFunction.LoadDefaultSetting("Group");
            if (dtDefault.Rows.Count > 0)
            {
                tbName.Text = dtDefault.Rows[0]["GroupName"].ToString();
            }

            dtDevice = LoadDevice();
            dgDevice.ItemsSource = dtDevice.DefaultView;
        }

        /// <summary> All devices, with an unticked Member column </summary>
        private DataTable LoadDevice()
        {
            string sqlCMD = string.Empty;
            sqlCMD += " select DeviceID, AliasName, IP ";
            sqlCMD += " from c_device order by AliasName ";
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
            string strGroupName = tbName.Text.Trim();
            if (strGroupName.Length == 0)
            {
                if (main.htCurrentMutiMsg.Contains("M24")) MessageBox.Show(main.htCurrentMutiMsg["M24"].ToString());
                else MessageBox.Show("Please fill out all the fields.");
                return;
            }

            dgDevice.CommitEdit(DataGridEditingUnit.Row, true);

            ListDictionary DBPar = new ListDictionary
                {
                    { "GroupName", strGroupName },
                    { "Description", tbDescription.Text }
                };

            string sqlCMD = string.Empty;
            sqlCMD += " insert into c_group set ";
            sqlCMD += " GroupName=@GroupName, Description=@Description ";
            sqlCMD += " on DUPLICATE key update ";
            sqlCMD += " GroupName=@GroupName, Description=@Description; ";
            sqlCMD += " delete from l_dev_group ";
            sqlCMD += " where GroupID=(select GroupID from c_group where GroupName=@GroupName); ";
            for (int i = 0; i < dtDevice.Rows.Count; i++)
            {
                if (dtDevice.Rows[i]["Member"].Equals(true))
                {
                    // The join skips a device removed since this window opened.
                    sqlCMD += " insert into l_dev_group (DeviceID, GroupID) ";
                    sqlCMD += " select d.DeviceID, g.GroupID from c_device d, c_group g ";
                    sqlCMD += " where d.DeviceID=@DeviceID" + i + " and g.GroupName=@GroupName; ";
                    DBPar.Add("DeviceID" + i, dtDevice.Rows[i]["DeviceID"].ToString());
                }
            }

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
    }
}

/*
 * Edits one c_device row from a single window. The public constructor prefills alias, IP, port,
 * account and password from the Device default setting. The protected constructor, used by
 * DeviceUpdate, loads the row by AliasName on Loaded and keeps its DeviceID. btSave_Click checks
 * that the alias is not blank and rechecks that an edited row still exists. It then inserts or
 * updates all six fields, flags the main window, reloads its device list and closes.
 */
using System.Collections.Specialized;
using System.Data;
using System.Windows;
using MessageBox = System.Windows.MessageBox;

namespace WPF_SignageUtility.Device
{
    /// <summary>
    /// Adds one device. An existing AliasName is overwritten, as in the batch import.
    /// DeviceUpdate edits a device in the same window.
    /// </summary>
    public partial class DeviceAdd : Window
    {
        /// <summary>
        /// Owner window: the source of the htCurrentMutiMsg texts, flagged and reloaded after a
        /// save.
        /// </summary>
        private MainWindow main;
        // The device being edited (DeviceUpdate): found by its AliasName and saved by its DeviceID,
        // so the name can change.
        private string aliasName;
        /// <summary>
        /// Stays empty in add mode; a non-empty value switches btSave_Click from insert to update.
        /// </summary>
        private string deviceID = string.Empty;

        public DeviceAdd(MainWindow main)
        {
            InitializeComponent();
            this.main = main;

            DataTable dtDefault = CommonFunction.LoadDefaultSetting("Device");
            // Only the first default row is read; without one the fields stay blank. Description
            // is not part of the defaults.
            if (dtDefault.Rows.Count > 0)
            {
                tbAliasName.Text = dtDefault.Rows[0]["AliasName"].ToString();
                tbIP.Text = dtDefault.Rows[0]["IP"].ToString();
                tbPort.Text = dtDefault.Rows[0]["Port"].ToString();
                tbAccount.Text = dtDefault.Rows[0]["Account"].ToString();
                pbPassword.Password = dtDefault.Rows[0]["Password"].ToString();
            }
        }

        /// <summary>
        /// No defaults are applied here; the fields come from the stored row in Window_Loaded.
        /// </summary>
        protected DeviceAdd(string aliasName, MainWindow main)
        {
            InitializeComponent();
            this.main = main;
            this.aliasName = aliasName;
            Title = "Edit Device";
            Loaded += Window_Loaded;
        }

        // Loaded rather than the constructor, because the caller calls Show() on the new window.
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string sqlCMD = string.Empty;
            sqlCMD += " select DeviceID, AliasName, IP, Port, Account, Password, Description ";
            sqlCMD += " from c_device ";
            sqlCMD += " where AliasName=@AliasName ";
            // Parameters are bound by name, so the alias is not built into the SQL text.
            ListDictionary DBPar = new ListDictionary { { "AliasName", aliasName } };
            DataTable dt = API.DB.SelectDB(sqlCMD, DBPar);

            // No row has that alias, so the form closes without showing data.
            if (dt.Rows.Count == 0)
            {
                ShowNotExist();
                Close();
                return;
            }

            deviceID = dt.Rows[0]["DeviceID"].ToString();
            tbAliasName.Text = dt.Rows[0]["AliasName"].ToString();
            tbIP.Text = dt.Rows[0]["IP"].ToString();
            tbPort.Text = dt.Rows[0]["Port"].ToString();
            tbAccount.Text = dt.Rows[0]["Account"].ToString();
            pbPassword.Password = dt.Rows[0]["Password"].ToString();
            tbDescription.Text = dt.Rows[0]["Description"].ToString();
        }

        private void btSave_Click(object sender, RoutedEventArgs e)
        {
            string strAliasName = tbAliasName.Text.Trim();
            // Only the alias is required; IP, port and account may be empty.
            if (strAliasName.Length == 0)
            {
                if (main.htCurrentMutiMsg.Contains("M24")) MessageBox.Show(main.htCurrentMutiMsg["M24"].ToString());
                else MessageBox.Show("Please fill out all the fields.");
                return;
            }

            string sqlCMD = string.Empty;
            if (deviceID.Length > 0)
            {
                // The row may have been removed since this window opened.
                sqlCMD += " select DeviceID from c_device where DeviceID=@DeviceID ";
                if (API.DB.SelectDB(sqlCMD, new ListDictionary { { "DeviceID", deviceID } }).Rows.Count == 0)
                {
                    ShowNotExist();
                    Close();
                    return;
                }
            }

            // IP and Port are trimmed and the alias was trimmed above; account, password and
            // description are saved as typed. Port is passed as text with no numeric check here.
            ListDictionary DBPar = new ListDictionary
                {
                    { "AliasName", strAliasName },
                    { "Description", tbDescription.Text },
                    { "IP", tbIP.Text.Trim() },
                    { "Port", tbPort.Text.Trim() },
                    { "Account", tbAccount.Text },
                    { "Password", pbPassword.Password }
                };

            sqlCMD = string.Empty;
            if (deviceID.Length == 0)
            {
                sqlCMD += " insert into c_device set ";
                sqlCMD += " AliasName=@AliasName, Description=@Description, IP=@IP, ";
                sqlCMD += " Port=@Port, Account=@Account, Password=@Password ";
                sqlCMD += " on DUPLICATE key update ";
                sqlCMD += " AliasName=@AliasName, Description=@Description, IP=@IP, ";
                sqlCMD += " Port=@Port, Account=@Account, Password=@Password; ";
            }
            else
            {
                DBPar.Add("DeviceID", deviceID);
                sqlCMD += " update c_device set ";
                sqlCMD += " AliasName=@AliasName, Description=@Description, IP=@IP, ";
                sqlCMD += " Port=@Port, Account=@Account, Password=@Password ";
                sqlCMD += " where DeviceID=@DeviceID; ";
            }

            // When UpdateDB reports failure, nothing is refreshed and the window stays open for
            // another try.
            if (API.DB.UpdateDB(sqlCMD, DBPar))
            {
                // Set before LoadDevInfo reloads the main window's device list.
                main.DeviceAddModify = true;
                main.LoadDevInfo();
                Close();
            }
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Uses the M43 text when the main window has it, and a fixed English message otherwise.
        /// </summary>
        private void ShowNotExist()
        {
            if (main.htCurrentMutiMsg.Contains("M43")) MessageBox.Show(main.htCurrentMutiMsg["M43"].ToString());
            else MessageBox.Show("This data is not exist from the database");
        }
    }
}

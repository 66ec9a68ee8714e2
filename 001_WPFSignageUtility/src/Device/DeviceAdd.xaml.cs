using System.Collections.Specialized;
using System.Data;
using System.Windows;
using MessageBox = System.Windows.MessageBox;

namespace WPF_SignageUtility.Device
{
    /// <summary>
    /// Adds one device. An existing AliasName is overwritten, as in the batch import.
    /// </summary>
    public partial class DeviceAdd : Window
    {
        private MainWindow main;

        public DeviceAdd(MainWindow main)
        {
            InitializeComponent();
            this.main = main;

            DataTable dtDefault = CommonFunction.LoadDefaultSetting("Device");
            if (dtDefault.Rows.Count > 0)
            {
                tbAliasName.Text = dtDefault.Rows[0]["AliasName"].ToString();
                tbIP.Text = dtDefault.Rows[0]["IP"].ToString();
                tbPort.Text = dtDefault.Rows[0]["Port"].ToString();
                tbAccount.Text = dtDefault.Rows[0]["Account"].ToString();
                pbPassword.Password = dtDefault.Rows[0]["Password"].ToString();
            }
        }

        private void btSave_Click(object sender, RoutedEventArgs e)
        {
            string strAliasName = tbAliasName.Text.Trim();
            if (strAliasName.Length == 0)
            {
                if (main.htCurrentMutiMsg.Contains("M24")) MessageBox.Show(main.htCurrentMutiMsg["M24"].ToString());
                else MessageBox.Show("Please fill out all the fields.");
                return;
            }

            ListDictionary DBPar = new ListDictionary
                {
                    { "AliasName", strAliasName },
                    { "Description", tbDescription.Text },
                    { "IP", tbIP.Text.Trim() },
                    { "Port", tbPort.Text.Trim() },
                    { "Account", tbAccount.Text },
                    { "Password", pbPassword.Password }
                };

            string sqlCMD = string.Empty;
            sqlCMD += " insert into c_device set ";
            sqlCMD += " AliasName=@AliasName, Description=@Description, IP=@IP, ";
            sqlCMD += " Port=@Port, Account=@Account, Password=@Password ";
            sqlCMD += " on DUPLICATE key update ";
            sqlCMD += " AliasName=@AliasName, Description=@Description, IP=@IP, ";
            sqlCMD += " Port=@Port, Account=@Account, Password=@Password; ";

            if (API.DB.UpdateDB(sqlCMD, DBPar))
            {
                main.DeviceAddModify = true;
                main.LoadDevInfo();
                Close();
            }
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Windows;
using WPF_SignageUtility.API;
using WPF_SignageUtility.util;

namespace WPF_SignageUtility
{
    /// <summary>
    /// System tab: licence list, profile (UUID) and language, plus the silent default-setting rows
    /// of the current profile.
    /// </summary>
    public partial class MainWindow : Window
    {
        #region license

        /// <summary>
        /// The MAC sent with a registration: every up Ethernet/Wi-Fi adapter, concatenated.
        /// </summary>
        private string getUserMAC()
        {
            return HttpAPI.GetMacAddress();
        }

        /// <summary>
        /// Rebuilds dtLK from the [License] lines of System.ini and writes the licensed total to
        /// lbLincense. Only activations that the licence component reports as valid are listed and
        /// counted. The label always holds an integer string ("0" when there is nothing), because
        /// SurplusLK parses it.
        /// </summary>
        private void UpdateDgLK()
        {
            dtLK = new DataTable();
            dtLK.Columns.Add("Key", typeof(string));

            int nLicense = 0;
            ArrayList alActivation = CommonFunction.TxtToArraylist(CommonFunction.GetProgramPos("System.ini"), "[License]", "[EndLicense]");
            for (int i = 0; i < alActivation.Count; i++)
            {
                ActivationInfoResult info = LicenseHelper.GetActivationInfoByActivationKey(alActivation[i].ToString());
                if (info.Success)
                {
                    DataRow dr = dtLK.NewRow();
                    dr["Key"] = info.Key;
                    dtLK.Rows.Add(dr);
                    nLicense += int.Parse(info.ChannelNumber);
                }
            }

            dgLK.DataContext = dtLK;
            lbLincense.Content = nLicense.ToString();
        }

        /// <summary>
        /// Loads an activation file into tbLKActivation; the offline button registers it. A
        /// cancelled dialog does nothing.
        /// </summary>
        private void btLKImport_Click(object sender, RoutedEventArgs e)
        {
            string _path = CommonFunction.GetOpenFileDialog(".txt", "Activation Files (*.txt)|*.txt|All Files (*.*)|*.*");

            if (_path.Length > 0)
            {
                string strActivation = string.Empty;

                try
                {
                    strActivation = File.ReadAllText(_path).Trim();
                }
                catch (Exception)
                {
                    strActivation = string.Empty;
                }

                if (strActivation.Length > 0)
                {
                    tbLKActivation.Text = strActivation;
                }
                else
                {
                    if (htCurrentMutiMsg.Contains("M28"))
                        MessageBox.Show(htCurrentMutiMsg["M28"].ToString());
                    else
                        MessageBox.Show("Failed to import the activation file.");
                }
            }
        }

        #endregion

        #region Profile

        /// <summary>
        /// Puts a new UUID into tbUUID. Nothing is saved until Apply.
        /// </summary>
        private void btUUIDCreate_Click(object sender, RoutedEventArgs e)
        {
            tbUUID.Text = Guid.NewGuid().ToString();
            UUIDType = "Create";
        }

        /// <summary>
        /// Reads the first line of the [UUID] ... [EndUUID] section of a profile file into tbUUID.
        /// Nothing is saved until Apply.
        /// </summary>
        private void btUUIDImport_Click(object sender, RoutedEventArgs e)
        {
            string _path = CommonFunction.GetOpenFileDialog(".ini", "Profile Files (*.ini)|*.ini|All Files (*.*)|*.*");

            if (_path.Length > 0)
            {
                ArrayList alUUID = new ArrayList();

                if (File.Exists(_path))
                    alUUID = CommonFunction.TxtToArraylist(_path, "[UUID]", "[EndUUID]");

                if (alUUID.Count > 0 && alUUID[0].ToString().Trim().Length > 0)
                {
                    tbUUID.Text = alUUID[0].ToString().Trim();
                    UUIDType = "Import";
                }
                else
                {
                    if (htCurrentMutiMsg.Contains("M29"))
                        MessageBox.Show(htCurrentMutiMsg["M29"].ToString());
                    else
                        MessageBox.Show("Invalid profile file format");
                }
            }
        }

        /// <summary>
        /// Makes the UUID in tbUUID the current profile: after M19 and M40/M44 are confirmed, it is
        /// written to System.ini [UUID] and c_uuid, its default rows are created and the data is
        /// reloaded. UUIDType only records where the pending UUID came from and does not change
        /// what is applied.
        /// </summary>
        private void btUUIDApply_Click(object sender, RoutedEventArgs e)
        {
            string sUUID = tbUUID.Text.Trim();

            if (sUUID.Length == 0)
                return;

            string ShowMsg = string.Empty;
            if (htCurrentMutiMsg.Contains("M19"))
                ShowMsg = htCurrentMutiMsg["M19"].ToString();
            else
                ShowMsg = "Changing Profile or Database will delete all the running tasks. Click \"Yes\" to confirm this change.";

            if (!MessageBox.Show(ShowMsg, "", MessageBoxButton.YesNo).Equals(MessageBoxResult.Yes))
                return;

            if (CommonFunction.bUUIDExist(ConnInfo, sUUID))
            {
                if (htCurrentMutiMsg.Contains("M44"))
                    ShowMsg = htCurrentMutiMsg["M44"].ToString();
                else
                    ShowMsg = "The Profile already exists in This database. Do you want to Replace?";
            }
            else
            {
                if (htCurrentMutiMsg.Contains("M40"))
                    ShowMsg = htCurrentMutiMsg["M40"].ToString();
                else
                    ShowMsg = "This Profile doesn't exist in the database. Do you want to Add?";
            }

            if (!MessageBox.Show(ShowMsg, "", MessageBoxButton.YesNo).Equals(MessageBoxResult.Yes))
                return;

            string SystemIni = CommonFunction.GetProgramPos("System.ini");
            CommonFunction.TxtRemoveDiv(SystemIni, "[UUID]", "[EndUUID]");
            CommonFunction.TxtCreateNode(SystemIni, "[UUID]", "[EndUUID]");
            CommonFunction.TxtCreateValue(SystemIni, "[UUID]", "[EndUUID]", sUUID);
            CommonFunction.SaveDBUUID(sUUID);
            CurrentUUID = sUUID;

            vInitialDefaultSettings();
            ReloadDB("DB");
        }

        #endregion

        #region MutiLang

        /// <summary>
        /// Fills cbMutiLang with the base names of MutiLang\*.ini and selects the saved language,
        /// or English when none is saved or its file is gone.
        /// </summary>
        private void LoadMutiLangList()
        {
            cbMutiLang.Items.Clear();

            string LangPath = CommonFunction.GetProgramPos("MutiLang");

            if (Directory.Exists(LangPath))
            {
                string[] LangFiles = Directory.GetFiles(LangPath, "*.ini");
                Array.Sort(LangFiles, StringComparer.OrdinalIgnoreCase);

                for (int i = 0; i < LangFiles.Length; i++)
                {
                    cbMutiLang.Items.Add(Path.GetFileNameWithoutExtension(LangFiles[i]));
                }
            }

            string MutiLang = "English";
            DataTable dt = CommonFunction.LoadDefaultSetting("MutiLang");
            if (dt.Rows.Count > 0 && dt.Rows[0]["AliasName"].ToString().Trim().Length > 0)
                MutiLang = dt.Rows[0]["AliasName"].ToString().Trim();

            if (cbMutiLang.Items.Contains(MutiLang))
                cbMutiLang.SelectedItem = MutiLang;
            else if (cbMutiLang.Items.Contains("English"))
                cbMutiLang.SelectedItem = "English";
        }

        /// <summary>
        /// Saves and applies the chosen language on bwLang. The controls stay locked until
        /// bwLang_RunWorkerCompleted.
        /// </summary>
        private void btLangApply_Click(object sender, RoutedEventArgs e)
        {
            string MutiLang = cbMutiLang.Text;

            if (MutiLang.Trim().Length == 0)
                return;

            if (!bwLang.IsBusy)
            {
                btLangApply.IsEnabled = false;
                imgLangLoading.Visibility = Visibility.Visible;
                bwLang.RunWorkerAsync(MutiLang);
            }
        }

        /// <summary>
        /// Runs on a background thread: stores the language in the 'MutiLang' default row of the
        /// current UUID and reloads the DB-side messages. No UI access here.
        /// </summary>
        private void bwLang_DoWork(object sender, DoWorkEventArgs e)
        {
            string MutiLang = (string)e.Argument;

            ListDictionary dbpar = new ListDictionary
                {
                    { "AliasName", MutiLang },
                    { "UUID", CurrentUUID }
                };
            string sqlCMD = string.Empty;
            sqlCMD += " insert into c_defaultsetting set ";
            sqlCMD += " DefaultType='MutiLang', UUID=@UUID, ";
            sqlCMD += " AliasName=@AliasName ";
            sqlCMD += " on DUPLICATE key update ";
            sqlCMD += " AliasName=@AliasName ";
            sqlCMD += " /*Without Msg*/ ";
            DB.UpdateDB(sqlCMD, dbpar);

            WPF_SignageUtility.API.DB.MutiLangForDB();

            e.Result = MutiLang;
        }

        /// <summary>
        /// Raised on the UI thread (bwLang is started from btLangApply_Click). Applies the language
        /// to the window and unlocks the shared controls only when no other worker is busy.
        /// </summary>
        private void bwLang_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                BindCurrentLang((string)e.Result);
                // A language file can name the licence labels: they are recomputed from the licence data.
                UpdateDgLK();
                SurplusLK();
            }
            else
            {
                if (htCurrentMutiMsg.Contains("M32"))
                    MessageBox.Show(htCurrentMutiMsg["M32"].ToString());
                else
                    MessageBox.Show("Failed to save the settings.");
            }

            if (!BwConnStatus.IsBusy && !BwHomeConnStatus.IsBusy && !bwLoading.IsBusy)
            {
                gdDS.IsEnabled = true;
                btLangApply.IsEnabled = true;
                imgLoading.Visibility = Visibility.Hidden;
                imgLangLoading.Visibility = Visibility.Hidden;
            }
        }

        #endregion

        #region DefaultSetting

        /// <summary>
        /// Writes the Device, Group and Bookmark default rows of the current UUID that are missing,
        /// from the default text boxes and without messages. Existing rows are left alone.
        /// </summary>
        private void vInitialDefaultSettings()
        {
            if (CommonFunction.LoadDefaultSetting("Device").Rows.Count == 0)
                UpdateDeviceDefault(false);

            if (CommonFunction.LoadDefaultSetting("Group").Rows.Count == 0)
                UpdateGroupDefault(false);

            if (CommonFunction.LoadDefaultSetting("Bookmark").Rows.Count == 0)
                UpdateBmDefault(false);
        }

        #endregion
    }
}

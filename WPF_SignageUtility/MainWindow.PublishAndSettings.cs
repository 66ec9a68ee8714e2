/*
 * Handles the publishing and settings side of the main window: scheduling a signage task, checking
 * its files, resetting the task form, saving database settings, and keeping the mail recipient
 * list. AddTask checks the layout and time first. It then joins the SQL from SaveTaskMain,
 * SaveTaskBm and SaveTaskChannelFile into one script, with every parameter in one shared
 * ListDictionary, and sends it in a single UpdateDB call. The per-channel helpers read the shared
 * tables dtUpdateFile_1 to dtUpdateFile_8, and only as many of them as SettingChannelCount gives
 * for the layout chosen by GetLayout. Saving database settings runs on bwLoading, whose progress
 * codes 0, 90, 95, 100 and 1 tell the UI thread which step to run.
 */
using Microsoft.Win32;
using MySql.Data.MySqlClient;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using WPF_SignageUtility.API;
using WpfAnimatedGif;
using ICSharpCode.SharpZipLib.Zip;
using System.Security.Cryptography;

namespace WPF_SignageUtility
{
    public partial class MainWindow : Window
    {

        #region Save to List

        #region Save Task

        private string SaveTaskChannelFile(ListDictionary lsParam)
        {
            string strSql = string.Empty;
            string Layout = GetLayout();
            // An empty layout gives 0 channels, so the loop below never runs and only the delete
            // statement is returned.
            int nCount = SettingChannelCount(Layout);
            strSql += " delete from l_task_channel where TaskID=@TaskID and UUID=@UUID; ";
            DataTable dtTag = new DataTable();
            DataView dvUploadFile = new DataView();
            int nDwellTime = 0;
            for (int i = 1; i < nCount + 1; i++)
            {
                // Maps channel number i to its file table. SettingChannelCount returns at most 8,
                // so one of these cases always matches.
                switch (i)
                {
                    case 1: dtTag = dtUpdateFile_1; break;
                    case 2: dtTag = dtUpdateFile_2; break;
                    case 3: dtTag = dtUpdateFile_3; break;
                    case 4: dtTag = dtUpdateFile_4; break;
                    case 5: dtTag = dtUpdateFile_5; break;
                    case 6: dtTag = dtUpdateFile_6; break;
                    case 7: dtTag = dtUpdateFile_7; break;
                    case 8: dtTag = dtUpdateFile_8; break;
                }
                // A table reset to a plain new DataTable has no columns, so channels the user
                // never filled are skipped here.
                if (dtTag.Columns.Contains("PlayerOrder"))
                {
                    dvUploadFile = dtTag.AsDataView();
                    dvUploadFile.Sort = "PlayerOrder Asc";
                    // Copies the sorted view into a new table, so the loop below reads rows in
                    // PlayerOrder order rather than insertion order.
                    dtTag = CommonFunction.DataviewToDatatable(dvUploadFile);
                    if (dtTag.Rows.Count > 0)
                    {
                        for (int j = 0; j < dtTag.Rows.Count; j++)
                        {
                            string strFileParam = "FileName_" + i + "_" + j;
                            lsParam.Add(strFileParam, dtTag.Rows[j]["FileList"].ToString());
                            // Files whose path contains ".avi" get no DwellTime value. The test is
                            // case-sensitive and matches the text anywhere in the path.
                            if (dtTag.Rows[j]["FileList"].ToString().Contains(".avi"))
                            {
                                strSql += " insert into l_task_channel set ";
                                strSql += " TaskID=@TaskID, Channel='" + i + "', Sequence='" + j + "', FileName=@" + strFileParam + ", UUID=@UUID ";
                                strSql += " on DUPLICATE key update ";
                                strSql += " TaskID=@TaskID, Channel='" + i + "', Sequence='" + j + "', FileName=@" + strFileParam + ", UUID=@UUID; ";
                            }
                            else
                            {
                                // The stored dwell time is one more than the grid value: "10" is
                                // written as 11. Int32.Parse throws if the cell is empty or not a
                                // number.
                                nDwellTime = Int32.Parse(dtTag.Rows[j]["DwellTime"].ToString()) + 1;
                                strSql += " insert into l_task_channel set ";
                                strSql += " TaskID=@TaskID, Channel='" + i + "', Sequence='" + j + "', FileName=@" + strFileParam + ", DwellTime=" + nDwellTime + ", UUID=@UUID ";
                                strSql += " on DUPLICATE key update ";
                                strSql += " TaskID=@TaskID, Channel='" + i + "', Sequence='" + j + "', FileName=@" + strFileParam + ", DwellTime=" + nDwellTime + ", UUID=@UUID; ";
                            }
                        }
                    }
                }
            }
            return strSql;
        }

        /// <summary>
        /// 確保上傳的檔案都存在
        /// </summary>
        private bool bCheckUploadFile()
        {
            // Walks the same channels, in the same order, as SaveTaskChannelFile, so it checks
            // exactly the files that would be published.
            string Layout = GetLayout();
            int nCount = SettingChannelCount(Layout);
            DataTable dtTag = new DataTable();
            DataView dvUploadFile = new DataView();
            ArrayList alErrFile = new ArrayList();
            for (int i = 1; i < nCount + 1; i++)
            {
                switch (i)
                {
                    case 1: dtTag = dtUpdateFile_1; break;
                    case 2: dtTag = dtUpdateFile_2; break;
                    case 3: dtTag = dtUpdateFile_3; break;
                    case 4: dtTag = dtUpdateFile_4; break;
                    case 5: dtTag = dtUpdateFile_5; break;
                    case 6: dtTag = dtUpdateFile_6; break;
                    case 7: dtTag = dtUpdateFile_7; break;
                    case 8: dtTag = dtUpdateFile_8; break;
                }
                if (dtTag.Columns.Contains("PlayerOrder"))
                {
                    dvUploadFile = dtTag.AsDataView();
                    dvUploadFile.Sort = "PlayerOrder Asc";
                    dtTag = CommonFunction.DataviewToDatatable(dvUploadFile);
                    if (dtTag.Rows.Count > 0)
                    {
                        for (int j = 0; j < dtTag.Rows.Count; j++)
                        {
                            string pm_file = dtTag.Rows[j]["FileList"].ToString();
                            FileInfo pm_srcfile = new FileInfo(pm_file);
                            if (!pm_srcfile.Exists)
                            {
                                // A file used in several channels or positions is listed only
                                // once.
                                if (!alErrFile.Contains(pm_file))
                                    alErrFile.Add(pm_file);
                            }
                        }
                    }
                }
            }
            // Returns true when at least one file is missing, so callers must treat true as
            // "stop". It returns false when all files exist or no channel has any rows.
            bool OpenFlag = false;
            string ShowMessage = string.Empty;
            if (alErrFile.Count > 0)
            {
                for (int i = 0; i < alErrFile.Count; i++)
                {
                    // Missing paths are listed one per line, followed by the localized "does not
                    // exist" text (M04) or the English fallback.
                    ShowMessage += alErrFile[i].ToString() + "\r\n";
                }
                if (htCurrentMutiMsg.Contains("M04"))
                    ShowMessage += "\r\n" + htCurrentMutiMsg["M04"].ToString();
                else
                    ShowMessage += "\r\nThis file does not exist.";

                string OpenFile = "Task File Out.txt";
                // The report goes to a text file named "Task File Out.txt" through
                // CommonFunction.OpenTxt rather than to a message box.
                CommonFunction.OpenTxt(OpenFile, ShowMessage);
                OpenFlag = true;
            }
            return OpenFlag;
        }

        private string GetLayout()
        {
            // The first checked radio button wins, in the order 4, 1+5, 1+7, 2+4, 1. An empty
            // string means none is checked, which AddTask reports as "choose layout".
            if (rbLayout4.IsChecked == true)
                return "4";
            else if (rbLayout15.IsChecked == true)
                return "1+5";
            else if (rbLayout17.IsChecked == true)
                return "1+7";
            else if (rbLayout24.IsChecked == true)
                return "2+4";
            else if (rbLayout1.IsChecked == true)
                return "1";
            else
                return "";
        }



        /// <summary>
        /// 返回幾個頻道
        /// </summary>
        private int SettingChannelCount(string Layout)
        {
            int nCount = 0;
            // For the "a+b" layouts the count is the sum: "1+5" and "2+4" give 6, and "1+7" gives
            // 8. Any other text, including "", gives 0.
            switch (Layout)
            {
                case "4": nCount = 4; break;
                case "1+5": nCount = 6; break;
                case "1+7": nCount = 8; break;
                case "2+4": nCount = 6; break;
                case "1": nCount = 1; break;
            }
            return nCount;
        }

        private string SaveTaskMain()
        {
            // Upserts the task header. Every column value comes from parameters that AddTask adds
            // to lsParam.
            string strSql = string.Empty;
            strSql += " insert into r_task set ";
            strSql += " TaskID=@TaskID, TaskName=@TaskName, Layout=@Layout, ExecuteTime=@ExecuteTime, Status=@Status, UUID=@UUID ";
            strSql += " on DUPLICATE key update ";
            strSql += " TaskID=@TaskID, TaskName=@TaskName, Layout=@Layout, ExecuteTime=@ExecuteTime, Status=@Status, UUID=@UUID; ";
            return strSql;
        }

        #endregion

        #endregion

        #region Action


        /// <summary>
        /// 變更本task狀態
        /// </summary>
        private void ChangeStatus(string TaskID, string Status)
        {
            string strSql = string.Empty;
            strSql += " update r_task set ";
            strSql += " Status=@Status ";
            strSql += " where TaskID=@TaskID and UUID=@UUID ";
            strSql += " /*Without Msg*/";
            ListDictionary param = new ListDictionary();
            param.Add("TaskID", TaskID);
            param.Add("Status", Status);
            param.Add("UUID", CurrentUUID);
            WPF_SignageUtility.API.DB.UpdateDB(strSql, param);
        }

        /// <summary>
        /// 排程
        /// </summary>
        /// <param name="bResponsMsg">判斷是否要讓他用User看見的結果,false為不要,true為要</param>
        private bool AddTask(string TaskID, bool bResponsMsg)
        {
            // Runs its checks in this order: layout, then publishing time, then target groups
            // (SaveTaskBm), then channel files. The first check that fails shows its message and
            // returns false. The result is true only when UpdateDB reports success.
            string strSql = string.Empty;
            ListDictionary lsParam = new ListDictionary();
            string Layout = GetLayout();
            string Time = string.Empty;

            // Plan is decided by the end user
            if (!string.IsNullOrWhiteSpace(dtpTaskPlan.Text))
                Time = dtpTaskPlan.Value.ToString();

            // Both branches give the fixed "yyyy/MM/dd HH:mm:ss" form. If "plan" is checked with
            // no date, Time stays empty and the time check below fails.
            if (rbSchedulePlan.IsChecked == true && Time != "")
                Time = Convert.ToDateTime(Time).ToString(@"yyyy/MM/dd HH:mm:ss");
            else if (rbScheduleNow.IsChecked == true)
                Time = DateTime.Now.ToString(@"yyyy/MM/dd HH:mm:ss");

            strSql = string.Empty;
            if (!string.IsNullOrEmpty(Layout))
            {
                // Since && binds tighter than ||, this reads (plan checked and a time given) or
                // "now" checked.
                if (rbSchedulePlan.IsChecked == true && Time != "" || rbScheduleNow.IsChecked == true)
                {
                    #region Save Task Main
                    strSql += SaveTaskMain();
                    // lsParam is shared with SaveTaskChannelFile, which adds its FileName
                    // parameters to it. This lets the single UpdateDB call below bind the whole
                    // script.
                    lsParam.Add("TaskID", TaskID);
                    lsParam.Add("TaskName", tbTaskName.Text);
                    lsParam.Add("Layout", Layout);
                    lsParam.Add("ExecuteTime", Time);
                    lsParam.Add("UUID", CurrentUUID);
                    lsParam.Add("Status", "This upload has been scheduled.");

                    #endregion

                    #region Save To Bookmark

                    // An empty result is treated as "no target group chosen", and the task is not
                    // saved.
                    string sqlstring = SaveTaskBm();
                    if (sqlstring != string.Empty)
                    {
                        strSql += sqlstring;
                        sqlstring = string.Empty;

                        #region Save To Session File

                        sqlstring = SaveTaskChannelFile(lsParam);
                        if (sqlstring != string.Empty)
                        {
                            strSql += sqlstring;

                            if (bResponsMsg == false)
                                strSql += "/*Without Msg*/";

                            if (WPF_SignageUtility.API.DB.UpdateDB(strSql, lsParam))
                            {
                                return true;
                            }
                        }
                        else
                        {
                            if (htCurrentMutiMsg.Contains("M09"))
                                MessageBox.Show(htCurrentMutiMsg["M09"].ToString());
                            else
                                MessageBox.Show("Please select at least one group.");
                        }

                        #endregion
                    }
                    else
                    {
                        if (htCurrentMutiMsg.Contains("M10"))
                            MessageBox.Show(htCurrentMutiMsg["M10"].ToString());
                        else
                            MessageBox.Show("Please select the target group.");
                    }
                    #endregion
                }
                else
                {
                    if (htCurrentMutiMsg.Contains("M11"))
                        MessageBox.Show(htCurrentMutiMsg["M11"].ToString());
                    else
                        MessageBox.Show("Please define publishing time.");
                }
            }
            else
            {
                if (htCurrentMutiMsg.Contains("M39"))
                    MessageBox.Show(htCurrentMutiMsg["M39"].ToString());
                else
                    MessageBox.Show("Please choose layout.");
            }
            return false;
        }


        #endregion

        #region DB Function

        private DataTable GetNotFinishTask()
        {
            string strSql = string.Empty;
            // Lists active tasks (Active = 1) of the current UUID, earliest ExecuteTime first.
            strSql += " select TaskID, TaskName, Layout, ExecuteTime, Status from r_task ";
            strSql += " where Active=@Active and UUID=@UUID  order by ExecuteTime asc ";
            ListDictionary param = new ListDictionary();
            param.Add("Active", 1);
            param.Add("UUID", CurrentUUID);
            return WPF_SignageUtility.API.DB.SelectDB(strSql, param);
        }

        private void EmptySignageChoose()
        {
            // Resets the task form in four steps: layout, channel controls, target groups and file
            // tables, then the schedule controls.
            InitialLayoutChoose();
            InitialChChoose();
            InitialBmChoose();
            InitialPlanChoose();
        }

        /// <summary>
        /// 初始化布局选择
        /// </summary>
        private void InitialLayoutChoose()
        {
            rbLayout1.IsChecked = false;
            rbLayout4.IsChecked = false;
            rbLayout15.IsChecked = false;
            rbLayout17.IsChecked = false;
            rbLayout24.IsChecked = false;
        }

        /// <summary>
        /// 初始化频道选择
        /// </summary>
        private void InitialChChoose()
        {
            // Each channel's controls are looked up by name suffix ("epdChannel_1", "rbNone_1",
            // and so on) for channels 1 to epdChCount.
            Expander epdObj = new Expander();
            RadioButton rbObj = new RadioButton();
            ListBox lbObj = new ListBox();
            DataGrid dgObj = new DataGrid();
            DataTable dt = new DataTable();
            for (int i = 1; i < epdChCount + 1; i++)
            {
                epdObj = (Expander)this.FindName("epdChannel_" + i.ToString());
                epdObj.Visibility = Visibility.Hidden;
                epdObj.IsExpanded = false;
                rbObj = (RadioButton)this.FindName("rbNone_" + i.ToString());
                // Each channel goes back to the "None" content type, with its file list cleared
                // and hidden and its grid bound to a new empty table.
                rbObj.IsChecked = true;
                rbObj = (RadioButton)this.FindName("rbVideo_" + i.ToString());
                rbObj.IsChecked = false;
                rbObj = (RadioButton)this.FindName("rbSlideShow_" + i.ToString());
                rbObj.IsChecked = false;
                lbObj = (ListBox)this.FindName("lbAllFiles_" + i.ToString());
                lbObj.Items.Clear();
                dgObj = (DataGrid)this.FindName("dgUpdateFiles_" + i.ToString());
                dgObj.Visibility = Visibility.Hidden;
                lbObj.Visibility = Visibility.Hidden;
                dt = new DataTable();
                dgObj.DataContext = dt;
            }
        }

        /// <summary>
        /// 初始化收件人
        /// </summary>
        private void InitialBmChoose()
        {
            // Initial Job Bookmark
            dtTargetBm = new DataTable();
            dgTargetBm.DataContext = dtTargetBm;
            cbTargetGroup.IsChecked = false;
            // Initial Job Time
            rbScheduleNow.IsChecked = false;
            rbSchedulePlan.IsChecked = false;
            // Besides clearing the schedule choice as InitialPlanChoose does, this also disables
            // the date picker.
            dtpTaskPlan.IsEnabled = false;
            dtpTaskPlan.Text = string.Empty;
            dtTargetBm = new DataTable();
            // The new tables have no columns, so SaveTaskChannelFile and bCheckUploadFile skip
            // every channel until a table is filled again.
            dtUpdateFile_1 = new DataTable();
            dtUpdateFile_2 = new DataTable();
            dtUpdateFile_3 = new DataTable();
            dtUpdateFile_4 = new DataTable();
            dtUpdateFile_5 = new DataTable();
            dtUpdateFile_6 = new DataTable();
            dtUpdateFile_7 = new DataTable();
            dtUpdateFile_8 = new DataTable();
        }

        /// <summary>
        /// 初始化执行时间选择
        /// </summary>
        private void InitialPlanChoose()
        {
            rbScheduleNow.IsChecked = false;
            rbSchedulePlan.IsChecked = false;
            dtpTaskPlan.Text = string.Empty;
        }

        #endregion

        #region Key in DB

        #region Setup_Home



        private void btDBDef_Click(object sender, RoutedEventArgs e)
        {
            string ShowMsg = string.Empty;
            if (htCurrentMutiMsg.Contains("M19"))
                ShowMsg = htCurrentMutiMsg["M19"].ToString();
            else
                ShowMsg = "Changing Profile or Database will delete all the running tasks. Click \"Yes\" to confirm this change.";

            // Only "Yes" goes on. The worker is started only when it is idle, since
            // BackgroundWorker.RunWorkerAsync throws if it is already running.
            MessageBoxResult objMessageBoxResult = MessageBox.Show(ShowMsg, "", MessageBoxButton.YesNo);
            if (objMessageBoxResult.Equals(MessageBoxResult.Yes))
            {
                // Start a new thread to execute the time-consuming method.
                if (!bwLoading.IsBusy)
                {
                    // Start the asynchronous operation.
                    ConnInfo = getConnInfo();
                    // htDBConn holds the values to write to System.ini. Its password goes through
                    // desEncryptBase64, while ConnInfo above is built by getConnInfo for the
                    // connection test.
                    htDBConn = new Hashtable();
                    htDBConn.Add("server", tbDBHostName.Text.Trim());
                    htDBConn.Add("database", tbDBDatabase.Text.Trim());
                    htDBConn.Add("port", tbDBPort.Text.Trim());
                    htDBConn.Add("userid", tbDBAccount.Text.Trim());
                    string pm_pw = CommonFunction.desEncryptBase64(pwDBPW.Password.Trim());
                    htDBConn.Add("password", pm_pw);
                    bwLoading.RunWorkerAsync();
                }
            }
        }

        private void GifLoading()
        {
            string PicPath = CommonFunction.GetProgramPos(@"Image\Loading.gif");
            // One BitmapImage is loaded from the program folder and shared by the four loading
            // indicators.
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.UriSource = new Uri(PicPath);
            image.EndInit();
            ImageBehavior.SetAnimatedSource(imgLoading, image);
            ImageBehavior.SetAnimatedSource(imgHomeLoading, image);
            ImageBehavior.SetAnimatedSource(imgDevLoading, image);
            ImageBehavior.SetAnimatedSource(imgLangLoading, image);
        }

        private void vTaskGifLoading()
        {
            string PicPath = CommonFunction.GetProgramPos(@"Image\Loading.gif");
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.UriSource = new Uri(PicPath);
            image.EndInit();
            // Task loading images are numbered 1 to epdTotalTask, and names that do not resolve to
            // a control are skipped.
            for (int i = 1; i < epdTotalTask + 1; i++)
            {
                Image objImg = (Image)this.FindName("imgDelLoading_" + i.ToString());
                if (objImg != null)
                    ImageBehavior.SetAnimatedSource(objImg, image);

            }
        }

        #endregion

        void bwLoading_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Runs on the UI thread. Progress values are used as step codes: 0 locks the settings
            // UI, 90 and 95 reload settings and data, 100 unlocks, and 1 shuts the application
            // down.
            if (e.ProgressPercentage == 0)
            {
                gdDS.IsEnabled = false;
                btLangApply.IsEnabled = false;
                imgLoading.Visibility = Visibility.Visible;
                imgLangLoading.Visibility = Visibility.Visible;
            }
            else if (e.ProgressPercentage == 90)
            {
                vInitialDefaultSettings();
            }
            else if (e.ProgressPercentage == 95)
            {
                ReloadDB("DB");
            }
            else if (e.ProgressPercentage == 100)
            {
                // The UI is unlocked only when both connection-status workers are idle as well.
                // When the saved settings connect, a completion message is shown.
                if (!BwConnStatus.IsBusy && !BwHomeConnStatus.IsBusy)
                {
                    gdDS.IsEnabled = true;
                    btLangApply.IsEnabled = true;
                    imgLoading.Visibility = Visibility.Hidden;
                    imgLangLoading.Visibility = Visibility.Hidden;

                    if (WPF_SignageUtility.API.DB.DBCanWork(ConnInfo))
                    {
                        if (htCurrentMutiMsg.Contains("M31"))
                            MessageBox.Show(htCurrentMutiMsg["M31"].ToString());
                        else
                            MessageBox.Show("Update is complete.");
                    }
                }
            }
            else if (e.ProgressPercentage == 1)
            {
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Tests the entered connection first. The settings are written and reloaded only when the
        /// test succeeds and System.ini exists.
        /// </summary>
        void bwLoading_DoWork(object sender, DoWorkEventArgs e)
        {
            bwLoading.ReportProgress(0);
            if (WPF_SignageUtility.API.DB.DBCanWork(ConnInfo))
            {
                string executableLocation = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                string systemIniPath = Path.Combine(executableLocation, @"System.ini");
                FileInfo systemIniFile = new FileInfo(systemIniPath);
                if (systemIniFile.Exists)
                {
                    // Writes htDBConn between the "[MariaDBSetup]" and "[EndMariaDBSetup]" markers
                    // of System.ini. The DB helpers then reload the connection from it, and the
                    // UUID and the language texts are saved and loaded again.
                    CommonFunction.HashtableToTxt(systemIniPath, "[MariaDBSetup]", "[EndMariaDBSetup]", htDBConn);

                    WPF_SignageUtility.API.DB.DBConnInfo();
                    CommonFunction.SaveDBUUID(CurrentUUID);

                    WPF_SignageUtility.API.DB.MutiLangForDB();
                    // Reports 90 and then 95, so the UI thread reloads the default settings before
                    // ReloadDB("DB") reloads the data.
                    bwLoading.ReportProgress(90);
                    bwLoading.ReportProgress(95);
                }
                else
                {
                    if (htCurrentMutiMsg.Contains("M50"))
                        MessageBox.Show(systemIniPath + "  " + htCurrentMutiMsg["M50"].ToString());
                    else
                        MessageBox.Show(systemIniPath + " This file does not exist.");
                    // When System.ini is missing, code 1 is queued and the application shuts down.
                    // The 100 report below is still sent after it.
                    bwLoading.ReportProgress(1);
                }
            }
            else
            {
                if (htCurrentMutiMsg.Contains("M20"))
                    MessageBox.Show(htCurrentMutiMsg["M20"].ToString());
                else
                    MessageBox.Show("Invalid Database settings.");
            }
            bwLoading.ReportProgress(100);
        }

        private string getConnInfo()
        {
            // Only fields that are not empty add a "key=value; " pair, and the charset is always
            // added. For example, host "db1" and port "3306" alone give "server=db1; port=3306;
            // Charset = utf8;".
            string conn = string.Empty;
            if (tbDBHostName.Text.Trim().Length > 0)
                conn = conn + "server=" + tbDBHostName.Text.Trim() + @"; ";
            if (tbDBDatabase.Text.Trim().Length > 0)
                conn = conn + "database=" + tbDBDatabase.Text.Trim() + @"; ";
            if (tbDBPort.Text.Trim().Length > 0)
                conn = conn + "port=" + tbDBPort.Text.Trim() + @"; ";
            if (tbDBAccount.Text.Trim().Length > 0)
                conn = conn + "userid=" + tbDBAccount.Text.Trim() + @"; ";
            if (pwDBPW.Password.Trim().Length > 0)
            {
                // The password box text goes through desDecryptBase64 before it is added to the
                // connection string.
                string pm_pw = CommonFunction.desDecryptBase64(pwDBPW.Password.Trim());
                conn = conn + "password=" + pm_pw + @"; ";
            }
            conn = conn + "Charset = utf8;";
            return conn;
        }

        private void btDBInitial_Click(object sender, RoutedEventArgs e)
        {
            // Fills the fields again from System.ini, which replaces any unsaved edits.
            ReadDBInfo();
        }

        /// <summary>
        /// the datas below need to load after DB info in imported and db status has been checked
        /// </summary>
        /// <param name="ChangeFunction"></param>
        private void ReloadDB(string ChangeFunction)
        {
            DataTable objT;
            if (ChangeFunction == "DB")
            {
                // With "DB", the connection and language texts are reloaded and the home, device,
                // group and bookmark lists are refreshed. Any other value reloads only the
                // defaults, mail settings and task view below.
                WPF_SignageUtility.API.DB.DBConnInfo();
                WPF_SignageUtility.API.DB.MutiLangForDB();
                LoadHomeInfo();
                LoadDevInfo();
                LoadGroupInfo();
                LoadBmInfo();
            }
            //DefaultSetting
            objT = CommonFunction.LoadDefaultSetting("Device");
            if (objT.Rows.Count > 0)
            {
                TbDefAn.Text = objT.Rows[0]["AliasName"].ToString();
                TbDefIP.Text = objT.Rows[0]["IP"].ToString();
                TbDefPort.Text = objT.Rows[0]["Port"].ToString();
                TbDefAccount.Text = objT.Rows[0]["Account"].ToString();
                TbDefPw.Text = objT.Rows[0]["Password"].ToString();
            }

            objT = CommonFunction.LoadDefaultSetting("Group");
            if (objT.Rows.Count > 0)
            {
                TbDefGroupName.Text = objT.Rows[0]["GroupName"].ToString();
            }

            objT = CommonFunction.LoadDefaultSetting("Bookmark");
            if (objT.Rows.Count > 0)
            {
                TbDefBmName.Text = objT.Rows[0]["BookmarkName"].ToString();
            }
            MailDefaultSetting();
            MailDefaultGroup();
            HideExpander();

            //Signage
            TaskExpanderHide();
            HideExpContent();
            objT = CommonFunction.LoadDefaultSetting("Signage");
            //預設taskname
            tbTaskName.Text = DateTime.Now.ToString("yyyyMMddHHmmss") + "_Task";
            if (objT.Rows.Count == 1)
            {
                WorkingflowFolder = objT.Rows[0]["WorkingFlow"].ToString();
                tbWorkingFlow.Text = WorkingflowFolder;
                TaskNameDefault = objT.Rows[0]["TaskName"].ToString();
                tbTaskName.Text = DateTime.Now.ToString("yyyyMMddHHmmss") + "_" + TaskNameDefault;
            }

            // The task worker list is cleared before loadTask fills it again.
            alTaskDoWork = new ArrayList();
            loadTask();
            SurplusLK();
        }

        private void ReadDBInfo()
        {
            string executableLocation = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string systemIniPath = Path.Combine(executableLocation, @"System.ini");
            // Reads the "[MariaDBSetup]" section into a hashtable. A key that is missing leaves
            // its field unchanged.
            Hashtable ht = CommonFunction.TxtToHashtable(systemIniPath, "[MariaDBSetup]", "[EndMariaDBSetup]");
            if (ht.Contains("server")) tbDBHostName.Text = ht["server"].ToString();
            if (ht.Contains("database")) tbDBDatabase.Text = ht["database"].ToString();
            if (ht.Contains("userid")) tbDBAccount.Text = ht["userid"].ToString();
            if (ht.Contains("password"))
            {
                // The stored password goes through desDecryptBase64 before it is put into the
                // password box.
                string pw = CommonFunction.desDecryptBase64(ht["password"].ToString());
                pwDBPW.Password = pw;
            }
            if (ht.Contains("port")) tbDBPort.Text = ht["port"].ToString();
        }

        #endregion

        #region Mail
        private void btMailGroup_Click(object sender, RoutedEventArgs e)
        {
            AddMailGroup();
        }

        private void AddMailGroup()
        {
            string Display = string.Empty;
            if (tbMailName.Text.Trim().Length > 0)
            {
                if (Regex.IsMatch(tbMail.Text, @"^[a-zA-Z][\w\.-]*[a-zA-Z0-9]@[a-zA-Z0-9][\w\.-]*[a-zA-Z0-9]\.[a-zA-Z][a-zA-Z\.]*[a-zA-Z]$"))
                {
                    // htMail is keyed by address, so the same address with another name is
                    // refused. The comparison is an exact string match.
                    if (!htMail.Contains(tbMail.Text))
                    {
                        htMail.Add(tbMail.Text, tbMailName.Text);
                        // Entries are shown as "Name: address", the format the double-click
                        // handler parses to find the address.
                        Display = tbMailName.Text + ": " + tbMail.Text;
                        lbxMailGroup.Items.Add(Display);
                    }
                    else
                    {
                        if (htCurrentMutiMsg.Contains("M21"))
                            MessageBox.Show(htCurrentMutiMsg["M21"].ToString());
                        else
                            MessageBox.Show("This email address already exits.");
                    }
                }
                else
                {
                    if (htCurrentMutiMsg.Contains("M22"))
                        MessageBox.Show(htCurrentMutiMsg["M22"].ToString());
                    else
                        MessageBox.Show("Please input a valid email address.");
                    tbMail.Select(0, tbMail.Text.Length);
                    tbMail.Focus();
                }
            }
            else
            {
                if (htCurrentMutiMsg.Contains("M23"))
                    MessageBox.Show(htCurrentMutiMsg["M23"].ToString());
                else
                    MessageBox.Show("Please input the recipient's name.");
                tbMailName.Select(0, tbMailName.Text.Length);
                tbMailName.Focus();
            }
        }

        private void lbxMailGroup_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ListBox lbx = (ListBox)sender;
            if (lbx.Items.Count > 0 && lbx.SelectedValue != null)
            {
                // Takes the text after the last colon, skipping the colon and the following space.
                // For "Name: addr", LastIndexOf gives 4, so the address starts at index 6 and runs
                // to the end.
                string sMailAddr = lbx.SelectedValue.ToString().Substring(lbx.SelectedValue.ToString().LastIndexOf(":") + 2, lbx.SelectedValue.ToString().Length - (lbx.SelectedValue.ToString().LastIndexOf(":") + 2));
                htMail.Remove(sMailAddr);
                ListDictionary lsParam = new ListDictionary { { "Mail", sMailAddr }, { "UUID", CurrentUUID } };
                // The recipient is removed from the dictionary, the database and the list
                // together, so the three stay in step.
                WPF_SignageUtility.API.DB.UpdateDB(" delete from c_mailgroup where Mail=@Mail and UUID=@UUID ", lsParam);
                lbx.Items.RemoveAt(lbx.SelectedIndex);
            }
        }

        private void btMailSetup_Click(object sender, RoutedEventArgs e)
        {
            ListDictionary lsParam = new ListDictionary();
            // The SMTP host is stored in the AliasName column of the "Mail" default-setting row.
            lsParam.Add("Host", tbSMTP.Text);
            lsParam.Add("Port", tbSMTPPort.Text);
            // If neither SSL button is checked, MailSSL is saved as 0, as for the false button.
            if (rbSSLTrue.IsChecked == true)
                lsParam.Add("MailSSL", 1);
            else
                lsParam.Add("MailSSL", 0);
            lsParam.Add("Account", tbMailAccount.Text);
            lsParam.Add("Password", pwMailPW.Password);
            lsParam.Add("UUID", CurrentUUID);
            string strSql = string.Empty;
            strSql += " insert into c_defaultsetting set ";
            strSql += " DefaultType='Mail', UUID=@UUID, ";
            strSql += " AliasName=@Host, Port=@Port, Account=@Account, Password=@Password, MailSSL=@MailSSL ";
            strSql += " on DUPLICATE key update ";
            strSql += " AliasName=@Host, Port=@Port, Account=@Account, Password=@Password, MailSSL=@MailSSL ; ";

            int nMail = 0;
            // Each recipient gets numbered parameters (MailName0 and MailAddr0, then MailName1,
            // and so on) so all upserts fit in one script. Recipients that are no longer in htMail
            // are not deleted here.
            foreach (string key in htMail.Keys)
            {
                lsParam.Add("MailName" + nMail, htMail[key].ToString());
                lsParam.Add("MailAddr" + nMail, key);
                strSql += " insert into c_mailgroup set ";
                strSql += " Name=@MailName" + nMail + ", Mail=@MailAddr" + nMail + ", UUID=@UUID ";
                strSql += " on DUPLICATE key update ";
                strSql += " Name=@MailName" + nMail + ", Mail=@MailAddr" + nMail + ", UUID=@UUID; ";
                nMail++;
            }
            WPF_SignageUtility.API.DB.UpdateDB(strSql, lsParam);
        }

        private void btMailTest_Click(object sender, RoutedEventArgs e)
        {
            SendTestMail();
        }

        private void btMailUnlock_Click(object sender, RoutedEventArgs e)
        {
            MailUnlock();
        }
        #endregion


    }
}

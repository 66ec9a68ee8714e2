/*
 * Keeps one external program running and restarts it when it disappears or stops responding. The
 * constructor hides the window, then builds a MariaDB/MySQL connection string from System.ini and
 * loads the built-in message table. It then looks up the language setting in the database to
 * relabel controls from a language ini file. After that it records the watched program's
 * executable path, starts a 5-second check timer and shows a tray icon. Order matters: SelectDB
 * needs MariaDbInfo from DBConnInfo, and its error path reads "M33" from htCurrentMutiMsg.
 * Minimizing or closing only hides the window; the tray icon brings it back.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using MySql.Data.MySqlClient;

namespace WPF_WatchDog
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Tray icon, created once in vNotifyIcon; double-clicking it restores the hidden window.
        /// </summary>
        private System.Windows.Forms.NotifyIcon nfiWD;
        private string sProgramName = string.Empty;
        /// <summary>
        /// Message table keyed by codes such as "M33". It starts as DefaultMsg and is replaced by a
        /// language file's [Display] section when one is found.
        /// </summary>
        private Hashtable htCurrentMutiMsg = new Hashtable();
        private DispatcherTimer dtExecutionTimer = new DispatcherTimer();
        /// <summary>
        /// Full executable path of the watched program, captured once at startup and used for every
        /// restart.
        /// </summary>
        private string sMainProgramPath = string.Empty;
        /// <summary>
        /// Set to true only when the watched program is not running at startup. It is the one case
        /// in which Window_Closing lets the window actually close.
        /// </summary>
        private bool bClose = false;
        /// <summary>
        /// Connection string built as "key=value; " pairs by DBConnInfo and read by every SelectDB
        /// call.
        /// </summary>
        private string MariaDbInfo = string.Empty;

        public MainWindow()
        {
            InitializeComponent();
            Hide();
            WindowState = WindowState.Normal;
            // Must run before LoadDefaultSetting, because SelectDB opens its connection from
            // MariaDbInfo.
            DBConnInfo();
            // Filled before any query so that a failing SelectDB can still show message "M33".
            htCurrentMutiMsg = DefaultMsg();

            // If the query fails, the table has no columns and no rows, so the language step is
            // skipped. If the query returns no rows, LoadDefaultSetting adds a blank row. Its
            // empty AliasName makes BindCurrentLang look for ".ini" and normally fall back to
            // English.ini.
            DataTable dtLang = LoadDefaultSetting("MutiLang");
            if (dtLang.Rows.Count > 0)
            {
                string aliasName = dtLang.Rows[0]["AliasName"].ToString();
                BindCurrentLang(aliasName);
            }

            // GetProcessesByName matches the process name without the ".exe" extension.
            sProgramName = "Digital Signage Station";
            // The restart path is taken from the running instance, so the watched program must
            // already be running when this window starts. If it is not, the user is told and the
            // window closes for real, with no timer or tray icon started.
            GetProgramPath(sProgramName);
            // Skips the timer and tray icon when GetProgramPath has already closed the window.
            if (bClose)
                return;
            DetectProgram(sProgramName);
            vNotifyIcon();
        }

        /// <summary>
        /// Hooks TimerDetect to the timer and starts checking every 5 seconds. Each call adds
        /// another Tick handler, so it is called once, from the constructor.
        /// </summary>
        private void DetectProgram(string sProgramName)
        {
            dtExecutionTimer.Tick += new EventHandler(TimerDetect);
            dtExecutionTimer.Interval = new TimeSpan(0, 0, 5);
            dtExecutionTimer.Start();
        }

        /// <summary>
        /// Runs on the UI thread through DispatcherTimer, so it can add to lvDetectHistory
        /// directly. With no process of that name, it starts the saved path. If one exists, only
        /// the first match is checked: when it is not responding, it is killed and started again.
        /// Each action is logged with a timestamp.
        /// </summary>
        private void TimerDetect(object sender, EventArgs e)
        {
            Process[] processes = Process.GetProcessesByName(sProgramName);
            int processCount = processes.Length;
            try
            {
                if (processCount < 1)
                {
                    lvDetectHistory.Items.Add(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + " ：   DSS crashd.");
                    // Process.Start can return null when no new process is created; any returned
                    // handle is disposed at once, since it is not kept.
                    Process.Start(sMainProgramPath)?.Dispose();
                    lvDetectHistory.Items.Add(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + " ：   DSS restarted.");
                }
                else if (!processes[0].Responding)
                {
                    lvDetectHistory.Items.Add(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + " ：   DSS crashd.");
                    // Kill requests termination and returns without waiting for the process to
                    // exit before the restart on the next line.
                    processes[0].Kill();
                    Process.Start(sMainProgramPath)?.Dispose();
                    lvDetectHistory.Items.Add(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + " ：   DSS restarted.");
                }
            }
            catch (Exception ex)
            {
                // A failed restart is listed, and the next tick tries again.
                lvDetectHistory.Items.Add(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + " ：   " + ex.Message);
            }
            finally
            {
                // Each tick disposes every Process object it got, whether or not a restart
                // happened or threw.
                foreach (Process process in processes)
                    process.Dispose();
            }
        }

        /// <summary>
        /// Modules[0] is the main module of the first matching process, so its FileName is the full
        /// path of that program's executable. When no process matches, the user is prompted, bClose
        /// is set and Close is called, which Window_Closing then allows.
        /// </summary>
        private void GetProgramPath(string sProgramName)
        {
            Process[] processes = Process.GetProcessesByName(sProgramName);
            if (processes.Length > 0)
            {
                sMainProgramPath = processes[0].Modules[0].FileName;
            }
            else
            {
                MessageBox.Show("Please Open " + sProgramName);
                bClose = true;
                Close();
            }
        }

        /// <summary>
        /// Loads the icon from "Image\WD.ico" beside this executable. Visibility is switched off
        /// while the handler, tooltip and icon are set, then switched on. Each call adds another
        /// double-click handler.
        /// </summary>
        private void vNotifyIcon()
        {
            if (nfiWD == null)
                nfiWD = new System.Windows.Forms.NotifyIcon();
            nfiWD.Visible = false;
            nfiWD.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(nfiWD_DoubleClick);
            nfiWD.Text = "DSS Watch Dog";
            string exeDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string iconPath = Path.Combine(exeDirectory, "Image\\WD.ico");
            nfiWD.Icon = new System.Drawing.Icon(iconPath);
            nfiWD.Visible = true;
        }

        private void nfiWD_DoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // The state is set back to Normal before Show so that a window hidden while minimized
            // reappears at its normal size.
            WindowState = WindowState.Normal;
            Show();
        }

        protected override void OnStateChanged(EventArgs e)
        {
            // Minimizing hides the window entirely, so afterwards it is reached only through the
            // tray icon.
            if (WindowState == WindowState.Minimized)
            {
                Hide();
            }
            base.OnStateChanged(e);
        }

        /// <summary>
        /// The window is always hidden first; the close is cancelled unless bClose is set. The
        /// close button therefore only hides the window, and the timer keeps running.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            Hide();
            if (bClose)
                e.Cancel = false;
            else
                e.Cancel = true;
        }

        /// <summary>
        /// Looks for "MutiLang\&lt;alias&gt;.ini" relative to the current working directory. For
        /// example, alias "English" gives "MutiLang\English.ini". If that file is missing,
        /// English.ini is tried; if both are missing, control texts stay as they are and the
        /// built-in messages are used.
        /// </summary>
        private void BindCurrentLang(string MutiLang)
        {
            string fileName = MutiLang + ".ini";
            string filePath = "MutiLang\\" + fileName;
            FileInfo langFile = new FileInfo(filePath);
            if (langFile.Exists)
            {
                BindMutiLang(filePath);
                htCurrentMutiMsg = BindMutiMsg(filePath);
            }
            else
            {
                fileName = "English.ini";
                filePath = "MutiLang\\" + fileName;
                langFile = new FileInfo(filePath);
                if (langFile.Exists)
                {
                    BindMutiLang(filePath);
                    htCurrentMutiMsg = BindMutiMsg(filePath);
                }
                else
                {
                    htCurrentMutiMsg = DefaultMsg();
                }
            }
        }

        /// <summary>
        /// Joins a file name to the directory of the entry executable, e.g. "System.ini" next to
        /// the running exe.
        /// </summary>
        private string GetProgramPos(string FileName)
        {
            string exeDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            return Path.Combine(exeDirectory, FileName);
        }

        /// <summary>
        /// Reads the [Display] section of the language file and returns a copy of it as the message
        /// table.
        /// </summary>
        private Hashtable BindMutiMsg(string FilePath)
        {
            Hashtable messages = TxtToHashtable(FilePath, "[Display]", "[End Display]");
            return (Hashtable)messages.Clone();
        }

        /// <summary>
        /// Each key in the [Static Element] section names a control found with FindName. A key
        /// equal to the window's own Name sets the title. Types are compared exactly, so a subclass
        /// of one of the listed controls, or a control type not listed, keeps its text. Names with
        /// no matching element are skipped.
        /// </summary>
        private void BindMutiLang(string FilePath)
        {
            Hashtable texts = TxtToHashtable(FilePath, "[Static Element]", "[End Static Element]");
            foreach (string key in texts.Keys)
            {
                object element = this.FindName(key);
                if (element == null)
                    continue;

                string text = texts[key].ToString();
                Type elementType = element.GetType();

                if (this.Name.Equals(key))
                    Title = text;
                else if (elementType == typeof(TabItem))
                    ((TabItem)element).Header = text;
                else if (elementType == typeof(TextBlock))
                    ((TextBlock)element).Text = text;
                else if (elementType == typeof(Button))
                    ((Button)element).Content = text;
                else if (elementType == typeof(GroupBox))
                    ((GroupBox)element).Header = text;
                else if (elementType == typeof(Label))
                    ((Label)element).Content = text;
                else if (elementType == typeof(TextBox))
                    ((TextBox)element).Text = text;
                else if (elementType == typeof(Expander))
                    ((Expander)element).Header = text;
                else if (elementType == typeof(RadioButton))
                    ((RadioButton)element).Content = text;
            }
        }

        /// <summary>
        /// Collects "key = value;" entries between exact begin and end marker lines, with no
        /// trimming of the markers. Any line containing '#' anywhere is skipped whole. The end
        /// check runs before parsing and the begin check after it, so neither marker line is read
        /// as an entry. When a key repeats, the first value wins. A missing file makes the
        /// StreamReader constructor throw.
        /// </summary>
        private Hashtable TxtToHashtable(string FilePath, string begin, string end)
        {
            Hashtable result = new Hashtable();
            bool inSection = false;
            using (StreamReader reader = new StreamReader(FilePath, Encoding.UTF8))
            {
                string line = string.Empty;
                string key = string.Empty;
                string value = string.Empty;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Contains("#"))
                        continue;

                    if (line.Equals(end))
                        inSection = false;

                    if (inSection && line.Contains("="))
                    {
                        key = line.Substring(0, line.IndexOf("=")).Trim();
                        // Each entry reads "key = value;". The value is the text between the
                        // first '=' and the first ';', trimmed, so "lbDetectHis = History;" gives
                        // key "lbDetectHis" and value "History". Anything after the ';' is
                        // ignored; with no ';' after the '=', the value runs to the line's end.
                        int valueEnd = line.IndexOf(";") < line.IndexOf("=") ? line.Length : line.IndexOf(";");
                        value = line.Substring(line.IndexOf("=") + 1, valueEnd - (line.IndexOf("=") + 1)).Trim();
                        if (!result.Contains(key))
                            result.Add(key, value);
                    }

                    if (line.Equals(begin))
                        inSection = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Built-in fallback messages, keyed by "M" and "D" codes. Within this window only "M33" is
        /// read, by SelectDB.
        /// </summary>
        private Hashtable DefaultMsg()
        {
            Hashtable messages = new Hashtable();
            messages.Add("M01", "This file format is not supported.");
            messages.Add("M02", "Because Click Wrong Position. Give You Default Row Index 0");
            messages.Add("M03", "This uploaded file is empty.");
            messages.Add("M04", "This file does not exist.");
            messages.Add("M05", "Are you sure you want to detele?");
            messages.Add("M06", "Please select at least one device.");
            messages.Add("M07", "Invalid IP address format.");
            messages.Add("M08", "The number of tasks exceeds 5.");
            messages.Add("M09", "Please select at least one collection.");
            messages.Add("M10", "Please select the target collection.");
            messages.Add("M11", "Please define publishing time.");
            messages.Add("M12", "Are you sure you want to publish now?");
            messages.Add("M13", "The device screenshot is not available.");
            messages.Add("M14", "Failed to connect to the database. Please make sure the database information in \"System.ini\" is correct.");
            messages.Add("M15", "DSS Watchdog is not working.");
            messages.Add("M16", "Another Digital Signage Station application is already running.");
            messages.Add("M17", "Are you sure you want to quit Digital Signage Station?");
            messages.Add("M18", "License is not enough.");
            messages.Add("M19", "Changing Profile or Database will delete all the running tasks. Click \"Yes\" to confirm this change.");
            messages.Add("M20", "Invalid Database settings.");
            messages.Add("M21", "This email address already exits.");
            messages.Add("M22", "Please input a valid email address.");
            messages.Add("M23", "Please input the recipient's name.");
            messages.Add("M24", "Please fill out all the fields.");
            messages.Add("M25", "This license key already existed.");
            messages.Add("M26", "The MAC address does not match this license key.");
            messages.Add("M27", "The MAC is not Match by License");
            messages.Add("M28", "Failed to import the activation file.");
            messages.Add("M29", "Invalid profile file format");
            messages.Add("M30", "There is no User Profile existing. Please set the profile in System->Profile.");
            messages.Add("M31", " Update is complete.");
            messages.Add("M32", " Failed to save the settings.");
            messages.Add("M33", " Failed to access data from current Database");
            messages.Add("D01", " Connected");
            messages.Add("D02", " Disconnected");
            messages.Add("M34", "Failed to connect to the database.");
            messages.Add("M35", "DB is already Exist, Do You Drop It?");
            messages.Add("D03", "Running");
            messages.Add("M36", "Are you sure you want to change the content folder? The contained files will be lost.");
            messages.Add("M37", "The number of assigned signage channels exceeds 4.");
            messages.Add("M38", "Failed to send the notification email(s).");
            messages.Add("D04", "Quit DSS");
            messages.Add("M40", "This Profile doesn't exist in the database. Do you want to Add?");
            messages.Add("M41", "Failed to connect to the database. Are you want to retry?");
            messages.Add("D05", "Database Connetion");
            messages.Add("M42", "Fail to Connection");
            messages.Add("M43", "This data is not exist from the database");
            messages.Add("M44", "The Profile already exists in This database. Do you want to Replace?");
            messages.Add("M45", "Please set the profile in System->Profile.");
            messages.Add("D06", "Local Connetion");
            messages.Add("M46", "Failed to connect to the network. Are you want to retry?");
            messages.Add("M47", "Sending E-mail successfully.");
            messages.Add("M48", "Fail to send E-mail.");
            messages.Add("M49", "This file is readonly.");
            messages.Add("M50", "Fail to Create \"System.ini\". ");
            return messages;
        }

        /// <summary>
        /// The executable path is wrapped in DirectoryInfo, so Parent is the exe's folder and
        /// Parent.Parent the folder above it. An exe at C:\App\bin\WD.exe reads C:\App\System.ini.
        /// Blank values are dropped. For example, host "db" and port "3306" give "host=db;
        /// port=3306; " in whatever order the Hashtable yields the keys. Only the key spelled
        /// exactly "password" is decrypted first.
        /// </summary>
        private void DBConnInfo()
        {
            DirectoryInfo exeInfo = new DirectoryInfo(Assembly.GetEntryAssembly().Location);
            string iniPath = Path.Combine(exeInfo.Parent.Parent.FullName, "System.ini");
            Hashtable dbSettings = TxtToHashtable(iniPath, "[MariaDBSetup]", "[EndMariaDBSetup]");
            MariaDbInfo = string.Empty;
            foreach (string key in dbSettings.Keys)
            {
                if (dbSettings[key].ToString().Trim().Length == 0)
                    continue;

                if (!key.Equals("password"))
                {
                    MariaDbInfo = MariaDbInfo + key + "=" + dbSettings[key].ToString() + "; ";
                }
                else
                {
                    string password = desDecryptBase64(dbSettings[key].ToString());
                    MariaDbInfo = MariaDbInfo + key + "=" + password + "; ";
                }
            }
        }

        /// <summary>
        /// Decodes the Base64 text and runs it through a DES decryptor; the decrypted bytes are
        /// read as UTF-8. Any failure, such as invalid Base64 or bad padding, returns the input
        /// unchanged, so a password stored in plain text is passed through as is.
        /// </summary>
        private string desDecryptBase64(string encrypt)
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            byte[] key = Encoding.ASCII.GetBytes("<DESKEY>");
            byte[] iv = Encoding.ASCII.GetBytes("<DES_IV>");
            des.Key = key;
            des.IV = iv;
            string result = "";
            try
            {
                byte[] data = Convert.FromBase64String(encrypt);
                using (MemoryStream ms = new MemoryStream())
                using (CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(), CryptoStreamMode.Write))
                {
                    cs.Write(data, 0, data.Length);
                    cs.FlushFinalBlock();
                    result = Encoding.UTF8.GetString(ms.ToArray());
                    return result;
                }
            }
            catch
            {
                result = encrypt;
            }
            return result;
        }

        /// <summary>
        /// Opens a new connection for each call, binds every entry as a string parameter and fills
        /// a fresh table. On any failure, including a null parameter list, it shows message "M33"
        /// and returns whatever the table holds, typically empty with no columns. The connection is
        /// closed in every case.
        /// </summary>
        private DataTable SelectDB(string sql, ListDictionary ltParameter)
        {
            DataTable result = new DataTable();
            MySqlConnection conn = new MySqlConnection(MariaDbInfo);
            try
            {
                conn.Open();
                MySqlDataAdapter adapter = new MySqlDataAdapter(sql, conn);
                foreach (string key in ltParameter.Keys)
                {
                    adapter.SelectCommand.Parameters.Add(new MySqlParameter(key, ltParameter[key].ToString()));
                }
                adapter.Fill(result);
            }
            catch (Exception)
            {
                MessageBox.Show(htCurrentMutiMsg["M33"].ToString());
            }
            finally
            {
                conn.Close();
                conn.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Uses the same section and '#' rules as TxtToHashtable but keeps whole trimmed lines.
        /// Empty lines are skipped, while a line of spaces becomes "". Errors, such as a missing
        /// file, are shown in a message box, and the lines collected so far are returned.
        /// </summary>
        private ArrayList TxtToArraylist(string FilePath, string begin, string end)
        {
            ArrayList result = new ArrayList();
            bool inSection = false;
            try
            {
                using (StreamReader reader = File.OpenText(FilePath))
                {
                    string line = string.Empty;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line.Contains("#"))
                            continue;

                        if (line.Equals(end))
                            inSection = false;

                        if (inSection && !string.IsNullOrEmpty(line))
                            result.Add(line.Replace("\r\n", "").Trim());

                        if (line.Equals(begin))
                            inSection = true;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            return result;
        }

        /// <summary>
        /// Takes the first line of the [UUID] section in the same System.ini that DBConnInfo reads.
        /// </summary>
        private string loadUUID()
        {
            DirectoryInfo exeInfo = new DirectoryInfo(Assembly.GetEntryAssembly().Location);
            string iniPath = Path.Combine(exeInfo.Parent.Parent.FullName, "System.ini");
            string uuid = string.Empty;
            ArrayList lines = TxtToArraylist(iniPath, "[UUID]", "[EndUUID]");
            if (lines.Count > 0)
                uuid = lines[0].ToString();
            else
                Application.Current.Shutdown();
            return uuid;
        }

        /// <summary>
        /// Queries c_defaultsetting for one setting type under this installation's UUID.
        /// </summary>
        private DataTable LoadDefaultSetting(string defaultType)
        {
            string uuid = loadUUID();
            DataTable result = new DataTable();
            string sql = string.Empty;
            sql += " select * ";
            sql += " from c_defaultsetting ";
            sql += " where  DefaultType=@DefaultType and UUID=@UUID ";

            ListDictionary parameters = new ListDictionary();
            parameters.Add("DefaultType", defaultType);
            parameters.Add("UUID", uuid);

            result = SelectDB(sql, parameters);
            // When the query worked but found nothing, one row of empty strings is added so
            // callers can read columns such as AliasName. A failed query has no columns, so it is
            // returned empty.
            if (result.Rows.Count == 0 && result.Columns.Count > 0)
            {
                DataRow row = result.NewRow();
                row["AliasName"] = "";
                row["IP"] = "";
                row["Port"] = "";
                row["Account"] = "";
                row["Password"] = "";
                row["GroupName"] = "";
                row["GroupDescription"] = "";
                row["BookmarkName"] = "";
                row["BookmarkDescription"] = "";
                row["TaskName"] = "";
                row["WorkingFlow"] = "";
                row["MailSSL"] = "";
                result.Rows.Add(row);
            }
            return result;
        }
    }
}

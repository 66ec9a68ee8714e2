/*
 * Main WPF window of the signage utility; the part shown declares the window's shared state and
 * records the window title as a version line in System.ini. The fields are instance state for the
 * whole partial class: DataTables, BackgroundWorker instances, hashtables, array lists, a
 * DispatcherTimer and two lock objects, plus one static profile UUID. The constructor loads the
 * XAML tree and then hooks up events. vSaveVersion reads System.ini line by line, replaces any
 * line containing "Version" with "Version: " plus the current title (appending one if none
 * exists), then rewrites the file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using WPF_SignageUtility.Bookmark;
using WPF_SignageUtility.Device;
using WPF_SignageUtility.Group;
using Xceed.Wpf.Toolkit;
using MessageBox = System.Windows.MessageBox;
using System.IO;
using System.Net.Mail;
using System.Transactions;
using System.ComponentModel;
using System.Windows.Media.Animation;
using MySql.Data.MySqlClient;

namespace WPF_SignageUtility
{
    public partial class MainWindow : Window
    {
        private List<Category> _categories;
        #region Variable Declaration

        public bool DeviceAddModify = false;

        /// <summary>
        /// The profile (System.ini [UUID]) that tasks, mail settings and defaults are stored under.
        /// </summary>
        public static string CurrentUUID = string.Empty;

        private NotifyIcon nfiTaskBar;
        private ContextMenuStrip cmsTaskBar;
        private ToolStripMenuItem tsmTaskBar;

        private bool bCloseTaskBar = false;
        private bool bCloseWD = true;

        private DeviceAdd DevAdd;
        private GroupAdd GroupAdd;
        private BmAdd BmAdd;
        private string[] filePaths;

        /// <summary>
        /// BackgroundWorker runs DoWork on a thread-pool thread; when started from the UI thread,
        /// its ProgressChanged and RunWorkerCompleted handlers run back on the UI thread, so only
        /// those should touch controls.
        /// </summary>
        private BackgroundWorker BW_Exe = new BackgroundWorker();
        private ArrayList FilesPath = new ArrayList();
        private string Workingflow = string.Empty;
        private string IP = string.Empty;
        private string Layout = string.Empty;
        private ArrayList AL_Channel = new ArrayList();
        private Hashtable ht_AllChannelLink = new Hashtable();
        private ArrayList AL_AllFiles = new ArrayList();
        private Hashtable HT_FileController = new Hashtable();
        private int rowcount = 0;
        private System.Windows.Controls.Grid grid = new System.Windows.Controls.Grid();

        public System.Data.DataTable dtDeviceLoad = new System.Data.DataTable();
        private System.Data.DataTable dtGroupLoad = new System.Data.DataTable();
        private System.Data.DataTable dtBmLoad = new System.Data.DataTable();
        private System.Data.DataTable dtHomeLoad = new System.Data.DataTable();
        private System.ComponentModel.BackgroundWorker BwConnStatus = new System.ComponentModel.BackgroundWorker();
        private System.ComponentModel.BackgroundWorker BwDeviceList = new System.ComponentModel.BackgroundWorker();
        private System.ComponentModel.BackgroundWorker BwGroupList = new System.ComponentModel.BackgroundWorker();
        private System.ComponentModel.BackgroundWorker BwHomeConnStatus = new System.ComponentModel.BackgroundWorker();

        private int epdTotalTask = 5;
        private ArrayList alUserDelete = new ArrayList();
        private string WorkingflowFolder = string.Empty;
        private string TaskNameDefault = string.Empty;

        private System.Data.DataTable dtUpdateFile_1 = new System.Data.DataTable();
        private System.Data.DataTable dtUpdateFile_2 = new System.Data.DataTable();
        private System.Data.DataTable dtUpdateFile_3 = new System.Data.DataTable();
        private System.Data.DataTable dtUpdateFile_4 = new System.Data.DataTable();
        private System.Data.DataTable dtUpdateFile_5 = new System.Data.DataTable();
        private System.Data.DataTable dtUpdateFile_6 = new System.Data.DataTable();
        private System.Data.DataTable dtUpdateFile_7 = new System.Data.DataTable();
        private System.Data.DataTable dtUpdateFile_8 = new System.Data.DataTable();
        private string strOldOrder = string.Empty;
        private BackgroundWorker bwFileSwap = new BackgroundWorker();
        private Hashtable htFileSort = new Hashtable();
        private System.Data.DataTable dtTargetBm = new System.Data.DataTable();

        private BackgroundWorker bwTask_1 = new BackgroundWorker();
        private BackgroundWorker bwTask_2 = new BackgroundWorker();
        private BackgroundWorker bwTask_3 = new BackgroundWorker();
        private BackgroundWorker bwTask_4 = new BackgroundWorker();
        private BackgroundWorker bwTask_5 = new BackgroundWorker();

        /// <summary>
        /// A DispatcherTimer created here, on the UI thread during construction, raises Tick on
        /// that same thread, so a long-running Tick handler blocks the window.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _TimerTask = new System.Windows.Threading.DispatcherTimer();

        private ArrayList alTaskDoWork = new ArrayList();
        private System.Collections.Specialized.ListDictionary ltBW = new System.Collections.Specialized.ListDictionary();

        private System.Collections.Specialized.ListDictionary ltTaskCorrespond = new System.Collections.Specialized.ListDictionary();
        private Hashtable htTD = new Hashtable();

        private int iMaxThread = 35;
        private int iCurrentThread = 0;
        private object locker = new object();
        private object lockerTaskDel = new object();
        
        private ArrayList alTaskFail = new ArrayList();
        private System.Collections.Specialized.ListDictionary ltFilePath = new System.Collections.Specialized.ListDictionary();
        private ArrayList alTaskFileOut = new ArrayList();

        private int epdChCount = 8;


        private string ConnInfo = string.Empty;
        private Hashtable htDBConn = new Hashtable();

        private System.ComponentModel.BackgroundWorker bwLoading = new System.ComponentModel.BackgroundWorker();

        private Hashtable htMail = new Hashtable();
        private System.Data.DataTable dtLK = new System.Data.DataTable();
        private string UUIDType = string.Empty;
        private BackgroundWorker bwLang = new BackgroundWorker();
        internal Hashtable htCurrentMutiMsg = new Hashtable();
        #endregion



        #region - 初始換 &應用操作 -
        public MainWindow()
        {
            InitializeComponent();
            // Runs after InitializeComponent because named XAML elements stay null until the
            // markup is loaded; attaching handlers to them earlier would throw a
            // NullReferenceException.
            HookUpEvents();
        }




        /// <summary>
        /// Keeps System.ini's version line in step with the window title. The new content is built
        /// in memory, the reader is closed, and only then is the file written, because
        /// File.WriteAllText on a file still open for reading would throw an IOException. Lines
        /// that do not match are copied unchanged apart from their line ending.
        /// </summary>
        private void vSaveVersion()
        {
            #region 儲存版本資訊
            // For a title of "Signage 1.2", the stored line is "Version: Signage 1.2". Because
            // wnMain.Title is read here, whatever the title is at call time is what gets saved.
            string s_Version = "Version: " + this.wnMain.Title;
            string systemIniPath = CommonFunction.GetProgramPos("System.ini");

            string strReads = string.Empty;
            string strReadsTemp = string.Empty;

            bool hasVersion = false;

            // System.ini must already exist: File.OpenText throws FileNotFoundException otherwise,
            // and this method does not catch it.
            using (System.IO.StreamReader readText = System.IO.File.OpenText(systemIniPath))
            {
                while ((strReadsTemp = readText.ReadLine()) != null)
                {
                    // This is a plain substring test, so any line holding "Version" anywhere, such
                    // as a key "AppVersion=3", is matched and replaced by the version line.
                    // Several matches produce several identical version lines.
                    if (strReadsTemp.Contains("Version"))
                    {
                        hasVersion = true;

                        // An already-current line is kept as it is, so repeated calls with the
                        // same title leave the content unchanged apart from line endings.
                        if (!strReadsTemp.Equals(s_Version))
                            strReadsTemp = s_Version;
                    }

                    // The append check runs while the last line is being processed, because
                    // afterwards the loop has no hook. A non-empty last line is followed by a
                    // blank line and then the version. For example, "A=1" becomes
                    // "A=1\r\n\r\nVersion: X". An empty file never enters the loop, and gets the
                    // version after it.
                    if (readText.EndOfStream && !hasVersion)
                    {
                        if (!string.IsNullOrEmpty(strReadsTemp))
                            strReadsTemp = strReadsTemp + "\r\n\r\n" + s_Version;
                        else
                            strReadsTemp = s_Version;
                    }

                    // Each line is re-terminated with "\r\n", so a file written with "\n" endings
                    // comes back with Windows endings, and the output always ends in a line break.
                    strReads = strReads + strReadsTemp + "\r\n";
                }
            }
            if (strReads.Length == 0)
                strReads = s_Version + "\r\n";
            // Overwrites the whole file. WriteAllText writes UTF-8 without a byte-order mark,
            // which can differ from the file's previous encoding.
            System.IO.File.WriteAllText(systemIniPath, strReads);
            #endregion
        }

        #endregion
    }
}

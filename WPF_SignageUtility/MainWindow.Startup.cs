/*
 * Window start-up for the signage station. Window_Loaded first stops a second running instance. It
 * then reads the connection info and UUID, loads the chosen language into htCurrentMutiMsg, wires
 * the background workers and mouse handlers, starts a five-second task timer and builds the tray
 * icon; it reloads data only if the database answered. Closing the window is cancelled and hides
 * it to the tray unless bCloseTaskBar is set, as it is before the shutdowns here. Tab clicks load
 * device or Home data when it is still empty. Language files fill htCurrentMutiMsg, which message
 * boxes and the tray menu read, with built-in English text as the fallback.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WPF_SignageUtility.API;
using MessageBox = System.Windows.MessageBox;

namespace WPF_SignageUtility
{
    /// <summary>
    /// Start-up, tray icon, closing, tab clicks and the language of the window.
    /// </summary>
    public partial class MainWindow
    {
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // htCurrentMutiMsg is read here before BindCurrentLang runs below; when it has no M16
            // entry, the English sentence is shown.
            if (CommonFunction.bDuplicateOpen(Process.GetCurrentProcess().ProcessName))
            {
                if (htCurrentMutiMsg.Contains("M16")) MessageBox.Show(htCurrentMutiMsg["M16"].ToString());
                else MessageBox.Show("Another Digital Signage Station application is already running.");
                // Set before Shutdown so that Window_Closing lets the close through instead of
                // cancelling it and hiding the window.
                bCloseTaskBar = true;
                Application.Current.Shutdown();
                return;
            }

            // The connection string comes first: loadUUID writes to the database when System.ini
            // has no profile.
            DB.DBConnInfo();
            CurrentUUID = CommonFunction.loadUUID();
            // BindCurrentLang takes the language name from cbMutiLang's text as it stands after
            // LoadMutiLangList.
            LoadMutiLangList();
            BindCurrentLang(cbMutiLang.Text);

            ReadDBInfo();
            ConnInfo = getConnInfo();
            // A failed check only warns; start-up goes on, and bDBWork later decides whether
            // ReloadDB runs.
            bool bDBWork = DB.DBCanWork(ConnInfo);
            if (!bDBWork)
            {
                if (htCurrentMutiMsg.Contains("M14")) MessageBox.Show(htCurrentMutiMsg["M14"].ToString());
                else MessageBox.Show("Failed to connect to the database. Please make sure the database information in \"System.ini\" is correct.");
            }

            // Each handler is attached once, at load; attaching it again would make it run twice
            // per event.
            bwLoading.WorkerReportsProgress = true;
            bwLoading.DoWork += bwLoading_DoWork;
            bwLoading.ProgressChanged += bwLoading_ProgressChanged;
            BwConnStatus.WorkerReportsProgress = true;
            BwConnStatus.DoWork += BwConnStatus_DoWork;
            BwConnStatus.ProgressChanged += BwConnStatus_ProgressChanged;
            BwConnStatus.RunWorkerCompleted += BwConnStatus_RunWorkerCompleted;
            BwHomeConnStatus.WorkerReportsProgress = true;
            BwHomeConnStatus.DoWork += BwHomeConnStatus_DoWork;
            BwHomeConnStatus.ProgressChanged += BwHomeConnStatus_ProgressChanged;
            bwLang.DoWork += bwLang_DoWork;
            bwLang.RunWorkerCompleted += bwLang_RunWorkerCompleted;
            BW_Exe.DoWork += BW_Exe_DoWork;
            BW_Exe.RunWorkerCompleted += BW_Exe_RunWorkerCompleted;

            // Devices, Subgroups and Groups tabs: added once here, not on every tab click.
            // The final true makes the handler run even when the control has already marked the
            // mouse-up event as handled.
            tbkDevUploadSample.AddHandler(UIElement.MouseUpEvent, new MouseButtonEventHandler(TbkDevUploadSample_MouseUpEvent), true);
            tbDeviceBatchPath.AddHandler(UIElement.MouseUpEvent, new MouseButtonEventHandler(TbDeviceBatchPath_MouseUpEvent), true);
            tbkGroupUploadSample.AddHandler(Label.MouseUpEvent, new MouseButtonEventHandler(this.tbkGroupUploadSample_MouseUpEvent), true);
            tbGroupBatchPath.AddHandler(Label.MouseUpEvent, new MouseButtonEventHandler(this.tbGroupBatchPath_MouseUpEvent), true);
            BwDeviceList.WorkerReportsProgress = true;
            BwDeviceList.DoWork += new DoWorkEventHandler(BwDeviceList_DoWork);
            BwDeviceList.ProgressChanged += new ProgressChangedEventHandler(BwDeviceList_ProgressChanged);
            BwDeviceList.RunWorkerCompleted += BwDeviceList_RunWorkerCompleted;
            tbBmUploadSample.AddHandler(UIElement.MouseUpEvent, new MouseButtonEventHandler(tbBmUploadSample_MouseUpEvent), true);
            tbBmBatchPath.AddHandler(UIElement.MouseUpEvent, new MouseButtonEventHandler(tbBmBatchPath_MouseUpEvent), true);
            BwGroupList.WorkerReportsProgress = true;
            BwGroupList.DoWork += BwGroupList_DoWork;
            BwGroupList.ProgressChanged += BwGroupList_ProgressChanged;
            BwGroupList.RunWorkerCompleted += BwGroupList_RunWorkerCompleted;

            // Runs before the loop below, which sets cancellation on the workers that ltBW holds
            // at that point.
            InitialBW();
            // A task deleted while it runs is cancelled (btTaskDel_Clicked).
            foreach (BackgroundWorker bw in ltBW.Values)
                bw.WorkerSupportsCancellation = true;
            GifLoading();
            vTaskGifLoading();
            vSaveVersion();

            // TimeSpan(0, 0, 5) is hours, minutes, seconds, so Timer_Execute runs every five
            // seconds while the window exists, hidden or not.
            _TimerTask.Tick += Timer_Execute;
            _TimerTask.Interval = new TimeSpan(0, 0, 5);
            _TimerTask.Start();

            vNotifyIcon();

            // SurplusLK, at the end of ReloadDB, parses the licence count.
            UpdateDgLK();
            // When the connection check failed, ReloadDB is skipped.
            if (bDBWork)
                ReloadDB("DB");
        }

        private void vNotifyIcon()
        {
            // The tray icon uses Windows Forms types, since WPF has no notify icon of its own; its
            // events arrive with Windows Forms argument types.
            nfiTaskBar = new System.Windows.Forms.NotifyIcon();
            cmsTaskBar = new System.Windows.Forms.ContextMenuStrip();
            tsmTaskBar = new System.Windows.Forms.ToolStripMenuItem();
            if (htCurrentMutiMsg.Contains("D04")) tsmTaskBar.Text = htCurrentMutiMsg["D04"].ToString();
            else tsmTaskBar.Text = "Quit DSS";
            tsmTaskBar.Click += tsmTaskBar_Click;
            cmsTaskBar.Items.Add(tsmTaskBar);
            nfiTaskBar.ContextMenuStrip = cmsTaskBar;
            nfiTaskBar.MouseDoubleClick += nfiTaskBar_DoubleClick;
            nfiTaskBar.Text = "Digital Signage Station";
            // The icon is taken from the entry assembly's executable, so the tray shows the same
            // icon as the program file.
            nfiTaskBar.Icon = System.Drawing.Icon.ExtractAssociatedIcon(Assembly.GetEntryAssembly().Location);
            nfiTaskBar.Visible = true;
        }

        private void nfiTaskBar_DoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Show undoes the Hide from Window_Closing, Normal restores a minimized window, and
            // Activate brings it to the front.
            Show();
            WindowState = WindowState.Normal;
            Activate();
        }

        /// <summary>
        /// Quit from the tray: after M17, the watchdog is ended too (bCloseWD), or it would start
        /// the station again.
        /// </summary>
        private void tsmTaskBar_Click(object sender, EventArgs e)
        {
            string strQuit = string.Empty;
            if (htCurrentMutiMsg.Contains("M17")) strQuit = htCurrentMutiMsg["M17"].ToString();
            else strQuit = "Are you sure you want to quit Digital Signage Station?";

            if (MessageBox.Show(strQuit, "", MessageBoxButton.YesNo).Equals(MessageBoxResult.Yes))
            {
                // Every process named WatchDog is killed, and only when bCloseWD is true.
                if (bCloseWD)
                {
                    foreach (Process watchDog in Process.GetProcessesByName("WatchDog"))
                        watchDog.Kill();
                }
                // The flag must be set before Shutdown, or Window_Closing would cancel the close
                // and the application would keep running.
                bCloseTaskBar = true;
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Closing the window only hides it to the tray; the tray's Quit really closes it.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling keeps the process and tray icon alive; when the flag is set, the icon is
            // disposed instead so it does not remain in the tray after exit.
            if (!bCloseTaskBar)
            {
                e.Cancel = true;
                Hide();
            }
            else if (nfiTaskBar != null)
                nfiTaskBar.Dispose();
        }

        private void TabItem_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (sender == tiDev)
            {
                // Only the first row of the default settings fills the default fields; an empty
                // table leaves them as they are.
                DataTable dtResult = CommonFunction.LoadDefaultSetting("Device");
                if (dtResult.Rows.Count > 0)
                {
                    TbDefAn.Text = dtResult.Rows[0]["AliasName"].ToString();
                    TbDefIP.Text = dtResult.Rows[0]["IP"].ToString();
                    TbDefPort.Text = dtResult.Rows[0]["Port"].ToString();
                    TbDefAccount.Text = dtResult.Rows[0]["Account"].ToString();
                    TbDefPw.Text = dtResult.Rows[0]["Password"].ToString();
                }
                // The device list is loaded on the first click only, while dtDeviceLoad has no
                // rows; later clicks keep what is shown.
                if (dtDeviceLoad.Rows.Count <= 0) LoadDevInfo();
            }
            else if (sender == tiHome)
            {
                // Home data loads when there are no categories yet and the Home worker is not
                // busy, so repeated clicks during a check do not start another load.
                if ((Categories == null || Categories.Count == 0) && !BwHomeConnStatus.IsBusy) LoadHomeInfo();
            }
        }

        private void tiSm_MouseUp(object sender, MouseButtonEventArgs e)
        {
            LoadTargetBm();
        }

        /// <summary>
        /// The previews need the canvases' laid-out size, which they have once the grid is loaded.
        /// </summary>
        private void gdLayout_Loaded(object sender, RoutedEventArgs e)
        {
            DrawLayout1();
            DrawLayout4();
            DrawLayout15();
            DrawLayout17();
            DrawLayout24();
        }

        /// <summary>
        /// The Home tree's counterpart of BwConnStatus_DoWork: checks every device of the tree and
        /// reports 100, where the tree is bound.
        /// </summary>
        private void BwHomeConnStatus_DoWork(object sender, DoWorkEventArgs e)
        {
            // Progress 0 marks the start for BwHomeConnStatus_ProgressChanged; the Detail objects
            // below are changed on the worker thread.
            BwHomeConnStatus.ReportProgress(0);

            foreach (Category category in Categories)
            {
                foreach (SubCategory subCategory in category.SubCategories)
                {
                    foreach (Detail detail in subCategory.Details)
                    {
                        // Devices are checked one after another, so the total time grows with the
                        // number of devices. Status gets the D01 or D02 text in the current
                        // language, while Tip always gets a fixed English word.
                        if (HttpAPI.ConnectStatus(detail.Info))
                        {
                            detail.Status = htCurrentMutiMsg["D01"].ToString();
                            detail.Tip = "Connected";
                        }
                        else
                        {
                            detail.Status = htCurrentMutiMsg["D02"].ToString();
                            detail.Tip = "Disconnected";
                        }
                    }
                }
            }
            BwHomeConnStatus.ReportProgress(100);
        }

        /// <summary>
        /// Loads MutiLang\&lt;lang&gt;.ini, else MutiLang\English.ini, else the built-in English
        /// messages, into htCurrentMutiMsg, and puts the [Static Element] texts on the window.
        /// </summary>
        private void BindCurrentLang(string MutiLang)
        {
            // With German chosen, this looks for MutiLang\German.ini under the program's position;
            // if that is missing, English.ini is tried, and if that is missing too, the built-in
            // messages are used.
            string filePath = CommonFunction.GetProgramPos(@"MutiLang\" + MutiLang + ".ini");
            if (!File.Exists(filePath))
                filePath = CommonFunction.GetProgramPos(@"MutiLang\English.ini");

            if (File.Exists(filePath))
            {
                // Both calls read the same file: BindMutiLang applies the control texts, and
                // BindMutiMsg supplies the messages. Without any file, the control texts stay as
                // they are.
                BindMutiLang(filePath);
                htCurrentMutiMsg = CommonFunction.BindMutiMsg(filePath);
            }
            else
                htCurrentMutiMsg = CommonFunction.DefaultMsg();
        }

        /// <summary>
        /// A key equal to the window's Name sets the title; other keys name controls.
        /// </summary>
        private void BindMutiLang(string FilePath)
        {
            // The keys and texts come only from the lines between the [Static Element] and [End
            // Static Element] markers.
            Hashtable texts = CommonFunction.TxtToHashtable(FilePath, "[Static Element]", "[End Static Element]");
            foreach (string key in texts.Keys)
            {
                // FindName gives null when no element has that name; null matches none of the type
                // tests below, so such a key is ignored unless it equals the window's Name.
                object element = this.FindName(key);
                string text = texts[key].ToString();
                // HeaderedContentControl is tested before ContentControl because it derives from
                // it; in the other order, tabs and group boxes would have their content replaced
                // instead of their header.
                if (this.Name.Equals(key))
                    Title = text;
                else if (element is HeaderedContentControl)
                    ((HeaderedContentControl)element).Header = text;
                else if (element is ContentControl)
                    ((ContentControl)element).Content = text;
                else if (element is TextBlock)
                    ((TextBlock)element).Text = text;
            }
        }
    }
}

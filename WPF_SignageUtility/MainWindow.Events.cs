/*
 * Wires the main window's controls, tab by tab, to their handler methods in a single method,
 * HookUpEvents. Controls that repeat across numbered panels (eight content panels and five task
 * panels) are gathered into arrays and looped. Every copy of such a control shares one handler,
 * which learns which copy fired only from its sender argument. The method runs no logic of its own
 * and only subscribes handlers, so the window's behaviour depends on when and how often it is
 * called.
 */
using System.Data.SqlClient;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using ComboBox = System.Windows.Controls.ComboBox;
using Image = System.Windows.Controls.Image;
using ListBox = System.Windows.Controls.ListBox;
using MessageBox = System.Windows.MessageBox;
using ProgressBar = System.Windows.Controls.ProgressBar;
using TextBox = System.Windows.Controls.TextBox;

namespace WPF_SignageUtility
{
    /// <summary>
    ///     MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Every line uses +=, so each call adds another subscription, and calling this twice makes
        /// every handler run twice per event. The named controls are fields filled in by
        /// InitializeComponent, so this must run after that call. Otherwise the first subscription
        /// to a still-null control throws.
        /// </summary>
        private void HookUpEvents()
        {
            // Window
            Closing += Window_Closing;
            // Loaded fires once, when the window is first laid out, so it must be hooked before
            // the window is shown or Window_Loaded never runs.
            Loaded += Window_Loaded;

            // Home
            tiHome.MouseUp += TabItem_MouseUp;
            btRefreshHomeInfo.Click += BtRefreshHomeInfo_Click;

            // Devices
            tiDev.MouseUp += TabItem_MouseUp;
            cbDevice.Click += cbDevice_Click;
            btDefaultApply.Click += btDefaultApply_Click;
            btDeviceAdd.Click += btDevAdd_Click;
            btDeviceRemove.Click += BtDeviceRemove_Click;
            btDeviceAddBatch.Click += btDeviceAddBatch_Click;
            btRefreshDevInfo.Click += BtRefreshDevInfo_Click;

            // Groups
            cbSubGroup.Click += cbSubGroup_Click;
            btGroupDefaultApply.Click += btGroupDefaultApply_Click;
            btGroupAdd.Click += btGroupAdd_Click;
            btGroupAddBatch.Click += BtGroupAddBatch_Click;
            btGroupRemove.Click += btGroupRemove_Click;

            // Bulletin boards
            cbGroup.Click += cbGroup_Click;
            btBmRemove.Click += btBmRemove_Click;
            btBmDefaultApply.Click += BtBmDefaultApply_Click;
            btBmAdd.Click += BtBmAdd_Click;
            btBmAddBatch.Click += BtBmAddBatch_Click;

            // Layout test page
            CB_Layout.SelectionChanged += CB_Layout_SelectionChanged;
            BT_FilesAdd.Click += BT_FilesAdd_Click;
            BT_Execute.Click += BT_Execute_Click;

            // Signage management
            tiSm.MouseUp += tiSm_MouseUp;
            btSignageDefault.Click += btSignageDefault_Click;
            gdLayout.Loaded += gdLayout_Loaded;
            // These radio buttons are hooked on Click, which fires on every click, including one
            // on the button that is already selected. The schedule buttons further down use
            // Checked, which fires only when a button turns on.
            rbLayout1.Click += rbLayout1_Checked;
            rbLayout4.Click += rbLayout4_Checked;
            rbLayout15.Click += rbLayout15_Checked;
            rbLayout17.Click += rbLayout17_Checked;
            rbLayout24.Click += rbLayout24_Checked;

            // Three type buttons for each of eight panels, 24 in all, share rbType_Checked, which
            // receives only the clicked button as sender.
            var typeButtons = new[]
            {
                rbNone_1, rbVideo_1, rbSlideShow_1,
                rbNone_2, rbVideo_2, rbSlideShow_2,
                rbNone_3, rbVideo_3, rbSlideShow_3,
                rbNone_4, rbVideo_4, rbSlideShow_4,
                rbNone_5, rbVideo_5, rbSlideShow_5,
                rbNone_6, rbVideo_6, rbSlideShow_6,
                rbNone_7, rbVideo_7, rbSlideShow_7,
                rbNone_8, rbVideo_8, rbSlideShow_8
            };
            foreach (var typeButton in typeButtons)
                typeButton.Click += rbType_Checked;

            // A double-click in any of the eight file lists goes to the same handler, which gets
            // the list as sender.
            var fileLists = new[]
            {
                lbAllFiles_1, lbAllFiles_2, lbAllFiles_3, lbAllFiles_4,
                lbAllFiles_5, lbAllFiles_6, lbAllFiles_7, lbAllFiles_8
            };
            foreach (var fileList in fileLists)
                fileList.MouseDoubleClick += lbAllFiles_MouseDoubleClick;

            var updateGrids = new[]
            {
                dgUpdateFiles_1, dgUpdateFiles_2, dgUpdateFiles_3, dgUpdateFiles_4,
                dgUpdateFiles_5, dgUpdateFiles_6, dgUpdateFiles_7, dgUpdateFiles_8
            };
            foreach (var updateGrid in updateGrids)
            {
                // Each of the eight grids gets the same three editing handlers. In a WPF DataGrid,
                // BeginningEdit fires before CellEditEnding for the same edit, and
                // CurrentCellChanged fires when focus moves to another cell.
                updateGrid.CurrentCellChanged += dgUpdateFiles_CurrentCellChanged;
                updateGrid.CellEditEnding += dgUpdateFiles_CellEditEnding;
                updateGrid.BeginningEdit += dgUpdateFiles_BeginningEdit;
            }

            var deleteAllBoxes = new[]
            {
                cbDelAll_1, cbDelAll_2, cbDelAll_3, cbDelAll_4,
                cbDelAll_5, cbDelAll_6, cbDelAll_7, cbDelAll_8
            };
            // The eight delete-all check boxes share cbDelFile_Click, which is the same handler
            // name pattern as the single-file delete path but is wired only to these boxes.
            foreach (var deleteAllBox in deleteAllBoxes)
                deleteAllBox.Click += cbDelFile_Click;

            var deleteButtons = new[]
            {
                btDel_1, btDel_2, btDel_3, btDel_4,
                btDel_5, btDel_6, btDel_7, btDel_8
            };
            foreach (var deleteButton in deleteButtons)
                deleteButton.Click += btDel_Click;

            cbTargetGroup.Click += cbTargetGroup_Click;
            // Checked fires only when the button becomes selected, so clicking the
            // already-selected schedule option raises nothing.
            rbScheduleNow.Checked += rbScheduleNow_Checked;
            rbSchedulePlan.Checked += rbSchedulePlan_Checked;
            btAddTask.Click += btAddTask_Click;

            // Task panels
            foreach (var taskDel in new[] { btTaskDel_1, btTaskDel_2, btTaskDel_3, btTaskDel_4, btTaskDel_5 })
                taskDel.Click += btTaskDel_Clicked;
            // Each of the five task panels has one button of each kind, and every kind shares a
            // single handler across the panels.
            foreach (var applyPage in new[] { btApplyPage_1, btApplyPage_2, btApplyPage_3, btApplyPage_4, btApplyPage_5 })
                applyPage.Click += btApplyPag_Click;
            foreach (var taskRestart in new[] { btTaskRestart_1, btTaskRestart_2, btTaskRestart_3, btTaskRestart_4, btTaskRestart_5 })
                taskRestart.Click += btTaskRestart_Clicked;
            foreach (var taskDetail in new[] { btTaskDetail_1, btTaskDetail_2, btTaskDetail_3, btTaskDetail_4, btTaskDetail_5 })
                taskDetail.Click += btTaskDetail_Click;
            foreach (var taskEcd in new[] { btTaskECD_1, btTaskECD_2, btTaskECD_3, btTaskECD_4, btTaskECD_5 })
                taskEcd.Click += btTaskECD_Click;

            btExecute.Click += btExecute_Click;

            // System
            tiSystem.MouseUp += TabItem_MouseUp;
            btLincenseOnline.Click += btLincenseOnline_Click;
            btLincenseOffline.Click += btLincenseOffline_Click;
            btLKImport.Click += btLKImport_Click;
            btUUIDCreate.Click += btUUIDCreate_Click;
            btUUIDImport.Click += btUUIDImport_Click;
            btUUIDApply.Click += btUUIDApply_Click;
            btLangApply.Click += btLangApply_Click;
            btDBDef.Click += btDBDef_Click;
            btDBInitial.Click += btDBInitial_Click;

            // Mail
            tbSMTPPort.TextChanged += TextInt_TextChanged;
            btMailSetup.Click += btMailSetup_Click;
            btMailTest.Click += btMailTest_Click;
            btMailUnlock.Click += btMailUnlock_Click;
            btMailGroup.Click += btMailGroup_Click;
            // Double-clicking an entry in the mail group list is handled apart from the mail group
            // button.
            lbxMailGroup.MouseDoubleClick += lbxMailGroup_MouseDoubleClick;

            // Other
            tbTd.KeyUp += tbNumeral_KeyUp;
            // tbTd has both KeyUp and TextChanged, so a keystroke that changes the text raises
            // both handlers. TextChanged also fires on pasted or code-set text, which KeyUp does
            // not see.
            tbTd.TextChanged += tbNumeral_TextChanged;
            btTdApply.Click += btTdApply_Click;
        }
    }
}

using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;
using WPF_SignageUtility.API;
using MessageBox = System.Windows.MessageBox;

namespace WPF_SignageUtility
{
    public partial class MainWindow
    {
        #region Signage: layout and channels

        private void rbLayout1_Checked(object sender, RoutedEventArgs e)
        {
            HideExpander();
            ShowExpander(SettingChannelCount(GetLayout()));
        }

        private void rbLayout4_Checked(object sender, RoutedEventArgs e)
        {
            HideExpander();
            ShowExpander(SettingChannelCount(GetLayout()));
        }

        private void rbLayout15_Checked(object sender, RoutedEventArgs e)
        {
            HideExpander();
            ShowExpander(SettingChannelCount(GetLayout()));
        }

        private void rbLayout17_Checked(object sender, RoutedEventArgs e)
        {
            HideExpander();
            ShowExpander(SettingChannelCount(GetLayout()));
        }

        private void rbLayout24_Checked(object sender, RoutedEventArgs e)
        {
            HideExpander();
            ShowExpander(SettingChannelCount(GetLayout()));
        }

        /// <summary>
        /// The channel table behind dgUpdateFiles_N, or null for an unknown channel. The fields
        /// are replaced by InitialBmChoose, so the table is looked up on every use.
        /// </summary>
        private DataTable GetUpdateFileTable(string channel)
        {
            switch (channel)
            {
                case "1": return dtUpdateFile_1;
                case "2": return dtUpdateFile_2;
                case "3": return dtUpdateFile_3;
                case "4": return dtUpdateFile_4;
                case "5": return dtUpdateFile_5;
                case "6": return dtUpdateFile_6;
                case "7": return dtUpdateFile_7;
                case "8": return dtUpdateFile_8;
            }
            return null;
        }

        /// <summary>
        /// None hides the channel's file list and grid. Video and SlideShow show them and list the
        /// content folder's files of that type: ".avi" for video and ".jpg" for images, matched
        /// case-sensitively like GetChannelXML and SaveTaskChannelFile do. Each item shows the
        /// file name and keeps the full path in Tag.
        /// </summary>
        private void rbType_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton rb = (RadioButton)sender;
            string strChannel = rb.Name.Substring(rb.Name.IndexOf("_") + 1);
            ListBox lb = (ListBox)this.FindName("lbAllFiles_" + strChannel);
            DataGrid dg = (DataGrid)this.FindName("dgUpdateFiles_" + strChannel);

            lb.Items.Clear();
            if (rb.Name.StartsWith("rbNone"))
            {
                lb.Visibility = Visibility.Collapsed;
                dg.Visibility = Visibility.Collapsed;
                return;
            }

            string strExt = rb.Name.StartsWith("rbVideo") ? ".avi" : ".jpg";
            if (Directory.Exists(tbWorkingFlow.Text))
            {
                string[] files = Directory.GetFiles(tbWorkingFlow.Text);
                Array.Sort(files);
                foreach (string strFile in files)
                {
                    if (Path.GetExtension(strFile) == strExt)
                        lb.Items.Add(new ListBoxItem { Content = Path.GetFileName(strFile), Tag = strFile });
                }
            }
            lb.Visibility = Visibility.Visible;
            dg.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Appends the chosen file to the channel table with the next PlayerOrder. Images get a
        /// dwell time of 5; videos get none, because SaveTaskChannelFile does not read it for them.
        /// </summary>
        private void lbAllFiles_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ListBox lb = (ListBox)sender;
            ListBoxItem item = lb.SelectedItem as ListBoxItem;
            if (item == null) return;

            string strChannel = lb.Name.Substring(lb.Name.IndexOf("_") + 1);
            DataTable dt = GetUpdateFileTable(strChannel);
            if (dt == null) return;

            // InitialChChoose and InitialBmChoose leave empty tables without columns.
            if (!dt.Columns.Contains("PlayerOrder")) dt.Columns.Add("PlayerOrder", typeof(int));
            if (!dt.Columns.Contains("FileList")) dt.Columns.Add("FileList", typeof(string));
            if (!dt.Columns.Contains("DwellTime")) dt.Columns.Add("DwellTime", typeof(string));
            if (!dt.Columns.Contains("Remove")) dt.Columns.Add("Remove", typeof(bool)).DefaultValue = false;

            string strPath = item.Tag.ToString();
            DataRow dr = dt.NewRow();
            dr["PlayerOrder"] = dt.Rows.Count + 1;
            dr["FileList"] = strPath;
            dr["DwellTime"] = strPath.Contains(".avi") ? string.Empty : "5";
            dr["Remove"] = false;
            dt.Rows.Add(dr);

            DataGrid dg = (DataGrid)this.FindName("dgUpdateFiles_" + strChannel);
            dg.DataContext = dt;
        }

        /// <summary>Remembers the row's order before the edit starts.</summary>
        private void dgUpdateFiles_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            DataRowView drv = e.Row.Item as DataRowView;
            if (drv != null && drv.Row.Table.Columns.Contains("PlayerOrder"))
                strOldOrder = drv["PlayerOrder"].ToString();
        }

        /// <summary>
        /// A changed PlayerOrder is only recorded in htFileSort here; the table is renumbered after
        /// the edit transaction, in CurrentCellChanged or, if the current cell does not move, in
        /// the queued dispatcher call. A DwellTime that is not a whole number keeps an image row
        /// in edit, since SaveTaskChannelFile runs Int32.Parse on it.
        /// </summary>
        private void dgUpdateFiles_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            DataRowView drv = e.Row.Item as DataRowView;
            TextBox tb = e.EditingElement as TextBox;
            if (e.EditAction != DataGridEditAction.Commit || drv == null || tb == null) return;

            DataGridBoundColumn col = e.Column as DataGridBoundColumn;
            System.Windows.Data.Binding bd = (col == null) ? null : col.Binding as System.Windows.Data.Binding;
            string strColumn = (bd == null || bd.Path == null) ? string.Empty : bd.Path.Path;
            int nValue;

            if (strColumn == "DwellTime")
            {
                if (!drv["FileList"].ToString().Contains(".avi") && !int.TryParse(tb.Text, out nValue))
                    e.Cancel = true;
            }
            else if (strColumn == "PlayerOrder")
            {
                if (int.TryParse(tb.Text, out nValue) && nValue.ToString() != strOldOrder)
                {
                    htFileSort["Grid"] = sender;
                    htFileSort["Row"] = drv.Row;
                    htFileSort["Order"] = nValue;
                    Dispatcher.BeginInvoke(new Action(ApplyFileSort), DispatcherPriority.Background);
                }
            }
        }

        private void dgUpdateFiles_CurrentCellChanged(object sender, EventArgs e)
        {
            ApplyFileSort();
        }

        /// <summary>
        /// Applies the order change recorded in htFileSort, if any: the row is moved to its new
        /// order and the others shift, so the orders stay 1..n.
        /// </summary>
        private void ApplyFileSort()
        {
            if (htFileSort.Count == 0) return;

            DataGrid dg = (DataGrid)htFileSort["Grid"];
            DataRow drMove = (DataRow)htFileSort["Row"];
            int nOrder = (int)htFileSort["Order"];
            htFileSort.Clear();

            // Ends the row's edit transaction before the table is changed.
            dg.CommitEdit(DataGridEditingUnit.Row, true);
            if (drMove.RowState == DataRowState.Detached || drMove.RowState == DataRowState.Deleted) return;

            RenumberPlayerOrder(drMove.Table, drMove, nOrder);
        }

        /// <summary>
        /// Sets PlayerOrder to 1..n in the current order. When drMove is given, that row is placed
        /// at nOrder (clamped to 1..n) and the other rows keep their relative order.
        /// </summary>
        private void RenumberPlayerOrder(DataTable dt, DataRow drMove, int nOrder)
        {
            ArrayList alRow = new ArrayList(dt.Select(string.Empty, "PlayerOrder ASC"));
            if (drMove != null)
            {
                alRow.Remove(drMove);
                if (nOrder < 1) nOrder = 1;
                if (nOrder > alRow.Count + 1) nOrder = alRow.Count + 1;
                alRow.Insert(nOrder - 1, drMove);
            }
            for (int i = 0; i < alRow.Count; i++)
            {
                ((DataRow)alRow[i])["PlayerOrder"] = i + 1;
            }
        }

        private void cbDelFile_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = (CheckBox)sender;
            string strChannel = cb.Name.Substring(cb.Name.IndexOf("_") + 1);
            DataTable dt = GetUpdateFileTable(strChannel);
            if (dt == null || !dt.Columns.Contains("Remove")) return;

            DataGrid dg = (DataGrid)this.FindName("dgUpdateFiles_" + strChannel);
            dg.CommitEdit(DataGridEditingUnit.Row, true);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                dt.Rows[i]["Remove"] = (cb.IsChecked == true);
            }
            dg.DataContext = dt;
        }

        /// <summary>Drops the ticked rows of the channel and renumbers the rest 1..n.</summary>
        private void btDel_Click(object sender, RoutedEventArgs e)
        {
            Button bt = (Button)sender;
            string strChannel = bt.Name.Substring(bt.Name.IndexOf("_") + 1);
            DataTable dt = GetUpdateFileTable(strChannel);
            if (dt == null || !dt.Columns.Contains("Remove")) return;

            DataGrid dg = (DataGrid)this.FindName("dgUpdateFiles_" + strChannel);
            dg.CommitEdit(DataGridEditingUnit.Row, true);
            for (int i = dt.Rows.Count - 1; i >= 0; i--)
            {
                if (dt.Rows[i]["Remove"].Equals(true))
                    dt.Rows.RemoveAt(i);
            }
            RenumberPlayerOrder(dt, null, 0);
            dg.DataContext = dt;
        }

        private void cbTargetGroup_Click(object sender, RoutedEventArgs e)
        {
            if (cbTargetGroup.IsChecked == true)
            {
                for (int i = 0; i < dtTargetBm.Rows.Count; i++)
                {
                    dtTargetBm.Rows[i]["Remove"] = true;
                }
            }
            else
            {
                for (int i = 0; i < dtTargetBm.Rows.Count; i++)
                {
                    dtTargetBm.Rows[i]["Remove"] = false;
                }
            }
            dgTargetBm.DataContext = dtTargetBm;
        }

        private void rbScheduleNow_Checked(object sender, RoutedEventArgs e)
        {
            dtpTaskPlan.IsEnabled = false;
        }

        private void rbSchedulePlan_Checked(object sender, RoutedEventArgs e)
        {
            dtpTaskPlan.IsEnabled = true;
        }

        /// <summary>
        /// Saves the content folder and the default task name (the part of tbTaskName after the
        /// first '_', i.e. after ReloadDB's time stamp) as the current UUID's Signage row.
        /// </summary>
        private void btSignageDefault_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(WorkingflowFolder) && !WorkingflowFolder.Equals(tbWorkingFlow.Text))
            {
                //Are you sure you want to change the content folder?
                string strChange = string.Empty;
                if (htCurrentMutiMsg.Contains("M36")) strChange = htCurrentMutiMsg["M36"].ToString();
                else strChange = "Are you sure you want to change the content folder? The contained files will be lost.";

                if (!MessageBox.Show(strChange, "", MessageBoxButton.YesNo).Equals(MessageBoxResult.Yes)) return;
            }

            string strTaskName = tbTaskName.Text.Substring(tbTaskName.Text.IndexOf("_") + 1);
            ListDictionary dbpar = new ListDictionary
                {
                    { "WorkingFlow", tbWorkingFlow.Text },
                    { "TaskName", strTaskName },
                    { "UUID", CurrentUUID }
                };
            string sqlCMD = string.Empty;
            sqlCMD += " insert into c_defaultsetting set ";
            sqlCMD += " DefaultType='Signage', UUID=@UUID, ";
            sqlCMD += " WorkingFlow=@WorkingFlow, TaskName=@TaskName ";
            sqlCMD += " on DUPLICATE key update ";
            sqlCMD += " WorkingFlow=@WorkingFlow, TaskName=@TaskName ";
            if (DB.UpdateDB(sqlCMD, dbpar))
            {
                WorkingflowFolder = tbWorkingFlow.Text;
                TaskNameDefault = strTaskName;
            }
        }

        #endregion

        #region Signage: publish and task panels

        /// <summary>
        /// Checks the task limit and the licence, then saves the composed task under a time-stamp
        /// TaskID and reloads the task panels.
        /// </summary>
        private void btAddTask_Click(object sender, RoutedEventArgs e)
        {
            if (GetNotFinishTask().Rows.Count >= epdTotalTask)
            {
                if (htCurrentMutiMsg.Contains("M08")) MessageBox.Show(htCurrentMutiMsg["M08"].ToString());
                else MessageBox.Show("The number of tasks exceeds 5.");
                return;
            }

            // Devices reached by the ticked groups, counted the way SurplusLK counts them.
            ArrayList alSetBm = new ArrayList();
            for (int i = 0; i < dtTargetBm.Rows.Count; i++)
            {
                if (dtTargetBm.Rows[i]["Remove"].Equals(true))
                    alSetBm.Add(dtTargetBm.Rows[i]["Bookmarkid"]);
            }
            if (GetBmIP(alSetBm).Count > int.Parse(lbSurplusLK.Content.ToString()))
            {
                if (htCurrentMutiMsg.Contains("M18")) MessageBox.Show(htCurrentMutiMsg["M18"].ToString());
                else MessageBox.Show("License is not enough.");
                return;
            }

            if (bCheckUploadFile()) return;

            string TaskID = DateTime.Now.ToString("yyyyMMddHHmmssfff");
            if (AddTask(TaskID, true))
            {
                alTaskDoWork = new ArrayList();
                loadTask();
                SurplusLK();
                EmptySignageChoose();
            }
        }

        /// <summary>
        /// Writes the panel's own schedule to the task's ExecuteTime and hands the slot back to
        /// the timer.
        /// </summary>
        private void btApplyPag_Click(object sender, RoutedEventArgs e)
        {
            Button bt = (Button)sender;
            string strSlot = bt.Name.Substring(bt.Name.IndexOf("_") + 1);
            if (!ltTaskCorrespond.Contains(strSlot)) return;
            string TaskID = ltTaskCorrespond[strSlot].ToString();

            RadioButton rbNow = (RadioButton)this.FindName("rbScheduleNow_" + strSlot);
            RadioButton rbPlan = (RadioButton)this.FindName("rbSchedulePlan_" + strSlot);
            Xceed.Wpf.Toolkit.DateTimePicker dtpPlan = (Xceed.Wpf.Toolkit.DateTimePicker)this.FindName("dtpTaskPlan_" + strSlot);

            string Time = string.Empty;
            if (rbNow.IsChecked == true)
                Time = DateTime.Now.ToString(@"yyyy/MM/dd HH:mm:ss");
            else if (rbPlan.IsChecked == true && dtpPlan.Value.HasValue)
                Time = dtpPlan.Value.Value.ToString(@"yyyy/MM/dd HH:mm:ss");

            if (Time == string.Empty)
            {
                if (htCurrentMutiMsg.Contains("M11")) MessageBox.Show(htCurrentMutiMsg["M11"].ToString());
                else MessageBox.Show("Please define publishing time.");
                return;
            }

            ListDictionary ltPara = new ListDictionary();
            ltPara.Add("ExecuteTime", Time);
            ltPara.Add("TaskID", TaskID);
            ltPara.Add("UUID", CurrentUUID);
            string strSql = string.Empty;
            strSql += " update r_task set ExecuteTime=@ExecuteTime where TaskID=@TaskID and UUID=@UUID ";
            if (DB.UpdateDB(strSql, ltPara))
                alTaskDoWork.Remove(strSlot);
        }

        /// <summary>Runs one timer pass at once.</summary>
        private void btExecute_Click(object sender, RoutedEventArgs e)
        {
            Timer_Execute(sender, e);
        }

        /// <summary>
        /// Takes the slot's task off the unfinished list. A running task is cancelled and its
        /// panel is removed in bwTask_N_RunWorkerCompleted; an idle one is removed at once.
        /// </summary>
        private void btTaskDel_Clicked(object sender, RoutedEventArgs e)
        {
            Button bt = (Button)sender;
            string strSlot = bt.Name.Substring(bt.Name.IndexOf("_") + 1);

            //Are you sure you want to delete?
            string strARUSure = string.Empty;
            if (htCurrentMutiMsg.Contains("M05")) strARUSure = htCurrentMutiMsg["M05"].ToString();
            else strARUSure = "Are you sure you want to detele?";
            if (!MessageBox.Show(strARUSure, "", MessageBoxButton.YesNo).Equals(MessageBoxResult.Yes)) return;

            if (!ltTaskCorrespond.Contains(strSlot)) return;
            string TaskID = ltTaskCorrespond[strSlot].ToString();

            ListDictionary ltPara = new ListDictionary();
            ltPara.Add("TaskID", TaskID);
            ltPara.Add("UUID", CurrentUUID);
            string strSql = string.Empty;
            strSql += " update r_task set Active=0 where TaskID=@TaskID and UUID=@UUID /*Without Msg*/";
            if (!DB.UpdateDB(strSql, ltPara))
            {
                if (htCurrentMutiMsg.Contains("M32")) MessageBox.Show(htCurrentMutiMsg["M32"].ToString());
                else MessageBox.Show("Failed to save the settings.");
                return;
            }

            BackgroundWorker bw = ltBW[strSlot] as BackgroundWorker;
            if (bw != null && bw.IsBusy)
            {
                alUserDelete.Add(strSlot);
                bw.CancelAsync();
                ((System.Windows.Controls.Image)this.FindName("imgDelLoading_" + strSlot)).Visibility = Visibility.Visible;
                ((Expander)this.FindName("epdTask_" + strSlot)).IsEnabled = false;
            }
            else
            {
                lock (lockerTaskDel)
                {
                    TaskExpanderHide();
                    ResortEpd(strSlot);
                }
            }
        }

        /// <summary>
        /// Drops the slot from the task map and shows the panels of the tasks that remain. The
        /// other tasks keep their slots, because their workers read ltTaskCorrespond by slot.
        /// </summary>
        private void ResortEpd(string slot)
        {
            if (ltTaskCorrespond.Contains(slot)) ltTaskCorrespond.Remove(slot);
            alTaskDoWork.Remove(slot);

            foreach (string strSlot in ltTaskCorrespond.Keys)
            {
                Expander epdTask = (Expander)this.FindName("epdTask_" + strSlot);
                if (epdTask != null) epdTask.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Opens the slot's per-device result table (BindECDHis) as tab-separated text: a header
        /// line of column names, then one line per device.
        /// </summary>
        private void btTaskECD_Click(object sender, RoutedEventArgs e)
        {
            Button bt = (Button)sender;
            string strSlot = bt.Name.Substring(bt.Name.IndexOf("_") + 1);
            if (!ltTaskCorrespond.Contains(strSlot)) return;
            string TaskID = ltTaskCorrespond[strSlot].ToString();

            DataTable dt = BindECDHis(TaskID, CurrentUUID);
            string strMsg = string.Empty;
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                strMsg += (i > 0 ? "\t" : string.Empty) + dt.Columns[i].ColumnName;
            }
            strMsg += "\r\n";
            for (int k = 0; k < dt.Rows.Count; k++)
            {
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    strMsg += (i > 0 ? "\t" : string.Empty) + dt.Rows[k][i].ToString();
                }
                strMsg += "\r\n";
            }

            CommonFunction.OpenTxt("ECD History.txt", strMsg);
        }

        /// <summary>Sets the per-task device thread limit; an empty, invalid or zero value is ignored.</summary>
        private void btTdApply_Click(object sender, RoutedEventArgs e)
        {
            int nTd;
            if (int.TryParse(tbTd.Text, out nTd) && nTd > 0)
            {
                iMaxThread = nTd;
            }
        }

        private void tbNumeral_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextInt_TextChanged(sender, null);
        }

        private void tbNumeral_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            TextInt_TextChanged(sender, null);
        }

        #endregion

        #region Layout test page

        /// <summary>
        /// Draws the chosen layout into CV_Layout with the same cell arrangement as DrawLayout1 to
        /// DrawLayout24. Each channel is a LightCyan canvas with the tooltip "Channel 0N", which is
        /// what cv_MouseLeftButtonUp expects.
        /// </summary>
        private void CB_Layout_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem item = CB_Layout.SelectedItem as ComboBoxItem;
            if (item == null) return;
            Layout = item.Content.ToString();
            RemoveWrapPanel();
            RomoveCVFiles();
            CV_Layout.Children.Clear();

            // Row, column, row span and column span of each channel.
            int nRows, nCols;
            int[,] cells;
            switch (Layout)
            {
                case "4":
                    nRows = 2; nCols = 2;
                    cells = new int[,] { { 0, 0, 1, 1 }, { 0, 1, 1, 1 }, { 1, 0, 1, 1 }, { 1, 1, 1, 1 } };
                    break;
                case "1+5":
                    nRows = 3; nCols = 3;
                    cells = new int[,] { { 0, 0, 2, 2 }, { 0, 2, 1, 1 }, { 1, 2, 1, 1 }, { 2, 0, 1, 1 }, { 2, 1, 1, 1 }, { 2, 2, 1, 1 } };
                    break;
                case "1+7":
                    nRows = 4; nCols = 4;
                    cells = new int[,] { { 0, 0, 3, 3 }, { 0, 3, 1, 1 }, { 1, 3, 1, 1 }, { 2, 3, 1, 1 }, { 3, 0, 1, 1 }, { 3, 1, 1, 1 }, { 3, 2, 1, 1 }, { 3, 3, 1, 1 } };
                    break;
                case "2+4":
                    nRows = 4; nCols = 3;
                    cells = new int[,] { { 0, 0, 2, 2 }, { 0, 2, 1, 1 }, { 1, 2, 1, 1 }, { 2, 0, 2, 2 }, { 2, 2, 1, 1 }, { 3, 2, 1, 1 } };
                    break;
                default:
                    nRows = 1; nCols = 1;
                    cells = new int[,] { { 0, 0, 1, 1 } };
                    break;
            }

            Grid gd = new Grid();
            gd.Width = CV_Layout.ActualWidth > 0 ? CV_Layout.ActualWidth : 400;
            gd.Height = CV_Layout.ActualHeight > 0 ? CV_Layout.ActualHeight : 240;
            for (int i = 0; i < nRows; i++) gd.RowDefinitions.Add(new RowDefinition());
            for (int i = 0; i < nCols; i++) gd.ColumnDefinitions.Add(new ColumnDefinition());

            int nCount = Math.Min(SettingChannelCount(Layout), cells.GetLength(0));
            for (int i = 0; i < nCount; i++)
            {
                Canvas cv = new Canvas();
                cv.ToolTip = "Channel 0" + (i + 1).ToString();
                cv.Background = new SolidColorBrush(Colors.LightCyan);
                cv.Margin = new Thickness(1);
                cv.MouseLeftButtonUp += cv_MouseLeftButtonUp;

                TextBlock tbk = DrawChannelNumber((i + 1).ToString(), 2, 2);
                tbk.Foreground = Brushes.Black;
                cv.Children.Add(tbk);

                Grid.SetRow(cv, cells[i, 0]);
                Grid.SetColumn(cv, cells[i, 1]);
                Grid.SetRowSpan(cv, cells[i, 2]);
                Grid.SetColumnSpan(cv, cells[i, 3]);
                gd.Children.Add(cv);
            }
            CV_Layout.Children.Add(gd);
        }

        /// <summary>
        /// Adds one row per chosen file to the grid GD_Files in CV_Files: path, channel, a remove
        /// button and, for images, a duration. Every control is named "&lt;prefix&gt;_&lt;row&gt;"
        /// and registered in the CV_Files name scope, where LinkFile and RomoveCVFiles look for it.
        /// </summary>
        private void BT_FilesAdd_Click(object sender, RoutedEventArgs e)
        {
            // The channel lists offer the channels picked on the current layout.
            if (string.IsNullOrEmpty(Layout))
            {
                if (htCurrentMutiMsg.Contains("M39")) MessageBox.Show(htCurrentMutiMsg["M39"].ToString());
                else MessageBox.Show("Please choose layout.");
                return;
            }

            Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
            ofd.Multiselect = true;
            ofd.Filter = "Media Files|*.avi;*.jpg";
            if (ofd.ShowDialog() != true) return;
            filePaths = ofd.FileNames;

            Grid gd = CV_Files.FindName("GD_Files") as Grid;
            if (gd == null)
            {
                gd = new Grid();
                for (int i = 0; i < 4; i++) gd.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                CV_Files.Children.Add(gd);
                CV_Files.RegisterName("GD_Files", gd);
            }

            foreach (string strPath in filePaths)
            {
                gd.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                ArrayList alControl = new ArrayList();

                TextBox tb = new TextBox { Name = "tbFile_" + rowcount, Text = strPath, IsReadOnly = true, Width = 300, Margin = new Thickness(2) };
                ComboBox cb = new ComboBox { Name = "cbChannel_" + rowcount, Width = 90, Margin = new Thickness(2) };
                foreach (string strChannel in GetChannelList()) cb.Items.Add(strChannel);
                cb.SelectedIndex = 0;
                Button bt = new Button { Name = "btFile_" + rowcount, Content = "Remove", Margin = new Thickness(2) };
                bt.Click += btFile_Click;

                AddFileControl(gd, tb, 0, alControl);
                AddFileControl(gd, cb, 1, alControl);
                AddFileControl(gd, bt, 2, alControl);
                if (strPath.Contains(".jpg"))
                {
                    ComboBox cbDuration = new ComboBox { Name = "cbDuration_" + rowcount, Width = 70, Margin = new Thickness(2) };
                    cbDuration.Items.Add("5sec");
                    cbDuration.Items.Add("10sec");
                    cbDuration.Items.Add("15sec");
                    cbDuration.SelectedIndex = 0;
                    AddFileControl(gd, cbDuration, 3, alControl);
                }

                HT_FileController[rowcount.ToString()] = alControl;
                AL_AllFiles.Add(strPath);
                rowcount++;
            }
        }

        /// <summary>Places a file-row control in GD_Files and registers its name.</summary>
        private void AddFileControl(Grid gd, FrameworkElement element, int column, ArrayList alControl)
        {
            Grid.SetRow(element, rowcount);
            Grid.SetColumn(element, column);
            gd.Children.Add(element);
            CV_Files.RegisterName(element.Name, element);
            alControl.Add(element.Name);
        }

        /// <summary>Removes one file row, undoing what BT_FilesAdd_Click added for it.</summary>
        private void btFile_Click(object sender, RoutedEventArgs e)
        {
            Button bt = (Button)sender;
            string strRow = bt.Name.Substring(bt.Name.IndexOf("_") + 1);
            ArrayList alControl = HT_FileController[strRow] as ArrayList;
            Grid gd = CV_Files.FindName("GD_Files") as Grid;
            if (alControl == null || gd == null) return;

            AL_AllFiles.Remove(((TextBox)gd.FindName(alControl[0].ToString())).Text);
            foreach (string strName in alControl)
            {
                gd.Children.Remove((UIElement)gd.FindName(strName));
                CV_Files.UnregisterName(strName);
            }
            HT_FileController.Remove(strRow);
        }

        /// <summary>
        /// Converts the videos, then hands everything the upload needs to BW_Exe. The target is the
        /// device selected on the Devices tab.
        /// </summary>
        private void BT_Execute_Click(object sender, RoutedEventArgs e)
        {
            if (BW_Exe.IsBusy) return;

            DataRowView drv = dgDevice.SelectedItem as DataRowView;
            if (drv == null)
            {
                //Please select at least one device.
                if (htCurrentMutiMsg.Contains("M06")) MessageBox.Show(htCurrentMutiMsg["M06"].ToString());
                else MessageBox.Show("Please select at least one device.");
                return;
            }
            if (string.IsNullOrEmpty(Layout))
            {
                if (htCurrentMutiMsg.Contains("M39")) MessageBox.Show(htCurrentMutiMsg["M39"].ToString());
                else MessageBox.Show("Please choose layout.");
                return;
            }

            if (!AllFiletoRaw()) return;

            IP = drv["IP"].ToString();

            // Per channel, the shape GetChannelXML expects: "0".."n-1" -> [file name, duration],
            // in the order the rows were added.
            Hashtable htChannel = new Hashtable();
            int nCount = SettingChannelCount(Layout);
            for (int ch = 1; ch < nCount + 1; ch++)
            {
                Hashtable htLink = LinkFile(ch);
                Hashtable htXml = new Hashtable();
                for (int i = 0; i < AL_AllFiles.Count; i++)
                {
                    string strName = AL_AllFiles[i].ToString().Substring(AL_AllFiles[i].ToString().LastIndexOf("\\") + 1);
                    if (htLink.ContainsKey(strName))
                    {
                        htXml.Add(htXml.Count.ToString(), new ArrayList { strName, htLink[strName] });
                        htLink.Remove(strName);
                    }
                }
                htChannel.Add(ch.ToString(), htXml);
            }

            // The files to zip, with the converted .raw in place of each .avi.
            ArrayList alFile = new ArrayList();
            for (int i = 0; i < AL_AllFiles.Count; i++)
            {
                alFile.Add(AL_AllFiles[i].ToString().Replace(".avi", ".raw"));
            }

            // The zip is built in a new sub-folder of the first file's folder, as TaskDoWork does.
            string strFolder = string.Empty;
            if (AL_AllFiles.Count > 0)
            {
                Workingflow = Path.GetDirectoryName(AL_AllFiles[0].ToString());
                strFolder = Workingflow + "\\" + DateTime.Now.ToString("yyyyMMddHHmmssfff");
            }

            Hashtable htArg = new Hashtable();
            htArg.Add("IP", IP);
            htArg.Add("Layout", Layout);
            htArg.Add("Channels", htChannel);
            htArg.Add("Files", alFile);
            htArg.Add("Folder", strFolder);

            BW_Exe.RunWorkerAsync(htArg);
        }

        /// <summary>
        /// Uploads the test layout the way SendURL does: files, empty schedules for the device's
        /// current channels, the new layout, then each channel's schedule.
        /// </summary>
        private void BW_Exe_DoWork(object sender, DoWorkEventArgs e)
        {
            Hashtable htArg = (Hashtable)e.Argument;
            string strIP = htArg["IP"].ToString();
            string strFolder = htArg["Folder"].ToString();
            ArrayList alFile = (ArrayList)htArg["Files"];
            Hashtable htChannel = (Hashtable)htArg["Channels"];
            string strResult = "IP: " + strIP + "\r\nLayout: " + htArg["Layout"].ToString() + "\r\n";
            string sResult = string.Empty;

            try
            {
                //uploading files
                if (alFile.Count > 0)
                {
                    string strZipInfo = CommonFunction.Zip(strFolder, alFile);
                    if (!strZipInfo.Contains("created"))
                    {
                        e.Result = strResult + "Compression Failed: " + strZipInfo;
                        return;
                    }
                    sResult = HttpAPI.UploadFiles(string.Format("http://{0}/media/signage/upload_files", strIP), strFolder + @"\files.zip");
                }
                else
                    sResult = "OK: Without uppload file";

                if (!sResult.Contains("OK"))
                {
                    e.Result = strResult + "File Upload Failed: " + sResult;
                    return;
                }

                //uploading layout
                string _layoutURL = string.Format("http://{0}/cgi-bin/liveSync?getLocal", strIP);
                string strRec = HttpAPI.GetURL(_layoutURL);
                if (string.IsNullOrEmpty(strRec))
                {
                    e.Result = strResult + "Fail:Get space string by " + _layoutURL;
                    return;
                }

                XmlDocument xmlRec = new XmlDocument();
                xmlRec.LoadXml(strRec);
                xmlRec = GetNewLayoutXML(xmlRec, ClearChannelSchedules(strIP, xmlRec));
                sResult = HttpAPI.UploadXML(string.Format("http://{0}/cgi-bin/liveSync?setLocal", strIP), xmlRec);
                if (!sResult.Contains("OK"))
                {
                    e.Result = strResult + "Layout Upload Failed: " + sResult;
                    return;
                }
                strResult += "Layout: OK\r\n";

                //uploading content
                for (int ch = 1; ch < htChannel.Count + 1; ch++)
                {
                    _layoutURL = string.Format("http://{0}/media/signage/update_schedule&channel={1}", strIP, ch);
                    sResult = HttpAPI.UploadXML(_layoutURL, GetChannelXML(ch.ToString(), (Hashtable)htChannel[ch.ToString()]));
                    strResult += "Channel " + ch + ": " + (sResult.Contains("OK") ? "OK" : sResult) + "\r\n";
                }
                e.Result = strResult;
            }
            finally
            {
                //Delete temp folder
                try
                {
                    if (strFolder.Length > 0 && Directory.Exists(strFolder))
                        Directory.Delete(strFolder, true);
                }
                catch { }
            }
        }

        private void BW_Exe_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
                MessageBox.Show(e.Error.Message);
            else
                MessageBox.Show(e.Result.ToString());
        }

        #endregion
    }
}

/*
 * Manages three tabs of the main window: subgroups (c_Group) with their device links, bookmarks
 * (c_Bookmark) with their group links, and a home tree that nests devices under groups under
 * bookmarks. Each list tab loads a DataTable from the database, adds a string column of linked
 * names and a boolean Remove column, and binds the table to a grid. It then starts a
 * BackgroundWorker that fills the linked names row by row through the Dispatcher and restarts
 * itself when the table was replaced mid-run. Batch uploads turn a tagged text file into rows and
 * send one multi-statement upsert, and removals delete link rows before the main rows. User
 * messages come from htCurrentMutiMsg by code, with built-in English text when a code is missing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using WPF_SignageUtility.API;
using WPF_SignageUtility.Home;
using ListBox = System.Windows.Controls.ListBox;
using MessageBox = System.Windows.MessageBox;
using Points = System.Drawing.Point;

namespace WPF_SignageUtility
{
    public partial class MainWindow
    {
        /// <summary>
        /// Backs the home tree: LoadHomeInfo replaces it with a new list on each load, and
        /// BwHomeConnStatus_ProgressChanged assigns it to tvtest.ItemsSource.
        /// </summary>
        public List<Category> Categories
        {
            get { return _categories; }
            set { _categories = value; }
        }
        #region#Group

        /// <summary>
        /// Reads the file at tbGroupBatchPath and turns the section between the #Subgroup# and
        /// #EndSubgroup# tags into rows with "Subgroup Name" and "Description" columns. All rows
        /// are written in one UpdateDB call. A missing file or an empty table only shows a message,
        /// and any exception from reading or writing is shown as its message text.
        /// </summary>
        private void BtGroupAddBatch_Click(object sender, RoutedEventArgs e)
        {
            DataTable GroupTable = new DataTable();
            String strSQL = string.Empty;
            try
            {
                FileInfo fi = new FileInfo(tbGroupBatchPath.Text);
                if (fi.Exists)
                {
                    string BeginTag = "#Subgroup#";
                    string EndTag = "#EndSubgroup#";
                    GroupTable = CommonFunction.TxtToDataTable(tbGroupBatchPath.Text, 2, BeginTag, EndTag);
                    ListDictionary DBPar = new ListDictionary();
                    strSQL = string.Empty;
                    bool bResult = true;
                    if (GroupTable.Rows.Count > 0)
                    {
                        // Each row gets its own parameter names by appending the row index. Row 0
                        // binds @GroupName0 and @Description0, row 1 binds @GroupName1, and so on,
                        // so every statement can share one ListDictionary. ON DUPLICATE KEY UPDATE
                        // turns an insert that hits an existing unique key into an update of that
                        // row.
                        for (int i = 0; i < GroupTable.Rows.Count; i++)
                        {
                            DBPar.Add("GroupName" + i, GroupTable.Rows[i]["Subgroup Name"].ToString());
                            DBPar.Add("Description" + i, GroupTable.Rows[i]["Description"].ToString());
                            strSQL += " insert into c_Group set ";
                            strSQL += " GroupName=@GroupName" + i + ", Description=@Description" + i + " ";
                            strSQL += " on DUPLICATE key update ";
                            strSQL += " GroupName=@GroupName" + i + ", Description=@Description" + i + "; ";
                        }
                        bResult = API.DB.UpdateDB(strSQL, DBPar);
                        // The grid and the other views are reloaded only after UpdateDB reports
                        // success.
                        if (bResult)
                        {
                            LoadGroupInfo();
                            BindCurrentLang(cbMutiLang.Text);
                            UpdateDgLK();
                            SurplusLK();
                        }
                    }              
                    else
                    {
                        if (htCurrentMutiMsg.Contains("M03"))
                            System.Windows.MessageBox.Show(htCurrentMutiMsg["M03"].ToString());
                        else
                            System.Windows.MessageBox.Show("This uploaded file is empty.");
                    }
                }
                else
                {
                    if (htCurrentMutiMsg.Contains("M04"))
                        System.Windows.MessageBox.Show(tbGroupBatchPath.Text + "  " + htCurrentMutiMsg["M04"].ToString());
                    else
                        System.Windows.MessageBox.Show(tbGroupBatchPath.Text + "  This file does not exist.");
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                
            }
        }

        /// <summary>
        /// Deletes every subgroup whose Remove box is checked, after a Yes/No confirmation. Rows
        /// are read from the grid's current view, so the loop index follows the view's order.
        /// </summary>
        private void btGroupRemove_Click(object sender, RoutedEventArgs e)
        {
            string strConfirm = string.Empty;
            if (htCurrentMutiMsg.Contains("M05"))
                strConfirm = htCurrentMutiMsg["M05"].ToString();
            else
                strConfirm = "Are you sure you want to detele?";

            if (MessageBox.Show(strConfirm, "", System.Windows.MessageBoxButton.YesNo).Equals(System.Windows.MessageBoxResult.Yes))
            {

            DataView dv = dgGroup.ItemsSource as DataView;
            DataTable _dtDGitem = CommonFunction.DataviewToDatatable(dv);
            string strSQL = string.Empty;
            ListDictionary DBPar = new ListDictionary();
            // Link rows in l_dev_group are deleted before the c_Group row because their Groupid is
            // looked up by GroupName in c_Group. In the reverse order the subselect would find
            // nothing. Only checked rows add parameters: checking rows 1 and 3 binds @GroupName1
            // and @GroupName3.
            for (int i = 0; i < _dtDGitem.Rows.Count; i++)
            {
                if (_dtDGitem.Rows[i]["Remove"].Equals(true))
                {
                    strSQL += " delete from l_dev_group ";
                    strSQL += " where  Groupid=(select Groupid from c_Group where GroupName=@GroupName" + i + "); ";
                    strSQL += " delete from c_Group ";
                    strSQL += " where  GroupName=@GroupName" + i + "; ";
                    DBPar.Add("GroupName" + i, _dtDGitem.Rows[i]["GroupName"].ToString());
                }
            }
            // An empty statement means no row was checked, so nothing is sent and a message asks
            // for a selection.
            if (!strSQL.Equals(string.Empty))
            {
                bool bResult = API.DB.UpdateDB(strSQL, DBPar);
                if(bResult)
                    LoadGroupInfo();
            }
            else
            {
                if (htCurrentMutiMsg.Contains("M06"))
                    System.Windows.MessageBox.Show(htCurrentMutiMsg["M06"].ToString());
                else
                    System.Windows.MessageBox.Show("Please select at least one device.");
            }
        }

        }

        

        /// <summary>
        /// Keeps a single GroupAdd window. A new one is created when none exists or the last one is
        /// no longer visible; otherwise the open one is brought to the front.
        /// </summary>
        private void btGroupAdd_Click(object sender, RoutedEventArgs e)
        {
            if (GroupAdd == null || GroupAdd.IsVisible == false)
            {
                GroupAdd = new Group.GroupAdd(this);
                GroupAdd.Show();
            }
            else
                GroupAdd.Activate();
        }

        /// <summary>
        /// Header checkbox: sets Remove on every loaded row to the header's state, then rebinds the
        /// grid to dtGroupLoad.
        /// </summary>
        private void cbSubGroup_Click(object sender, RoutedEventArgs e)
        {
            if (cbSubGroup.IsChecked == true)
            {
                for (int i = 0; i < dtGroupLoad.Rows.Count; i++)
                {
                    dtGroupLoad.Rows[i]["Remove"] = true;
                }
            }
            else
            {
                for (int i = 0; i < dtGroupLoad.Rows.Count; i++)
                {
                    dtGroupLoad.Rows[i]["Remove"] = false;
                }
            }
            dgGroup.DataContext = dtGroupLoad;
        }

        /// <summary>
        /// Keeps the header checkbox in step with the rows, checking it only when no row has Remove
        /// false. With an empty table the loop never runs, so the header ends up checked.
        /// </summary>
        private void cbSubGroupItem_Click(object sender, RoutedEventArgs e)
        {
            bool bCheckAll = true;
            for (int i = 0; i < dtGroupLoad.Rows.Count; i++)
            {
                // Equals(false) compares the boxed cell value, so a row counts as unchecked only
                // when Remove holds the bool false. The column's default of false gives new rows
                // that value.
                if (dtGroupLoad.Rows[i]["Remove"].Equals(false))
                {
                    bCheckAll = false;
                    break;
                }
            }
            if (bCheckAll)
                cbSubGroup.IsChecked = true;
            else
                cbSubGroup.IsChecked = false;
        }

        /// <summary>
        /// Reloads dtGroupLoad from c_group and binds it to dgGroup. DevList must exist before the
        /// worker starts, because BwDeviceList_DoWork writes into it for each row. Remove is added
        /// as a non-null column defaulting to false, so rows start unchecked.
        /// </summary>
        public void LoadGroupInfo()
        {
            dtGroupLoad = LoadGroup();
            DataColumn newDcDevList = new DataColumn();
            if (!dtGroupLoad.Columns.Contains("DevList"))
            {
                newDcDevList = new DataColumn();
                newDcDevList.DataType = Type.GetType("System.String");
                newDcDevList.AllowDBNull = true;
                newDcDevList.Caption = "DevList";
                newDcDevList.ColumnName = "DevList";
                dtGroupLoad.Columns.Add(newDcDevList);
            }
            // Fills DevList on a worker thread. The grid is bound again from ProgressChanged once
            // all rows have been filled. A table loaded while the worker runs is filled once it
            // has completed (BwDeviceList_RunWorkerCompleted).
            if (!BwDeviceList.IsBusy) BwDeviceList.RunWorkerAsync();

            DataColumn newDcRemove = new DataColumn();
            if (!dtGroupLoad.Columns.Contains("Remove"))
            {
                newDcRemove = new DataColumn();
                newDcRemove.DataType = Type.GetType("System.Boolean");
                newDcRemove.AllowDBNull = false;
                newDcRemove.Caption = "Remove";
                newDcRemove.ColumnName = "Remove";
                newDcRemove.DefaultValue = false;
                dtGroupLoad.Columns.Add(newDcRemove);
            }

            dgGroup.DataContext = dtGroupLoad;
        }

        /// <summary>
        /// Returns every subgroup's Groupid, Groupname and Description, unfiltered and unsorted.
        /// </summary>
        private DataTable LoadGroup()
        {
            string strSQL = string.Empty;
            strSQL += " select Groupid, Groupname, Description ";
            strSQL += " from c_group ";
            ListDictionary DBPar = new ListDictionary();
            return API.DB.SelectDB(strSQL, DBPar);
        }

        /// <summary>
        /// Returns the alias names of devices linked to one group, sorted by alias. The WHERE on
        /// l.GroupID drops devices without a matching link row, so only linked devices come back
        /// despite the left join.
        /// </summary>
        private DataTable GetLinkDevGroup(string GroupID)
        {
            string strSQL = string.Empty;
            strSQL += " select d.aliasname  ";
            strSQL += " from c_device d ";
            strSQL += " left join l_dev_group l on d.DeviceID =l.DeviceID ";
            strSQL += " where l.GroupID=@groupid ";
            strSQL += " order by d.aliasname ";
            ListDictionary DBPar = new ListDictionary();
            DBPar.Add("groupid", GroupID);
            return API.DB.SelectDB(strSQL, DBPar);
        }
        /// <summary>
        /// Raised once, by ReportProgress(100) at the end of DoWork. Rebinding dgGroup lets it pick
        /// up the DevList values written during the run.
        /// </summary>
        void BwDeviceList_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            dgGroup.DataContext = dtGroupLoad;
        }

        /// <summary>
        /// Walks the captured table, queries each group's linked devices and joins their alias
        /// names with ", " into DevList. The text is built on the worker thread; only the write
        /// into the row is marshalled.
        /// </summary>
        void BwDeviceList_DoWork(object sender, DoWorkEventArgs e)
        {
            DataTable dtLoad = new DataTable();
            string strDevList = string.Empty;
            // The table loaded when the worker started; a reload replaces dtGroupLoad, not this.
            DataTable dtGroup = dtGroupLoad;
            // e.Result carries the table this run filled. RunWorkerCompleted compares it with
            // dtGroupLoad to see whether a newer table still needs filling.
            e.Result = dtGroup;
            for (int i=0; i<dtGroup.Rows.Count; i++)
            {
                dtLoad = GetLinkDevGroup(dtGroup.Rows[i]["Groupid"].ToString());
                strDevList = string.Empty;

                // The separator is skipped after the last name. Aliases A, B and C give "A, B, C",
                // a single alias gives "A", and a group with no linked devices gets an empty
                // DevList.
                for (int j=0; j<dtLoad.Rows.Count;j++)
                {
                    if (!(dtLoad.Rows.Count == j + 1))
                        strDevList = strDevList +dtLoad.Rows[j]["aliasname"].ToString()+", ";
                    else
                        strDevList += dtLoad.Rows[j]["aliasname"].ToString();
                }
                // The row is written on the UI thread, which owns the table that the grid shows.
                Dispatcher.Invoke(new Action(() => dtGroup.Rows[i]["DevList"] = strDevList));
            }
            BwDeviceList.ReportProgress(100);
        }

        /// <summary>A subgroup list loaded while the worker ran is filled now.</summary>
        void BwDeviceList_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs again only when this run ended without error and dtGroupLoad is no longer the
            // table it filled. LoadGroupInfo does not start the worker while it is busy, so this
            // is where a newer table gets its DevList.
            if (e.Error == null && e.Result != dtGroupLoad) BwDeviceList.RunWorkerAsync();
        }

        /// <summary>
        /// Saves TbDefGroupName as the default group name for CurrentUUID in c_defaultsetting. The
        /// row is inserted, or only GroupName is updated when the key already exists.
        /// </summary>
        private void UpdateGroupDefault(bool bNotice)
        {
            ListDictionary DBPar = new ListDictionary()
            {
                {"GroupName", TbDefGroupName.Text},{"UUID", CurrentUUID}
            };
            string strSQL = string.Empty;
            strSQL += " insert into c_defaultsetting set ";
            strSQL += " DefaultType='Group', UUID=@UUID, ";
            strSQL += " GroupName=@GroupName ";
            strSQL += " on DUPLICATE key update ";
            strSQL += " GroupName=@GroupName ";
            // The appended SQL comment does not change what the database runs. It only marks the
            // text passed to UpdateDB when bNotice is false.
            if (!bNotice)
                strSQL += " /*Without Msg*/ ";
            API.DB.UpdateDB(strSQL, DBPar);
        }

        private void tbkGroupUploadSample_MouseUpEvent(object sender, EventArgs e)
        {
            CommonFunction.OpenGroupSample();
        }

        /// <summary>
        /// Opens a .txt file picker and keeps the old path when the dialog returns an empty string.
        /// </summary>
        private void tbGroupBatchPath_MouseUpEvent(object sender, EventArgs e)
        {
            string _path = CommonFunction.GetOpenFileDialog(".txt", "txt Files |*.txt;");
            if (_path.Length > 0)
                tbGroupBatchPath.Text = _path;
        }
        #endregion

        #region #Bookmark

        /// <summary>
        /// Loads the bookmark tab's data. The bookmark grid is loaded only while dtBmLoad has no
        /// rows.
        /// </summary>
        private void TabBm_Clicked(object sender, MouseButtonEventArgs e)
        {
            // The default bookmark name is refreshed on every tab click, taken from the first row
            // of the "Bookmark" default setting when there is one.
            DataTable dtLoad = CommonFunction.LoadDefaultSetting("Bookmark");
            if (dtLoad.Rows.Count > 0)
                TbDefBmName.Text = dtLoad.Rows[0]["BookmarkName"].ToString();

            // An already filled grid is not reloaded here; later reloads come from LoadBmInfo
            // calls after batch uploads and removals.
            if (dtBmLoad.Rows.Count <= 0)
                LoadBmInfo();
        }

        /// <summary>
        /// Bookmark counterpart of btGroupRemove_Click. It confirms, collects the checked rows of
        /// the grid's view, deletes their l_group_bookmark links before the c_Bookmark rows, and
        /// reloads on success. The link delete must come first, since its Bookmarkid is looked up
        /// by name in c_Bookmark.
        /// </summary>
        private void btBmRemove_Click(object sender, RoutedEventArgs e)
        {
            string strConfirm = string.Empty;
            if (htCurrentMutiMsg.Contains("M05"))
                strConfirm = htCurrentMutiMsg["M05"].ToString();
            else
                strConfirm = "Are you sure you want to detele?";

            if (MessageBox.Show(strConfirm, "", System.Windows.MessageBoxButton.YesNo).Equals(System.Windows.MessageBoxResult.Yes))
            {

                DataView dv = dgBm.ItemsSource as DataView;
                DataTable _dtDGitem = CommonFunction.DataviewToDatatable(dv);
                string strSQL = string.Empty;
                ListDictionary DBPar = new ListDictionary();
                for (int i = 0; i < _dtDGitem.Rows.Count; i++)
                {
                    if (_dtDGitem.Rows[i]["Remove"].Equals(true))
                    {
                        strSQL += " delete from l_group_bookmark ";
                        strSQL += " where  Bookmarkid=(select Bookmarkid from c_Bookmark where BookmarkName=@BookmarkName" + i + "); ";
                        strSQL += " delete from c_Bookmark ";
                        strSQL += " where  BookmarkName=@BookmarkName" + i + "; ";
                        DBPar.Add("BookmarkName" + i, _dtDGitem.Rows[i]["BookmarkName"].ToString());
                    }
                }
                if (!strSQL.Equals(string.Empty))
                {
                    bool bResult = API.DB.UpdateDB(strSQL, DBPar);
                    if (bResult)
                        LoadBmInfo();
                    
                }
                else
                {
                    if (htCurrentMutiMsg.Contains("M06"))
                        System.Windows.MessageBox.Show(htCurrentMutiMsg["M06"].ToString());
                    else
                        System.Windows.MessageBox.Show("Please select at least one device.");
                }
            }

        }

        /// <summary>
        /// Header checkbox of the bookmark grid: copies its state into every row's Remove and
        /// rebinds dgBm.
        /// </summary>
        private void cbGroup_Click(object sender, RoutedEventArgs e)
        {
            if (cbGroup.IsChecked == true)
            {
                for (int i = 0; i < dtBmLoad.Rows.Count; i++)
                {
                    dtBmLoad.Rows[i]["Remove"] = true;
                }
            }
            else
            {
                for (int i = 0; i < dtBmLoad.Rows.Count; i++)
                {
                    dtBmLoad.Rows[i]["Remove"] = false;
                }
            }
            dgBm.DataContext = dtBmLoad;
        }

        /// <summary>
        /// Checks cbGroup only when every bookmark row has Remove set; an empty table leaves it
        /// checked.
        /// </summary>
        private void cbGroupItem_Click(object sender, RoutedEventArgs e)
        {
            bool bCheckAll = true;
            for (int i = 0; i < dtBmLoad.Rows.Count; i++)
            {
                if (dtBmLoad.Rows[i]["Remove"].Equals(false))
                {
                    bCheckAll = false;
                    break;
                }
            }
            if (bCheckAll)
                cbGroup.IsChecked = true;
            else
                cbGroup.IsChecked = false;
        }

        /// <summary>
        /// Saves the default bookmark with bNotice true, so no marker is appended to the statement.
        /// </summary>
        private void BtBmDefaultApply_Click(object sender, RoutedEventArgs e)
        {
            UpdateBmDefault(true);
        }

        /// <summary>
        /// Same single-window rule as btGroupAdd_Click, applied to BmAdd.
        /// </summary>
        private void BtBmAdd_Click(object sender, RoutedEventArgs e)
        {
            if (BmAdd == null || BmAdd.IsVisible == false)
            {
                BmAdd = new WPF_SignageUtility.Bookmark.BmAdd(this);
                BmAdd.Show();
            }
            else
                BmAdd.Activate();
        }

        /// <summary>
        /// Bookmark counterpart of BtGroupAddBatch_Click. The section between #Group# and
        /// #EndGroup# supplies "Group Name" and "Description" columns, which are upserted into
        /// c_bookmark as BookmarkName and Description.
        /// </summary>
        private void BtBmAddBatch_Click(object sender, RoutedEventArgs e)
        {
            DataTable GroupTable = new DataTable();
            String strSQL = string.Empty;
            try
            {
                FileInfo fi = new FileInfo(tbBmBatchPath.Text);
                if (fi.Exists)
                {
                    string BeginTag = "#Group#";
                    string EndTag = "#EndGroup#";
                    GroupTable = CommonFunction.TxtToDataTable(tbBmBatchPath.Text, 2, BeginTag, EndTag);
                    ListDictionary DBPar = new ListDictionary();
                    strSQL = string.Empty;
                    bool bResult = true;
                    if (GroupTable.Rows.Count > 0)
                    {
                        // Row index suffixes keep the parameters apart; the third row, for
                        // example, binds @BookmarkName2 and @Description2.
                        for (int i = 0; i < GroupTable.Rows.Count; i++)
                        {
                            DBPar.Add("BookmarkName" + i, GroupTable.Rows[i]["Group Name"].ToString());
                            DBPar.Add("Description" + i, GroupTable.Rows[i]["Description"].ToString());
                            strSQL += " insert into c_bookmark set ";
                            strSQL += " BookmarkName=@BookmarkName" + i + ", Description=@Description" + i + " ";
                            strSQL += " on DUPLICATE key update ";
                            strSQL += " BookmarkName=@BookmarkName" + i + ", Description=@Description" + i + "; ";
                        }
                        bResult = API.DB.UpdateDB(strSQL, DBPar);
                        if (bResult)
                        {
                            LoadBmInfo();
                            BindCurrentLang(cbMutiLang.Text);
                            UpdateDgLK();
                            SurplusLK();
                        }
                    }
                    else
                    {
                        if (htCurrentMutiMsg.Contains("M03"))
                            System.Windows.MessageBox.Show(htCurrentMutiMsg["M03"].ToString());
                        else
                            System.Windows.MessageBox.Show("This uploaded file is empty.");
                    }
                }
                else
                {
                    if (htCurrentMutiMsg.Contains("M04"))
                        System.Windows.MessageBox.Show(tbBmBatchPath.Text + "  " + htCurrentMutiMsg["M04"].ToString());
                    else
                        System.Windows.MessageBox.Show(tbBmBatchPath.Text + "  This file does not exist.");
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
               
            }
        }

        private void tbBmUploadSample_MouseUpEvent(object sender, EventArgs e)
        {
            CommonFunction.OpenBmSample();
        }

        private void tbBmBatchPath_MouseUpEvent(object sender, EventArgs e)
        {
            string _path = CommonFunction.GetOpenFileDialog(".txt", "txt Files |*.txt;");
            if (_path.Length > 0)
                tbBmBatchPath.Text = _path;
        }

        /// <summary>
        /// Stores TbDefBmName as the default bookmark for CurrentUUID, using the same
        /// insert-or-update and bNotice marker as UpdateGroupDefault.
        /// </summary>
        private void UpdateBmDefault(bool bNotice)
        {
            ListDictionary DBPar = new ListDictionary()
            {
                {"BookmarkName", TbDefBmName.Text},{"UUID", CurrentUUID}
            };

            string strSQL = string.Empty;
            strSQL += " insert into c_defaultsetting set ";
            strSQL += " DefaultType='Bookmark', UUID=@UUID, ";
            strSQL += " BookmarkName=@BookmarkName ";
            strSQL += " on DUPLICATE key update ";
            strSQL += " BookmarkName=@BookmarkName ";
            if (!bNotice)
                strSQL += " /*Without Msg*/ ";
            API.DB.UpdateDB(strSQL, DBPar);
        }

        /// <summary>
        /// Opens a BmUpdate window for the bookmark name of the selected row. With no selection
        /// IndexOf returns -1 and the first row is used instead.
        /// </summary>
        private void DgBm_RowDoubleClick(object sender, MouseButtonEventArgs e)
        {
            int _iRow = dgBm.Items.IndexOf(dgBm.SelectedItem);
            if (_iRow == -1)
            {
                _iRow = 0;
            }
            var drv = (DataRowView)dgBm.Items[_iRow];
            string BmName = drv.Row["BookmarkName"].ToString();
            WPF_SignageUtility.Bookmark.BmUpdate BmUpdate = new WPF_SignageUtility.Bookmark.BmUpdate(BmName, this);
            BmUpdate.Show();
        }
        /// <summary>
        /// Toggles Remove on the selected row, or on the first row when nothing is selected, by
        /// writing to the underlying DataRow.
        /// </summary>
        private void DgBm_RowClick(object sender, MouseButtonEventArgs e)
        {
            int _iRow = dgBm.Items.IndexOf(dgBm.SelectedItem);
            if (_iRow == -1)
            {
                _iRow = 0;
            }
            var drv = (DataRowView)dgBm.Items[_iRow];
            if (drv.Row["Remove"].Equals(false))
                drv.Row["Remove"] = true;
            else
                drv.Row["Remove"] = false;
        }

        /// <summary>
        /// Same as LoadGroupInfo, but for bookmarks. GroupList is added before BwGroupList starts,
        /// and Remove is added as a non-null boolean that defaults to false. BwGroupList works
        /// the same way as BwDeviceList.
        /// </summary>
        public void LoadBmInfo()
        {
            dtBmLoad = LoadBm();
            DataColumn newDcGroupList = new DataColumn();
            if (!dtBmLoad.Columns.Contains("GroupList"))
            {
                newDcGroupList = new DataColumn();
                newDcGroupList.DataType = Type.GetType("System.String");
                newDcGroupList.AllowDBNull = true;
                newDcGroupList.Caption = "GroupList";
                newDcGroupList.ColumnName = "GroupList";
                dtBmLoad.Columns.Add(newDcGroupList);
            }
            if (!BwGroupList.IsBusy) BwGroupList.RunWorkerAsync();

            DataColumn newDcRemove = new DataColumn();
            if (!dtBmLoad.Columns.Contains("Remove"))
            {
                newDcRemove = new DataColumn();
                newDcRemove.DataType = Type.GetType("System.Boolean");
                newDcRemove.AllowDBNull = false;
                newDcRemove.Caption = "Remove";
                newDcRemove.ColumnName = "Remove";
                newDcRemove.DefaultValue = false;
                dtBmLoad.Columns.Add(newDcRemove);
            }

            dgBm.DataContext = dtBmLoad;
        }

        /// <summary>
        /// Returns every bookmark's Bookmarkid, Bookmarkname and Description, unsorted.
        /// </summary>
        private DataTable LoadBm()
        {
            string strSQL = string.Empty;
            strSQL += " select Bookmarkid, Bookmarkname, Description ";
            strSQL += " from c_bookmark ";
            ListDictionary DBPar = new ListDictionary();
            return API.DB.SelectDB(strSQL, DBPar);
        }
        /// <summary>
        /// Rebinds dgBm after the worker's single ReportProgress(100), so the GroupList values
        /// appear.
        /// </summary>
        void BwGroupList_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            dgBm.DataContext = dtBmLoad;
        }

        /// <summary>
        /// Fills the GroupList column of the table captured at start. For each bookmark it queries
        /// the linked group names and joins them with ", ", so groups G1 and G2 give "G1, G2". Each
        /// row is written through Dispatcher.Invoke, which waits, so the captured i and
        /// strGroupList still hold this iteration's values.
        /// </summary>
        void BwGroupList_DoWork(object sender, DoWorkEventArgs e)
        {
            DataTable dtLoad = new DataTable();
            string strGroupList = string.Empty;
            DataTable dtBm = dtBmLoad;
            // Recorded so BwGroupList_RunWorkerCompleted can tell whether dtBmLoad was replaced
            // during the run.
            e.Result = dtBm;
            for (int i = 0; i < dtBm.Rows.Count; i++)
            {
                dtLoad = GetLinkGroupBm(dtBm.Rows[i]["Bookmarkid"].ToString());
                strGroupList = string.Empty;

                for (int j = 0; j < dtLoad.Rows.Count; j++)
                {
                    if (!(dtLoad.Rows.Count == j + 1))
                        strGroupList = strGroupList + dtLoad.Rows[j]["groupname"].ToString() + ", ";
                    else
                        strGroupList += dtLoad.Rows[j]["groupname"].ToString();
                }
                Dispatcher.Invoke(new Action(() => dtBm.Rows[i]["GroupList"] = strGroupList));
            }
            BwGroupList.ReportProgress(100);
        }

        /// <summary>A bookmark list loaded while the worker ran is filled now.</summary>
        void BwGroupList_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A run that ended with an error does not start another one here.
            if (e.Error == null && e.Result != dtBmLoad) BwGroupList.RunWorkerAsync();
        }
        /// <summary>
        /// Returns the names and ids of groups linked to one bookmark, sorted by name. The WHERE on
        /// l.bookmarkid keeps only groups that have a link row.
        /// </summary>
        private DataTable GetLinkGroupBm(string BmID)
        {
            string strSQL = string.Empty;
            strSQL += " select c.groupname, c.groupid  ";
            strSQL += " from c_group c ";
            strSQL += " left join l_group_bookmark l on l.groupid =c.groupid ";
            strSQL += " where l.bookmarkid=@bookmarkid ";
            strSQL += " order by c.groupname ";

            ListDictionary DBPar = new ListDictionary();
            DBPar.Add("bookmarkid", BmID);
            return API.DB.SelectDB(strSQL, DBPar);
        }
        #endregion

        #region#Home

        /// <summary>
        /// Reloads the home tree only while BwHomeConnStatus is idle. LoadHomeInfo replaces
        /// Categories and starts that worker, so a refresh during a run is ignored.
        /// </summary>
        private void BtRefreshHomeInfo_Click(object sender, RoutedEventArgs e)
        {
            if (!BwHomeConnStatus.IsBusy)
            {
                LoadHomeInfo();
            }
        }

        /// <summary>
        /// Builds Categories from the flat rows of dtGetHomeRawData. Each bookmark becomes one
        /// Category holding a Hashtable from group name to a Hashtable of devices keyed "1", "2",
        /// and so on, where each device is an ArrayList of alias then IP. The build relies on rows
        /// being sorted by bookmark and then group, so a change of name marks the end of a run.
        /// </summary>
        private void LoadHomeInfo()
        {
            dtHomeLoad = dtHomeBM();

            Hashtable htGroups = new Hashtable();
            Hashtable htDevices = new Hashtable();

            ArrayList alDevice = new ArrayList();

            Categories = new List<Category>();

            DataTable dtRawData = dtGetHomeRawData();
            string strCurBM = string.Empty, strCurGroup = string.Empty;
            // j is the next device key within the current group and restarts at 1 for each group.
            // Take rows (B1,G1,devA), (B1,G1,devB), (B1,G2,devC) and (B2,G3,no device). G1 gets
            // keys 1 and 2 and G2 gets key 1. The switch to B2 closes B1 with groups G1 and G2,
            // and the last row closes B2 with no groups, because G3 has no devices.
            for (int i = 0, j = 1; i < dtRawData.Rows.Count; i++)
            {
                // The bookmark is the same as on the previous row, or this is the first row, so
                // only the group can change.
                if (string.IsNullOrEmpty(strCurBM) || strCurBM.Equals(dtRawData.Rows[i]["bookmarkname"].ToString()))
                {
                    strCurBM = dtRawData.Rows[i]["bookmarkname"].ToString();
                    if (string.IsNullOrEmpty(strCurGroup) || strCurGroup.Equals(dtRawData.Rows[i]["groupname"].ToString()))
                    {
                        strCurGroup = dtRawData.Rows[i]["groupname"].ToString();
                        //Build Dep ---
                        if (!string.IsNullOrEmpty(dtRawData.Rows[i]["AliasName"].ToString()) && !string.IsNullOrEmpty(dtRawData.Rows[i]["IP"].ToString()))
                        {
                            // Rows whose alias or IP is empty, such as those of a group without
                            // linked devices, add no device entry.
                            alDevice.Add(dtRawData.Rows[i]["AliasName"].ToString());
                            alDevice.Add(dtRawData.Rows[i]["IP"].ToString());
                            htDevices.Add(j.ToString(), alDevice);
                            // A fresh ArrayList is needed because the previous one is now stored
                            // in htDevices.
                            alDevice = new ArrayList();
                            j = j + 1;
                        }
                        //Build Dep End---
                    }
                    else
                    {
                        // The finished group is stored only when it has at least one device, so
                        // groups without devices do not appear in the tree.
                        if (htDevices.Count > 0)
                            htGroups.Add(strCurGroup, htDevices);

                        strCurGroup = dtRawData.Rows[i]["groupname"].ToString();
                        j = 1;
                        htDevices = new Hashtable();
                        if (!string.IsNullOrEmpty(dtRawData.Rows[i]["AliasName"].ToString()) && !string.IsNullOrEmpty(dtRawData.Rows[i]["IP"].ToString()))
                        {
                            alDevice.Add(dtRawData.Rows[i]["AliasName"].ToString());
                            alDevice.Add(dtRawData.Rows[i]["IP"].ToString());
                            htDevices.Add(j.ToString(), alDevice);
                            alDevice = new ArrayList();
                            j = j + 1;
                        }
                    }
                }
                else
                {
                    // The bookmark changed: the current group and bookmark are closed, then both
                    // are started again from this row.
                    if (htDevices.Count > 0)
                        htGroups.Add(strCurGroup, htDevices);
                    j = 1;
                    htDevices = new Hashtable();
                    // Each Category keeps its own group table, because htGroups is replaced right
                    // after it is handed over.
                    Categories.Add(new Category(strCurBM, htGroups));
                    htGroups = new Hashtable();
                    strCurBM = dtRawData.Rows[i]["bookmarkname"].ToString();
                    strCurGroup = dtRawData.Rows[i]["groupname"].ToString();
                    if (string.IsNullOrEmpty(strCurGroup) || strCurGroup.Equals(dtRawData.Rows[i]["groupname"].ToString()))
                    {
                        strCurGroup = dtRawData.Rows[i]["groupname"].ToString();
                        //Build Dep ---
                        if (!string.IsNullOrEmpty(dtRawData.Rows[i]["AliasName"].ToString()) && !string.IsNullOrEmpty(dtRawData.Rows[i]["IP"].ToString()))
                        {
                            alDevice.Add(dtRawData.Rows[i]["AliasName"].ToString());
                            alDevice.Add(dtRawData.Rows[i]["IP"].ToString());
                            htDevices.Add(j.ToString(), alDevice);
                            alDevice = new ArrayList();
                            j = j + 1;
                        }
                        //Build Dep End---
                    }
                    else
                    {
                        htGroups.Add(strCurGroup, htDevices);
                        strCurGroup = dtRawData.Rows[i]["groupname"].ToString();
                        j = 1;
                        htDevices = new Hashtable();
                        if (!string.IsNullOrEmpty(dtRawData.Rows[i]["AliasName"].ToString()) && !string.IsNullOrEmpty(dtRawData.Rows[i]["IP"].ToString()))
                        {
                            alDevice.Add(dtRawData.Rows[i]["AliasName"].ToString());
                            alDevice.Add(dtRawData.Rows[i]["IP"].ToString());
                            htDevices.Add(j.ToString(), alDevice);
                            alDevice = new ArrayList();
                            j = j + 1;
                        }
                    }
                }
                // On the last row the open group and bookmark are closed here, since no later row
                // will change a name to trigger it.
                if (dtRawData.Rows.Count == i + 1)
                {
                    if (htDevices.Count > 0)
                        htGroups.Add(strCurGroup, htDevices);
                    strCurGroup = dtRawData.Rows[i]["groupname"].ToString();
                    j = 1;
                    htDevices = new Hashtable();
                    Categories.Add(new Category(strCurBM, htGroups));
                    htGroups = new Hashtable();
                }
            }
            // The worker starts after Categories is built; its progress handler binds Categories
            // to tvtest.
            if(!BwHomeConnStatus.IsBusy)
                BwHomeConnStatus.RunWorkerAsync();
            // Setting DataContext to the window lets bindings reach Categories and the window's
            // other properties.
            this.DataContext = this;
        }

        /// <summary>
        /// Returns one row per bookmark, group and device. Bookmarks are left-joined to their
        /// linked groups and then to those groups' devices, so bookmarks without groups and groups
        /// without devices still appear, with null columns. The outer ORDER BY bookmarkname,
        /// groupname, aliasname keeps each bookmark's and group's rows adjacent, which LoadHomeInfo
        /// depends on.
        /// </summary>
        private DataTable dtGetHomeRawData()
        {
            DataTable dtLoad=new DataTable();
            ListDictionary DBPar = new ListDictionary();

            string strSQL = string.Empty;
            strSQL += " select a.bookmarkname, a.groupname,d.AliasName, d.IP ";
            strSQL += " from ( ";
	        strSQL += " select b.bookmarkname, g.groupname, g.groupid ";
            strSQL += " from (select bookmarkname, bookmarkid from c_bookmark order by bookmarkname)b ";
            strSQL += " left join (select c.groupname, c.groupid, l.bookmarkid   from c_group c  left join l_group_bookmark l on l.groupid =c.groupid   order by c.groupname)g ";
            strSQL += " on b.bookmarkid=g.bookmarkid ";
            strSQL += " )a ";
            strSQL += " left join (select l.GroupID, l.deviceid, c.AliasName, c.IP from l_dev_group l left join c_device c on l.DeviceID =c.DeviceID)d ";
            strSQL += " on a.groupid=d.groupid order by a.bookmarkname, a.groupname, d.aliasname ";
            
            dtLoad = API.DB.SelectDB(strSQL, DBPar);
            return dtLoad;
        }


        private DataTable LoadHome()
        {
            string strSQL = string.Empty;
            strSQL += " select Groupname, groupid ";
            strSQL += " from c_group order by groupname";
            ListDictionary DBPar = new ListDictionary();
            return API.DB.SelectDB(strSQL, DBPar);
        }

        /// <summary>
        /// Opens TaskHistory for the device whose IP is held in the clicked button's ToolTip, so
        /// that tooltip must carry the IP text.
        /// </summary>
        private void btHomeECD_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Button bt = (System.Windows.Controls.Button)sender;
            string strIP = bt.ToolTip.ToString();
            TaskHistory TaskHistory = new TaskHistory(strIP);
            TaskHistory.Show();
        }

        /// <summary>
        /// Returns bookmark names and ids sorted by name; LoadHomeInfo stores the result in
        /// dtHomeLoad.
        /// </summary>
        private DataTable dtHomeBM()
        {
            string strSQL = string.Empty;
            strSQL += " select bookmarkname, bookmarkid ";
            strSQL += " from c_bookmark order by bookmarkname";
            ListDictionary DBPar = new ListDictionary();
            return API.DB.SelectDB(strSQL, DBPar);
        }

        private DataTable GetDeviceInfo(string GroupId)
        {
            string strSQL = string.Empty;
            strSQL += " select l.deviceid, c.AliasName, c.IP  ";
            strSQL += " from l_dev_group l left join c_device c on l.DeviceID =c.DeviceID ";
            strSQL += " where l.groupid=@groupid ";
            ListDictionary DBPar = new ListDictionary();
            DBPar.Add("groupid", GroupId);
            return API.DB.SelectDB(strSQL, DBPar);
        }

        /// <summary>
        /// Drives the loading state. At 0 it disables the refresh button, gdDS and btLangApply and
        /// shows all three spinners. At 100 it rebinds tvtest to Categories, re-enables the refresh
        /// button and hides the home spinner. Other percentages change nothing.
        /// </summary>
        private void BwHomeConnStatus_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage == 100)
            {
                tvtest.Items.Refresh();
                tvtest.ItemsSource = Categories;
                btRefreshHomeInfo.IsEnabled = true;   
                imgHomeLoading.Visibility = Visibility.Hidden;
                // gdDS, btLangApply and the other two spinners are shared with BwConnStatus,
                // bwLoading and bwLang, so they are re-enabled only when none of those workers is
                // still running.
                if (!BwConnStatus.IsBusy && !bwLoading.IsBusy && !bwLang.IsBusy)
                {
                    gdDS.IsEnabled = true;
                    btLangApply.IsEnabled = true;
                    imgLoading.Visibility = Visibility.Hidden;
                    imgLangLoading.Visibility = Visibility.Hidden;
                }
                
            }
            else if(e.ProgressPercentage == 0)
            {
                btRefreshHomeInfo.IsEnabled = false;
                gdDS.IsEnabled = false;
                btLangApply.IsEnabled = false;
                imgHomeLoading.Visibility = Visibility.Visible;
                imgLoading.Visibility = Visibility.Visible;
                imgLangLoading.Visibility = Visibility.Visible;
            }
        }
        #endregion

    }


}

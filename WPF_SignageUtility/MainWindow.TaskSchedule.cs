/*
 * Builds and runs upload tasks for signage devices, working from the task-channel, task-bookmark,
 * group and device tables filtered by the current UUID. loadTask fills up to five UI slots from
 * unfinished tasks and records which slot holds which task in ltTaskCorrespond. Timer_Execute then
 * starts that slot's background worker once its schedule is due. Other helpers do the groundwork
 * for those tasks: they turn AVI files into RAW files, list a task's files and target device IPs,
 * write task-device links and bookmark links, and count the remaining licences. The lists
 * alTaskDoWork, alTaskFail and alTaskFileOut, together with ltFilePath, are shared between these
 * methods.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Xceed.Wpf.Toolkit;
using WPF_SignageUtility.API;
using MessageBox = System.Windows.MessageBox;



namespace WPF_SignageUtility
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Returns a two-item list for a task. Item 0 is the folder of the first channel file, with
        /// no trailing backslash. Item 1 is a readable text listing the file names grouped by
        /// channel. Example: rows (1,"C:\m\a.avi"), (1,"C:\m\b.png") and (2,"C:\m\c.avi") give
        /// folder "C:\m" and a text with a "Channel 1" heading over a.avi and b.png, then a
        /// "Channel 2" heading over c.avi. With no rows, the folder is "" and the text is only the
        /// header line.
        /// </summary>
        private ArrayList ExecutionFile(String TaskID)
        {
            ArrayList alResult = new ArrayList();

            String SQL = String.Empty;
            // The rows must come sorted by channel and then sequence. The grouping below only
            // compares each row with the channel seen last.
            SQL += " select * from l_task_channel " +
                "where taskid=@taskid and UUID=@UUID " +
                " order by channel, sequence ";


            ListDictionary ltParameter = new ListDictionary();
            ltParameter.Add("taskid", TaskID);
            ltParameter.Add("UUID", CurrentUUID);

            // Get files under each task from task_channel table
            DataTable dtTaskChannel = DB.SelectDB(SQL, ltParameter);

            String strFileList = String.Empty;
            strFileList += "Signage info:" + "\r\n";
            String currentChannel = String.Empty;
            String strFolder = String.Empty;
            for (int i = 0; i < dtTaskChannel.Rows.Count; i++)
            {
                // The first row opens the first heading and sets the folder. It then falls through
                // to the equality branch, which adds its file name.
                if (i == 0)
                {
                    currentChannel = dtTaskChannel.Rows[i]["Channel"].ToString();
                    strFileList += "\tChannel " + currentChannel + ": " + "\r\n";
                    // Everything before the last backslash. A file name with no backslash makes
                    // LastIndexOf return -1, and Substring then throws.
                    strFolder = dtTaskChannel.Rows[i]["FileName"].ToString().Substring(0, dtTaskChannel.Rows[i]["FileName"].ToString().LastIndexOf("\\"));
                }

                // A new heading starts whenever the channel differs from the previous one, so
                // "10" after "1" gets its own.
                if (dtTaskChannel.Rows[i]["Channel"].ToString().Equals(currentChannel))
                {
                    // Everything after the last backslash. For example, "C:\m\a.avi" gives
                    // "a.avi".
                    strFileList += "\t\t" + dtTaskChannel.Rows[i]["FileName"].ToString().Substring(dtTaskChannel.Rows[i]["FileName"].ToString().LastIndexOf("\\") + 1, (dtTaskChannel.Rows[i]["FileName"].ToString().Length - (dtTaskChannel.Rows[i]["FileName"].ToString().LastIndexOf("\\") + 1))) + "\r\n";
                }
                else
                {
                    // Moves to the new channel, writes its heading, then writes the row's file
                    // name under it.
                    currentChannel = dtTaskChannel.Rows[i]["Channel"].ToString();
                    strFileList += "\tChannel " + currentChannel + ": " + "\r\n";
                    strFileList += "\t\t" + dtTaskChannel.Rows[i]["FileName"].ToString().Substring(dtTaskChannel.Rows[i]["FileName"].ToString().LastIndexOf("\\") + 1, (dtTaskChannel.Rows[i]["FileName"].ToString().Length - (dtTaskChannel.Rows[i]["FileName"].ToString().LastIndexOf("\\") + 1))) + "\r\n";
                }
            }

            alResult.Add(strFolder);

            alResult.Add(strFileList);
            return alResult;
        }

        /// <summary>
        /// Rebuilds the status log block by block and keeps only completed blocks. Each copied
        /// value is stored as a string in a table with the same schema.
        /// </summary>
        public static DataTable ReorderExecution(DataTable dt)
        {
            // Clone copies only the columns. The result starts with no rows.
            DataTable dtCloned = dt.Clone();
            int cRow;
            int lastRow;

            cRow = 0;
            // lastRow holds the index of the previous marker. It starts at -1 so that the first
            // block reaches back to row 0.
            lastRow = -1;
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Each "Conversion Completed" row closes a block. The rows from that row back to
                // just after the previous marker are copied newest first. Example with markers at
                // 2 and 5: rows 2,1,0 then 5,4,3 are copied. Rows after the last marker are never
                // copied.
                if (dt.Rows[i]["Status"].ToString().Contains("Conversion Completed"))
                {
                    cRow = i;
                    for (int j = cRow; j > lastRow; j--)
                    {
                        DataRow dr = dtCloned.NewRow();
                        dr["Status"] = dt.Rows[j]["Status"].ToString();
                        dr["IP"] = dt.Rows[j]["IP"].ToString();
                        dr["Remark"] = dt.Rows[j]["Remark"].ToString();
                        dr["StartTime"] = dt.Rows[j]["StartTime"].ToString();
                        dr["EndTime"] = dt.Rows[j]["EndTime"].ToString();
                        dr["TimeStamp"] = dt.Rows[j]["TimeStamp"].ToString();
                        dtCloned.Rows.Add(dr);
                    }
                    lastRow = i;
                }
            }

            return dtCloned;
        }

        private String GetSnapshotPos(String TaskID, String IP)
        {
            String SnapPos = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            SnapPos += "\\Snapshot";
            Directory.CreateDirectory(SnapPos);
            String SnapPath = SnapPos + "\\" + TaskID + "_" + IP.Replace(".", "-") + ".png";

            FileInfo fSnapPos = new FileInfo(SnapPath);
            if (!fSnapPos.Exists)
            {
                SnapPath = "None";
            }
            return SnapPath;
        }

        /// <summary>
        /// Maps each sequence number in one channel to a two-item list of [display file name, dwell
        /// time]. An AVI becomes its ".raw" name with an int 0 dwell time, since it is shown as
        /// converted RAW. Other files keep their name and the DwellTime column as a string. Two
        /// rows with the same sequence in one channel make Hashtable.Add throw.
        /// </summary>
        private Hashtable LinkChannelFile(String channel, DataTable dt)
        {
            Hashtable htTmp = new Hashtable();
            String displayFile = String.Empty;
            String dwellTime = String.Empty;
            String sequence = String.Empty;
            ArrayList fileInfo = new ArrayList();

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                if (dt.Rows[i]["Channel"].ToString().Equals(channel))
                {
                    fileInfo = new ArrayList();
                    // The match is case-sensitive. A file ending in ".AVI" takes the other branch
                    // and keeps its dwell time.
                    if (dt.Rows[i]["FileName"].ToString().Contains(".avi"))
                    {
                        sequence = dt.Rows[i]["Sequence"].ToString();
                        displayFile = dt.Rows[i]["FileName"].ToString().Substring(dt.Rows[i]["FileName"].ToString().LastIndexOf("\\") + 1, (dt.Rows[i]["FileName"].ToString().Length - (dt.Rows[i]["FileName"].ToString().LastIndexOf("\\") + 1)));
                        // Replace changes every ".avi" in the bare file name, not only the
                        // extension.
                        displayFile = displayFile.Replace(".avi", ".raw");
                        fileInfo.Add(displayFile);
                        fileInfo.Add(0);
                        htTmp.Add(sequence, fileInfo);
                    }
                    else
                    {
                        sequence = dt.Rows[i]["Sequence"].ToString();
                        displayFile = dt.Rows[i]["FileName"].ToString().Substring(dt.Rows[i]["FileName"].ToString().LastIndexOf("\\") + 1, (dt.Rows[i]["FileName"].ToString().Length - (dt.Rows[i]["FileName"].ToString().LastIndexOf("\\") + 1)));
                        dwellTime = dt.Rows[i]["DwellTime"].ToString();
                        fileInfo.Add(displayFile);
                        fileInfo.Add(dwellTime);
                        htTmp.Add(sequence, fileInfo);
                    }
                }
            }

            return htTmp;
        }

        /// <summary>
        /// Edits the given document in place and returns the same instance. Under each child of the
        /// root Views element, it sets Order and Layout to the given values and turns Stretch off.
        /// The document must have a root Views element; otherwise viewsNode is null and reading
        /// ChildNodes throws.
        /// </summary>
        private System.Xml.XmlDocument NewLayoutXML(System.Xml.XmlDocument xml, String ResetOrder, String NewLayout)
        {
            System.Xml.XmlNode viewsNode = xml.SelectSingleNode("/Views");
            System.Xml.XmlNodeList nl = viewsNode.ChildNodes;

            foreach (System.Xml.XmlNode node in nl)
            {
                for (int i = 0; i < node.ChildNodes.Count; i++)
                {
                    if (node.ChildNodes[i].Name == "Order")
                    {
                        node.ChildNodes[i].InnerText = ResetOrder;
                    }
                    if (node.ChildNodes[i].Name == "Layout")
                    {
                        node.ChildNodes[i].InnerText = NewLayout;
                    }
                    if (node.ChildNodes[i].Name == "Stretch")
                    {
                        node.ChildNodes[i].InnerText = "false";
                    }
                }
            }

            return xml;
        }

        /// <summary>
        /// Converts every AVI in a task to RAW and returns false as soon as one conversion fails.
        /// Files that are locked on the first pass are retried later. It also records the task's
        /// folder, with its trailing backslash, in ltFilePath the first time it sees the task.
        /// </summary>
        private Boolean FiletoRaw(String TaskID)
        {
            Boolean toRaw = true;

            DataTable dtAllTaskChannel = new DataTable();
            String SQL = String.Empty;

            SQL += " select * from l_task_channel where taskid=@taskid and UUID=@UUID order by channel, Sequence ";

            ListDictionary ltParameter = new ListDictionary();
            ltParameter.Add("taskid", TaskID);
            ltParameter.Add("UUID", CurrentUUID);

            dtAllTaskChannel = DB.SelectDB(SQL, ltParameter);

            Hashtable htLockFile = new Hashtable();
            FileInfo fConvertFile;
            String convertFile = String.Empty;

            for (int i = 0; i < dtAllTaskChannel.Rows.Count; i++)
            {

                // Only the first row's folder is stored. Later rows in other folders do not change
                // the entry.
                if (!ltFilePath.Contains(TaskID))
                {
                    String path = dtAllTaskChannel.Rows[i]["FileName"].ToString().Substring(0, dtAllTaskChannel.Rows[i]["FileName"].ToString().LastIndexOf("\\") + 1);
                    ltFilePath.Add(TaskID, path);
                }

                if (dtAllTaskChannel.Rows[i]["FileName"].ToString().Contains(".avi"))
                {
                    convertFile = dtAllTaskChannel.Rows[i]["FileName"].ToString();
                    fConvertFile = new FileInfo(convertFile);

                    //wait 0~4s for avoid multiple device at the same time.
                    double dNow = DateTime.Now.ToOADate();
                    // The hash of the current OLE-automation time string, reduced modulo 5, gives
                    // a sleep of 0 to 4 whole seconds.
                    int sleepSeconds = Math.Abs(dNow.ToString().GetHashCode());
                    sleepSeconds = sleepSeconds % 5;
                    System.Threading.Thread.Sleep(sleepSeconds * 1000);

                    if (CommonFunction.IsFileLocked(fConvertFile))
                    {
                        // Keeps the time the file was first seen locked. The retry loop below
                        // compares the RAW file's write time against it.
                        if (!htLockFile.Contains(convertFile))
                        {
                            htLockFile.Add(convertFile, DateTime.Now);
                        }
                    }
                    else
                    {
                        toRaw = AviToRaw(convertFile);
                    }
                }

                // toRaw changes only after a conversion, so a row without an AVI just carries the
                // previous result forward.
                if (!toRaw)
                {
                    return false;
                }
            }


            ArrayList alTmp = new ArrayList();

            // Polls once a second until no locked files remain. A file leaves the table only once
            // it is unlocked and its RAW file was last written after the time it was first seen
            // locked. An unlocked file whose RAW is older is converted again in the same pass.
            // That new RAW normally lets the file be removed on the next pass.
            while (htLockFile.Count > 0)
            {
                foreach (String vFile in htLockFile.Keys)
                {
                    convertFile = vFile;
                    fConvertFile = new FileInfo(convertFile);
                    if (!CommonFunction.IsFileLocked(fConvertFile))
                    {
                        if (DateTime.Compare(File.GetLastWriteTime(convertFile.Replace(".avi", ".raw")), (DateTime)htLockFile[convertFile]) > 0)
                        {
                            alTmp.Add(convertFile);
                        }
                        else
                        {
                            toRaw = AviToRaw(convertFile);
                            if (!toRaw)
                            {
                                return false;
                            }
                        }
                    }
                }

                // Entries are removed after the foreach loop has finished. Removing them from
                // htLockFile while its Keys are being enumerated would throw.
                for (int i = 0; i < alTmp.Count; i++)
                {
                    if (htLockFile.Contains(alTmp[i].ToString()))
                        htLockFile.Remove(alTmp[i].ToString());
                }

                System.Threading.Thread.Sleep(1000);
            }



            return toRaw;
        }

        /// <summary>
        /// Lists every file path of the task in sequence order across all channels, with the AVI
        /// paths given by their ".raw" names. Example: "D:\v\a.avi" becomes "D:\v\a.raw".
        /// </summary>
        private ArrayList TaskAllFile(String TaskID)
        {
            ArrayList alFile = new ArrayList();
            DataTable dtAllTaskChannel = new DataTable();
            String SQL = String.Empty;

            SQL += " select * from l_task_channel where taskid=@taskid and UUID=@UUID order by Sequence ";

            ListDictionary ltParameter = new ListDictionary();
            ltParameter.Add("taskid", TaskID);
            ltParameter.Add("UUID", CurrentUUID);

            dtAllTaskChannel = DB.SelectDB(SQL, ltParameter);

            for (int i = 0; i < dtAllTaskChannel.Rows.Count; i++)
            {
                if (dtAllTaskChannel.Rows[i]["FileName"].ToString().Contains(".avi"))
                    alFile.Add(dtAllTaskChannel.Rows[i]["FileName"].ToString().Replace(".avi", ".raw"));
                else
                    alFile.Add(dtAllTaskChannel.Rows[i]["FileName"].ToString());
            }

            return alFile;
        }

        /// <summary>
        /// Timer tick. It reads the working-flow folder from the text box, then for each loaded
        /// slot decides whether to start that slot's background worker. A slot starts only when its
        /// worker is idle, the slot is not yet in alTaskDoWork, and its progress bar is below 95.
        /// Adding the slot to alTaskDoWork keeps later ticks from starting it again.
        /// </summary>
        private void Timer_Execute(object sender, EventArgs e)
        {
            WorkingflowFolder = tbWorkingFlow.Text;

            foreach (String strSlot in ltTaskCorrespond.Keys)
            {

                //RadioButton
                RadioButton rbScheduleNow = (RadioButton)this.FindName("rbScheduleNow_" + strSlot);

                DateTimePicker dtpTaskPlan = (DateTimePicker)this.FindName("dtpTaskPlan_" + strSlot);
                ProgressBar pgbTask = (ProgressBar)this.FindName("pgbTask_" + strSlot);

                if (rbScheduleNow.IsChecked == true)
                {
                    switch (strSlot)
                    {
                        case "1":
                            if (bwTask_1.IsBusy != true && (alTaskDoWork.Contains(strSlot) == false && pgbTask.Value < 95))
                            {
                                bwTask_1.RunWorkerAsync();
                                alTaskDoWork.Add(strSlot);
                            }
                            break;
                        case "2":
                            if (bwTask_2.IsBusy != true && (alTaskDoWork.Contains(strSlot) == false && pgbTask.Value < 95))
                            {
                                bwTask_2.RunWorkerAsync();
                                alTaskDoWork.Add(strSlot);
                            }
                            break;
                        case "3":
                            if (bwTask_3.IsBusy != true && (alTaskDoWork.Contains(strSlot) == false && pgbTask.Value < 95))
                            {
                                bwTask_3.RunWorkerAsync();
                                alTaskDoWork.Add(strSlot);
                            }
                            break;
                        case "4":
                            if (bwTask_4.IsBusy != true && (alTaskDoWork.Contains(strSlot) == false && pgbTask.Value < 95))
                            {
                                bwTask_4.RunWorkerAsync();
                                alTaskDoWork.Add(strSlot);
                            }
                            break;
                        case "5":
                            if (bwTask_5.IsBusy != true && (alTaskDoWork.Contains(strSlot) == false && pgbTask.Value < 95))
                            {
                                bwTask_5.RunWorkerAsync();
                                alTaskDoWork.Add(strSlot);
                            }
                            break;
                    }
                }
                else
                {
                    // An unset picker holds a null DateTime?, whose ToString gives "". A task with
                    // no planned time is therefore skipped.
                    if (!String.IsNullOrEmpty(dtpTaskPlan.Value.ToString().Trim()))
                    {
                        // The task starts only once the current time is strictly later than the
                        // planned time.
                        if (DateTime.Compare(DateTime.Now, Convert.ToDateTime(dtpTaskPlan.Value.ToString())) > 0)
                        {
                            switch (strSlot)
                            {
                                case "1":
                                    if (!bwTask_1.IsBusy && (!alTaskDoWork.Contains(strSlot) && pgbTask.Value < 95))
                                    {
                                        bwTask_1.RunWorkerAsync();
                                        alTaskDoWork.Add(strSlot);
                                    }
                                    break;
                                case "2":
                                    if (bwTask_2.IsBusy != true && (!alTaskDoWork.Contains(strSlot) && pgbTask.Value < 95))
                                    {
                                        bwTask_2.RunWorkerAsync();
                                        alTaskDoWork.Add(strSlot);
                                    }
                                    break;
                                case "3":
                                    if (bwTask_3.IsBusy != true && (alTaskDoWork.Contains(strSlot) == false && pgbTask.Value < 95))
                                    {
                                        bwTask_3.RunWorkerAsync();
                                        alTaskDoWork.Add(strSlot);
                                    }
                                    break;
                                case "4":
                                    if (bwTask_4.IsBusy != true && (alTaskDoWork.Contains(strSlot) == false && pgbTask.Value < 95))
                                    {
                                        bwTask_4.RunWorkerAsync();
                                        alTaskDoWork.Add(strSlot);
                                    }
                                    break;
                                case "5":
                                    if (bwTask_5.IsBusy != true && (alTaskDoWork.Contains(strSlot) == false && pgbTask.Value < 95))
                                    {
                                        bwTask_5.RunWorkerAsync();
                                        alTaskDoWork.Add(strSlot);
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the bookmark IDs linked to the task for the current UUID. The list overload then
        /// turns them into device IPs.
        /// </summary>
        public static ArrayList GetBmIP(String TaskID)
        {
            String SQL = String.Empty;
            SQL += " select taskid, BookmarkID from l_task_bookmark ";
            SQL += " where taskid=@taskid and uuid=@uuid ";

            ListDictionary ltParameter = new ListDictionary();
            ltParameter.Add("taskid", TaskID);
            ltParameter.Add("uuid", CurrentUUID);

            DataTable dt = new DataTable();
            dt = DB.SelectDB(SQL, ltParameter);

            ArrayList alBookmark = new ArrayList();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                alBookmark.Add(dt.Rows[i]["BookmarkID"]);
            }

            return GetBmIP(alBookmark);
        }

        /// <summary>
        /// Collects the device IPs reachable from the given bookmark IDs, each listed once even if
        /// several bookmarks reach it.
        /// </summary>
        public static ArrayList GetBmIP(ArrayList alBookmark)
        {
            String SQL = String.Empty;
            ListDictionary ltParameter = new ListDictionary();

            ArrayList alResult = new ArrayList();
            DataTable dt = new DataTable();
            for (int i = 0; i < alBookmark.Count; i++)
            {
                SQL = String.Empty;
                ltParameter = new ListDictionary();

                // Walks from bookmark to its groups, then to the devices in those groups, then to
                // each device's IP. The query runs once per bookmark, each time with fresh
                // parameters.
                SQL += " select distinct cd.ip from c_device cd right join  ";
                SQL += " (select ldg.deviceid from l_dev_group ldg right join  ";
                SQL += " (select lgb.groupid from l_group_bookmark lgb left join c_bookmark cb on lgb.BookmarkID=cb.BookmarkID where cb.BookmarkID=@BookmarkID)ll ";
                SQL += " on ldg.GroupID =ll.groupid )lll on lll.deviceid=cd.DeviceID ";

                ltParameter.Add("BookmarkID", alBookmark[i].ToString());
                dt = DB.SelectDB(SQL, ltParameter);

                for (int j = 0; j < dt.Rows.Count; j++)
                {
                    // The DISTINCT only removes duplicates within one bookmark. This check removes
                    // IPs already found through an earlier bookmark.
                    if (!alResult.Contains(dt.Rows[j]["ip"]))
                        alResult.Add(dt.Rows[j]["ip"]);
                }

            }


            return alResult;
        }

        /// <summary>
        /// Returns the alias and IP of each device reached by the task's bookmarks through their
        /// groups. The task ID is the only filter.
        /// </summary>
        private DataTable dtBmDevMap(String TaskID)
        {
            String SQL = String.Empty;
            ListDictionary ltParameter = new ListDictionary();

            // Each left join keeps rows with no match, so a bookmark with no group can yield a row
            // whose alias and IP are null.
            SQL += " select distinct cd.AliasName, cd.IP from ( ";
            SQL += " select ldg.DeviceID from ( ";
            SQL += " select lgb.GroupID from l_task_bookmark ltb  ";
            SQL += " left join l_group_bookmark lgb on ltb.BookmarkID=lgb.BookmarkID  ";
            SQL += " where taskid=@TaskID)ll  ";
            SQL += " left join l_dev_group ldg on ldg.GroupID=ll.GroupID)lll ";
            SQL += " left join c_device cd on cd.DeviceID = lll.DeviceID ";
            SQL += "/*Without Msg*/";

            ltParameter.Add("TaskID", TaskID);

            return DB.SelectDB(SQL, ltParameter);
        }

        /// <summary>
        /// Writes one task-device link row for each device row whose IP is in alBmIP. All the
        /// statements go to the database in one batch. EndTime is set by the database's Now() at
        /// the time of the write.
        /// </summary>
        private void vUpdateLinkTask(String TaskID, DataTable dtBmDev, ArrayList alBmIP, String dtmStart)
        {
            String SQL = String.Empty;
            ListDictionary ltParameter = new ListDictionary();

            ltParameter.Add("TaskID", TaskID);
            ltParameter.Add("UUID", CurrentUUID);
            ltParameter.Add("StartTime", dtmStart);

            // Each statement gets parameters suffixed with the row index, such as @IP_2, so that
            // the statements in the batch do not share values. TaskID, UUID and StartTime are
            // shared by all of them.
            for (int i = 0; i < dtBmDev.Rows.Count; i++)
            {
                if (alBmIP.Contains(dtBmDev.Rows[i]["IP"].ToString()))
                {
                    ltParameter.Add("AliasName_" + i, dtBmDev.Rows[i]["AliasName"].ToString());
                    ltParameter.Add("IP_" + i, dtBmDev.Rows[i]["IP"].ToString());

                    SQL += " insert into l_task_ip_dev set ";
                    SQL += " TaskID=@TaskID, UUID=@UUID, AliasName=@AliasName_" + i + ", IP=@IP_" + i + ", StartTime=@StartTime, EndTime=Now() ";
                    // Inserting again for a key that already exists updates that row instead of
                    // failing.
                    SQL += " on DUPLICATE key update ";
                    SQL += " TaskID=@TaskID, UUID=@UUID, AliasName=@AliasName_" + i + ", IP=@IP_" + i + ", StartTime=@StartTime, EndTime=Now() ; ";
                }
            }
            SQL += "/*Without Msg*/";
            if (!DB.UpdateDB(SQL, ltParameter))
            {
                // Shows the localized message M20 when it is loaded, or else a fixed English
                // message.
                if (htCurrentMutiMsg.Contains("M20")) MessageBox.Show(htCurrentMutiMsg["M20"].ToString()); else MessageBox.Show("Invalid Database settings.");
            }
        }

        /// <summary>
        /// Returns the task ID and bookmark ID pairs linked to the task for the current UUID.
        /// </summary>
        private DataTable GetTaskBm(String TaskID)
        {
            String SQL = String.Empty;
            SQL += " select taskid, bookmarkid from l_task_bookmark ";
            SQL += " where taskid=@taskid and uuid=@uuid ";

            ListDictionary ltParameter = new ListDictionary();
            ltParameter.Add("taskid", TaskID);
            ltParameter.Add("uuid", CurrentUUID);

            return DB.SelectDB(SQL, ltParameter);
        }

        /// <summary>
        /// Fills the task slots from the unfinished tasks. First it reports any missing upload
        /// files in a text file and moves focus to tiSm. Then, for the row at index n, it uses slot
        /// n+1: it maps the slot to the task ID, shows the expander, and sets the name, status,
        /// progress, restart button and schedule mode. ltTaskCorrespond is replaced, so slots from
        /// an earlier load are forgotten.
        /// </summary>
        private void loadTask()
        {
            DataTable dt = new DataTable();
            ltTaskCorrespond = new ListDictionary();
            dt = GetNotFinishTask();
            // This call also rebuilds alTaskFileOut. The grey colouring below depends on it.
            String TaskFileOut = sCheckUploadFile(dt);
            if (!String.IsNullOrWhiteSpace(TaskFileOut))
            {
                // Adds the localized message M04, or an English fallback, after the list of
                // missing files.
                if (htCurrentMutiMsg.Contains("M04")) TaskFileOut = TaskFileOut + "\r\n" + htCurrentMutiMsg["M04"].ToString(); else TaskFileOut += "\r\nThis file does not exist.";
                String FileName = "Task File Out.txt";
                CommonFunction.OpenTxt(FileName, TaskFileOut);
                tiSm.Focus();
            }

            for (int i = 1; i < dt.Rows.Count + 1; i++)
            {
                String TaskID = dt.Rows[i - 1]["TaskID"].ToString();

                ltTaskCorrespond.Add(i.ToString(), TaskID);

                Expander epdTask = (Expander)this.FindName("epdTask_" + i.ToString());
                ProgressBar pgbTask = (ProgressBar)this.FindName("pgbTask_" + i.ToString());
                epdTask.Visibility = Visibility.Visible;

                TextBlock tbkTaskName = (TextBlock)this.FindName("tbkTaskName_" + i.ToString());
                tbkTaskName.Text = dt.Rows[i - 1]["TaskName"].ToString();
                tbkTaskName.Foreground = Brushes.Black;

                TextBlock tbkTask = (TextBlock)this.FindName("tbkTask_" + i.ToString());
                tbkTask.Text = dt.Rows[i - 1]["Status"].ToString();

                // A completed task shows 100 percent. It is not added to alTaskDoWork, but
                // Timer_Execute skips it anyway because its bar is at 95 or more.
                if (tbkTask.Text.Equals("Completed")) //Completed
                {
                    pgbTask.Value = 100;
                }
                else if (tbkTask.Text.Equals("Failed")) //Failed
                {
                    // A failed task is recorded as failed and its slot is added to alTaskDoWork,
                    // so the timer will not start it on its own. The restart button is shown and
                    // the name turns red.
                    alTaskFail.Add(TaskID);
                    alTaskDoWork.Add(i.ToString());
                    pgbTask.Value = 100;
                    Button restart = (Button)this.FindName("btTaskRestart_" + i.ToString());
                    restart.Visibility = Visibility.Visible;
                    tbkTaskName.Foreground = Brushes.Tomato;
                }
                else if (tbkTask.Text.Equals("This upload has been scheduled.")) //Scheduled
                {
                    pgbTask.Value = 0;
                }
                else
                {
                    alTaskFail.Add(TaskID);
                    alTaskDoWork.Add(i.ToString());
                    pgbTask.Value = 0;
                    Button restart = (Button)this.FindName("btTaskRestart_" + i.ToString());
                    restart.Visibility = Visibility.Visible;
                    tbkTaskName.Foreground = Brushes.Tomato;
                }


                // Runs after the status colours, so grey for missing files wins over red.
                if (alTaskFileOut.Contains(TaskID))
                {
                    tbkTaskName.Foreground = Brushes.Gray;
                }

                RadioButton rbScheduleNow = (RadioButton)this.FindName("rbScheduleNow_" + i.ToString());
                RadioButton rbSchedulePlan = (RadioButton)this.FindName("rbSchedulePlan_" + i.ToString());
                DateTimePicker dtpTaskPlan = (DateTimePicker)this.FindName("dtpTaskPlan_" + i.ToString());

                DateTime executeTime = Convert.ToDateTime(dt.Rows[i - 1]["ExecuteTime"].ToString());

                // A future execute time selects the planned mode with that time in the picker.
                // Otherwise the task is set to run now.
                if (DateTime.Compare(executeTime, DateTime.Now) > 0)
                {
                    rbSchedulePlan.IsChecked = true;
                    dtpTaskPlan.Value = executeTime;
                }
                else
                {
                    rbScheduleNow.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Builds the text report of missing upload files and resets alTaskFileOut to the IDs of
        /// the tasks that have them. Example: task A missing x and y, and task B missing z, give
        /// "A\r\nx\r\ny\r\n\r\nB\r\nz\r\n". It returns "" when every file exists.
        /// </summary>
        private String sCheckUploadFile(DataTable dtTaskInfo)
        {
            String strTaskFileOut = string.Empty;
            String SQL = string.Empty;
            ListDictionary ltParameter = new ListDictionary();
            DataTable dt = new DataTable();

            alTaskFileOut = new ArrayList();

            ArrayList alCombine = new ArrayList();

            for (int i = 0; i < dtTaskInfo.Rows.Count; i++)
            {
                SQL = string.Empty;
                SQL += " select filename from l_task_channel ";
                SQL += " where taskid=@taskid and uuid=@uuid ";
                ltParameter = new ListDictionary();
                ltParameter.Add("taskid", dtTaskInfo.Rows[i]["TaskID"].ToString());
                ltParameter.Add("uuid", CurrentUUID);
                dt = DB.SelectDB(SQL, ltParameter);

                for (int j = 0; j < dt.Rows.Count; j++)
                {

                    FileInfo fOutFile = new FileInfo(dt.Rows[j]["filename"].ToString());

                    if (!fOutFile.Exists)
                    {

                        if (!alTaskFileOut.Contains(dtTaskInfo.Rows[i]["TaskID"].ToString()))
                        {
                            // A blank line goes between tasks, but not before the first one.
                            if (alTaskFileOut.Count != 0)
                                alCombine.Add("");

                            alTaskFileOut.Add(dtTaskInfo.Rows[i]["TaskID"].ToString());
                            alCombine.Add(dtTaskInfo.Rows[i]["TaskName"].ToString());
                        }

                        alCombine.Add(dt.Rows[j]["filename"].ToString());
                    }
                }
            }

            for (int i = 0; i < alCombine.Count; i++)
            {
                strTaskFileOut += alCombine[i].ToString() + "\r\n";
            }

            return strTaskFileOut;
        }

        /// <summary>
        /// Shows the licence count minus the number of target device IPs across all unfinished
        /// tasks, with a lower limit of 0. Example: a licence of 10 and tasks reaching 4 and 3
        /// devices show 3. A device targeted by two tasks is counted once for each task. The
        /// licence label must hold an integer, or int.Parse throws.
        /// </summary>
        private void SurplusLK()
        {
            DataTable dt = new DataTable();
            dt = GetNotFinishTask();

            ArrayList alBmIP = new ArrayList();
            int nCount = 0;
            int licence = int.Parse(lbLincense.Content.ToString());

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                alBmIP = GetBmIP(dt.Rows[i]["TaskID"].ToString());
                nCount += alBmIP.Count;
            }

            licence -= nCount;
            if (!(licence > 0))
                licence = 0;

            lbSurplusLK.Content = licence.ToString();
        }

        private String SaveTaskBm()
        {
            ArrayList alSetBm = new ArrayList();


            for (int i = 0; i < dtTargetBm.Rows.Count; i++)
            {
                if (dtTargetBm.Rows[i]["Remove"].Equals(true))
                {
                    alSetBm.Add(dtTargetBm.Rows[i]["Bookmarkid"]);
                }
            }

            String SQL = String.Empty;

            if (alSetBm.Count > 0)
            {
                // Deletes all of the task's links before the inserts, so bookmarks that were
                // unchecked are dropped.
                SQL += " delete from l_task_bookmark where TaskID=@TaskID and UUID=@UUID; ";

                for (int i = 0; i < alSetBm.Count; i++)
                {
                    SQL += " insert into l_task_bookmark set ";
                    SQL += " TaskID=@TaskID, BookmarkID='" + alSetBm[i].ToString() + "', UUID=@UUID ";
                    SQL += " on DUPLICATE key update ";
                    SQL += " TaskID=@TaskID, BookmarkID='" + alSetBm[i].ToString() + "', UUID=@UUID; ";
                }
            }

            return SQL;
        }

    }
}

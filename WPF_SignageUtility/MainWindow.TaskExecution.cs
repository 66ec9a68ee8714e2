/*
 * Runs one signage task from a BackgroundWorker thread and records every step as a row in
 * h_taskresult through ExecuttionHistory. TaskDoWork converts the task's files, zips them into a
 * per-task folder, then starts one SendURL thread per device IP and waits for all of them. Each
 * SendURL thread pushes the zip, the layout XML, each channel's schedule, then reboots the device
 * and downloads a snapshot. The threads share the iCurrentThread counter with TaskDoWork to cap
 * how many run at once, and share alTaskFail to report failure back to it. The remaining methods
 * build the execution report that the detail button opens as a text file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using WPF_SignageUtility.API;
using System.Xml;
using System.Reflection;
using System.IO;
using ICSharpCode.SharpZipLib.Zip.Compression;
using System.ComponentModel;
using System.Net.Mail;
using System.Windows.Threading;

namespace WPF_SignageUtility
{
    public partial class MainWindow
    {
        #region Do Task

        /// <summary>
        /// Progress moves through fixed bands, 100 ms per step: with percent starting at 1,
        /// conversion reports 1–10, compression 11–30, the wait before devices 31–60 and the end
        /// 61–100. Each report only goes up one step and sleeps; it does not measure real work. A
        /// failure counts the bar back down to 0 from where it stood, for example from 11 after a
        /// failed conversion.
        /// </summary>
        private void TaskDoWork(string TaskID, BackgroundWorker bw)
        {
            // Stays empty unless ltFilePath has an entry for the task. The final cleanup checks
            // Directory.Exists on it, so an empty path means no folder is deleted.
            string MediaPath = string.Empty;
            DateTime dt_start = DateTime.Now;
            DateTime dt_end = default(DateTime);
            ListDictionary ltExecution = new ListDictionary();
            ArrayList alBmIp = new ArrayList();

            int percent = 1;

            for (int i = percent; i < percent + 10; i++)
            {
                bw.ReportProgress(i);
                Thread.Sleep(100);
            }
            percent = percent + 10;

            // Taken before FiletoRaw runs, so the conversion rows, whether completed or failed,
            // carry the time conversion began as their StartTime.
            dt_end = DateTime.Now;
            if (FiletoRaw(TaskID))
            {
                ChangeStatus(TaskID, "Conversion Completed");
                // ExecuttionHistory adds a "UUID" key to the dictionary it receives, and
                // ListDictionary.Add throws on a duplicate key. That is why every history row is
                // built in a fresh dictionary rather than reusing one.
                ltExecution = new ListDictionary();
                ltExecution.Add("TaskID", TaskID);
                ltExecution.Add("IP", "");
                ltExecution.Add("Status", "1. Conversion Completed");
                ltExecution.Add("StartTime", dt_end.ToString("yyyy/MM/dd HH:mm:ss"));
                ltExecution.Add("Remark", "");
                ExecuttionHistory(ltExecution);

                for (int i = percent; i < percent + 20; i++)
                {
                    bw.ReportProgress(i);
                    Thread.Sleep(100);
                }
                percent = percent + 20;

                // A cancel request here records "User Deleted" and returns at once. That return
                // also skips the temp-folder cleanup, the link update and the mail at the end of
                // the method.
                if (bw.CancellationPending)
                {
                    ChangeStatus(TaskID, "User Deleted");
                    ltExecution = new ListDictionary();
                    ltExecution.Add("TaskID", TaskID);
                    ltExecution.Add("IP", "");
                    ltExecution.Add("Status", "8. User Deleted");
                    ltExecution.Add("StartTime", dt_end.ToString("yyyy/MM/dd HH:mm:ss"));
                    ltExecution.Add("Remark", "");
                    ExecuttionHistory(ltExecution);

                    bw.ReportProgress(0);
                    return;
                }

                ArrayList alFile = TaskAllFile(TaskID);

                //Zip
                string strZipInfo = "created";
                

                // When ltFilePath has no entry for the task, nothing is zipped and strZipInfo
                // keeps "created". The task then continues as if compression succeeded, and
                // SendURL skips the file upload for it.
                if (ltFilePath.Contains(TaskID))
                {
                    MediaPath = ltFilePath[TaskID].ToString() + TaskID;
                    dt_end = DateTime.Now;
                    strZipInfo = CommonFunction.Zip(MediaPath, alFile);
                }

                // CommonFunction.Zip's result is treated as success when it contains "created".
                // Any other text is logged as the Remark of the failure row.
                if (strZipInfo.Contains("created"))
                {
                    ChangeStatus(TaskID, "Compression Completed");
                    ltExecution = new ListDictionary();
                    ltExecution.Add("TaskID", TaskID);
                    ltExecution.Add("IP", "");
                    ltExecution.Add("Status", "2. Compression Completed");
                    ltExecution.Add("StartTime", dt_end.ToString("yyyy/MM/dd HH:mm:ss"));
                    ltExecution.Add("Remark", "");
                    ExecuttionHistory(ltExecution);

                    for (int i = percent; i < percent + 30; i++)
                    {
                        bw.ReportProgress(i);
                        Thread.Sleep(100);
                    }
                    percent = percent + 30;

                    // A cancel request at this point deletes the zip folder itself before
                    // returning, because the cleanup at the end of the method is not reached on
                    // this path. A failed delete is logged but does not stop the "User Deleted"
                    // row.
                    if (bw.CancellationPending)
                    {
                        dt_end = DateTime.Now;
                        try
                        {
                            if (Directory.Exists(MediaPath))
                                Directory.Delete(MediaPath, true);
                        }
                        catch
                        {
                            ltExecution = new ListDictionary();
                            ltExecution.Add("TaskID", TaskID);
                            ltExecution.Add("IP", "");
                            ltExecution.Add("Status", "3. Failed to delete the temperary folder.");
                            ltExecution.Add("StartTime", dt_end.ToString("yyyy/MM/dd HH:mm:ss"));
                            ltExecution.Add("Remark", "ZIP File Delete Fail");
                            ExecuttionHistory(ltExecution);
                        }
                        ChangeStatus(TaskID, "User Deleted");
                        ltExecution = new ListDictionary();
                        ltExecution.Add("TaskID", TaskID);
                        ltExecution.Add("IP", "");
                        ltExecution.Add("Status", "8. User Deleted");
                        ltExecution.Add("StartTime", dt_end.ToString("yyyy/MM/dd HH:mm:ss"));
                        ltExecution.Add("Remark", "");
                        ExecuttionHistory(ltExecution);
                        bw.ReportProgress(0);
                        return;
                    }

                    alBmIp = new ArrayList();
                    alBmIp = GetBmIP(TaskID);
                    //check last one fail
                    if (alTaskFail.Contains(TaskID))
                    {
                        DataTable dtFalHistory = GetFailHistory(TaskID, alBmIp);
                        alBmIp = alFailIP(dtFalHistory, alBmIp);
                        alTaskFail.Remove(TaskID);
                    }
                    //task parameter
                    ListDictionary ltDevicePara = new ListDictionary();
                    ArrayList alDeviceThread = new ArrayList();

                    // Each pass waits for a free slot, takes it by raising iCurrentThread, and
                    // then starts one SendURL thread. The slot is given back when that SendURL
                    // call decrements the counter.
                    for (int i = 0; i < alBmIp.Count; i++)
                    {
                        bool gotLock = false;
                        try
                        {
                            System.Threading.Monitor.Enter(locker, ref gotLock);
                            while (iCurrentThread >= iMaxThread)
                            {
                                System.Threading.Thread.Sleep(10);
                            }
                            // Device threads count down without the lock, which this loop holds.
                            Interlocked.Increment(ref iCurrentThread);
                        }
                        finally
                        {
                            if (gotLock) System.Threading.Monitor.Exit(locker);
                        }

                        // Threads are named "td" followed by the TaskID, an underscore and the
                        // loop index, and are stored in htTD under that name. An older entry with
                        // the same name is replaced. The threads are background threads, so they
                        // do not keep the process alive on exit.
                        Thread td = new Thread(new ParameterizedThreadStart(SendURL));
                        td.Name = "td" + TaskID + "_" + i.ToString();
                        td.IsBackground = true;
                        if (htTD.ContainsKey(td.Name))
                            htTD.Remove(td.Name);
                        htTD.Add(td.Name, td);

                        // SendURL reads its TaskID, BackgroundWorker and IP from this dictionary.
                        // A new dictionary is created after Start because the running thread keeps
                        // the old one, and a second Add of the same keys would throw.
                        ltDevicePara.Add("TaskID", TaskID);
                        ltDevicePara.Add("BackgroundWorker", bw);
                        ltDevicePara.Add("IP", alBmIp[i]);
                        td.Start(ltDevicePara);
                        ltDevicePara = new ListDictionary();
                        Thread.Sleep(1);
                        alDeviceThread.Add(td);
                    }

                    // All device threads are joined before the result is judged, so every SendURL
                    // has had the chance to add the task to alTaskFail.
                    for (int i = 0; i < alDeviceThread.Count; i++)
                    {
                        Thread td = (Thread)alDeviceThread[i];
                        td.Join();
                    }

                    dt_end = DateTime.Now;

                    // The task counts as completed only when no device thread marked it failed.
                    // The ID stays in alTaskFail after a failure, so the next run retries just the
                    // failed devices.
                    if (!alTaskFail.Contains(TaskID))
                    {
                        ChangeStatus(TaskID, "Completed");
                        ltExecution = new ListDictionary();
                        ltExecution.Add("TaskID", TaskID);
                        ltExecution.Add("IP", "");
                        ltExecution.Add("Status", "8. Complete");
                        ltExecution.Add("StartTime", dt_end.ToString("yyyy/MM/dd HH:mm:ss"));
                        ltExecution.Add("Remark", "");
                        ExecuttionHistory(ltExecution);

                        for (int i = percent; i < percent + 40; i++)
                        {
                            bw.ReportProgress(i);                            
                            Thread.Sleep(100);
                        }
                        percent = percent + 40;
                    }
                    else
                    {
                        ChangeStatus(TaskID, "Failed");
                        ltExecution = new ListDictionary();
                        ltExecution.Add("TaskID", TaskID);
                        ltExecution.Add("IP", "");
                        ltExecution.Add("Status", "8. Fail");
                        ltExecution.Add("StartTime", dt_end.ToString("yyyy/MM/dd HH:mm:ss"));
                        ltExecution.Add("Remark", "");
                        ExecuttionHistory(ltExecution);

                        for (int i = percent; i < percent + 40; i++)
                        {
                            bw.ReportProgress(i);
                            Thread.Sleep(100);
                        }
                        percent = percent + 40;
                    }
                }
                else
                {
                    ChangeStatus(TaskID, "Compression Failed");
                    ltExecution = new ListDictionary();
                    ltExecution.Add("TaskID", TaskID);
                    ltExecution.Add("IP", "");
                    ltExecution.Add("Status", "2. Compression Failed");
                    ltExecution.Add("StartTime", dt_end.ToString("yyyy/MM/dd HH:mm:ss"));
                    ltExecution.Add("Remark", strZipInfo);
                    ExecuttionHistory(ltExecution);

                    for (int i = percent; i >= 0; i--)
                    {
                        bw.ReportProgress(i);
                        Thread.Sleep(100);
                    }
                }
            }
            else
            {
                ChangeStatus(TaskID, "Conversion Failed");
                ltExecution = new ListDictionary();
                ltExecution.Add("TaskID", TaskID);
                ltExecution.Add("IP", "");
                ltExecution.Add("Status", "1. Conversion Failed");
                ltExecution.Add("StartTime", dt_end.ToString("yyyy/MM/dd HH:mm:ss"));
                ltExecution.Add("Remark", "This file format is not supported." );
                ExecuttionHistory(ltExecution);

                for (int i = percent; i >=0; i--)
                {
                    bw.ReportProgress(i);
                    Thread.Sleep(100);
                }
            }

            //Delete temp folder
            dt_end = DateTime.Now;
            // This cleanup runs after success and after the conversion or compression failures.
            // The finally block then refreshes the device link data with the task's start time and
            // sends the response mail, even when the delete throws.
            try
            {
                if (Directory.Exists(MediaPath))
                    Directory.Delete(MediaPath, true);
            }
            catch
            {
                ltExecution = new ListDictionary();
                ltExecution.Add("TaskID", TaskID);
                ltExecution.Add("IP", "");
                ltExecution.Add("Status", "9. Failed to delete the temperary folder.");
                ltExecution.Add("StartTime", dt_end.ToString("yyyy/MM/dd HH:mm:ss"));
                ltExecution.Add("Remark", "ZIP File Delete Fail");
                ExecuttionHistory(ltExecution);
            }
            finally
            {
                // alBmIp is still the empty list here if the task failed before the device stage.
                DataTable dtcurLinkInfo = dtBmDevMap(TaskID);
                vUpdateLinkTask(TaskID, dtcurLinkInfo, alBmIp, dt_start.ToString("yyyy/MM/dd HH:mm:ss"));

                SendResponsMail(TaskID);
            }
        }



        /// <summary>
        /// Thread body for one device. Each stage runs only if the one before it returned text
        /// containing "OK", and each stage writes a numbered status row. Any failed stage puts the
        /// TaskID into alTaskFail. The thread always leaves its row's IP set to the device, except
        /// on the content-failure row.
        /// </summary>
        private void SendURL(object obj)
        {
            bool success = true;
            ListDictionary ltPara = (ListDictionary)obj;
            string strIP = ltPara["IP"].ToString();
            DateTime dt = default(DateTime);
            ListDictionary ltExecution = new ListDictionary();

            dt = DateTime.Now;
            string TaskID = ltPara["TaskID"].ToString();

            // An unreachable device gets a single "Connection Failed" row, and none of the later
            // stages run for it.
            if (HttpAPI.ConnectStatus(strIP))
            {
                //uploading files
                string _fileURL = string.Format("http://{0}/media/signage/upload_files", strIP);
                string sResult = string.Empty;
                dt = DateTime.Now;

                       // Uploads the zip that TaskDoWork made for this task. When there is no path
                       // entry, the synthetic result still contains "OK" so the later stages run.
                       if (ltFilePath.Contains(TaskID))
                       {
                           string strMediaPath = ltFilePath[TaskID].ToString() + TaskID;
                           sResult = HttpAPI.UploadFiles(_fileURL, strMediaPath + @"\files.zip");
                       }
                       else
                       {
                           sResult = "OK: Without uppload file";
                       }


                if (sResult.Contains("OK"))
                {
                    ltExecution = new ListDictionary();
                    ltExecution.Add("TaskID", TaskID);
                    ltExecution.Add("IP", ltPara["IP"].ToString());
                    ltExecution.Add("Status", "3. Uploading Files…");
                    ltExecution.Add("StartTime", dt.ToString("yyyy/MM/dd HH:mm:ss"));
                    ltExecution.Add("Remark", sResult);
                    ExecuttionHistory(ltExecution);

                
                    //uploading layout
                    string _layoutURL = string.Format("http://{0}/cgi-bin/liveSync?getLocal", strIP);
                    // Reads the device's current layout. An empty reply ends this device's run as
                    // a layout failure, with the URL in the remark.
                    string strRec = HttpAPI.GetURL(_layoutURL);
                    XmlDocument xmlRec = new XmlDocument();
                    if (!string.IsNullOrEmpty(strRec))
                    {
                        xmlRec.LoadXml(strRec);
                        // Every channel is sent an empty schedule before the new layout is built.
                        // The returned "1,…,n" order is passed to NewLayoutXML together with the
                        // task's stored layout.
                        string strResetOrder = ClearChannelSchedules(strIP, xmlRec);

                        string strReplaceLayout = string.Empty;
                        DataTable dt_layout = GetTaskInfo(TaskID);
                        if (dt_layout.Rows.Count > 0)
                        {
                            strReplaceLayout = dt_layout.Rows[0]["Layout"].ToString();
                            // Dashes in the stored layout value are turned into plus signs before
                            // they go into the XML.
                            strReplaceLayout = strReplaceLayout.Replace("-", "+");
                            xmlRec = NewLayoutXML(xmlRec, strResetOrder, strReplaceLayout);
                            _layoutURL = string.Format("http://{0}/cgi-bin/liveSync?setLocal", strIP);
                            dt = DateTime.Now;
                            sResult = HttpAPI.UploadXML(_layoutURL, xmlRec);
                        }
                        else
                        {
                            // With no r_task row for the task and UUID, the layout is not sent and
                            // the device run ends as a layout failure.
                            sResult = "Fail : User Deleted";
                        }
                    }
                    else
                        sResult = "Fail:Get space string by " + _layoutURL;

                    if (sResult.Contains("OK"))
                    {
                        ltExecution = new ListDictionary();
                        ltExecution.Add("TaskID", TaskID);
                        ltExecution.Add("IP", ltPara["IP"].ToString());
                        ltExecution.Add("Status", "4. Uploading the Layout…");
                        ltExecution.Add("StartTime", dt.ToString("yyyy/MM/dd HH:mm:ss"));
                        ltExecution.Add("Remark", sResult);
                        ExecuttionHistory(ltExecution);

                        //uploading content
                        DataTable dt_content = new DataTable();
                        string Sql_content = string.Empty;
                        ListDictionary ltPara_content = new ListDictionary();

                        // Rows are sorted by channel, so the loop meets each channel as a block.
                        // arrCH makes sure each channel's schedule is built from all its rows and
                        // uploaded only once.
                        Sql_content += " select * from l_task_channel where taskid=@taskid and UUID=@UUID order by channel, Sequence desc ";
                        ltPara_content.Add("taskid", TaskID);
                        ltPara_content.Add("UUID", CurrentUUID);
                        dt_content = DB.SelectDB(Sql_content, ltPara_content);

                        ArrayList arrCH = new ArrayList();
                        Hashtable htContent = new Hashtable();

                        bool boolUploadChannelSuccess = true;
                        for (int i = 0; i < dt_content.Rows.Count; i++)
                        {
                            if (!arrCH.Contains(dt_content.Rows[i]["Channel"].ToString()))
                            {
                                string strCH = dt_content.Rows[i]["Channel"].ToString();

                                //uploading channel

                                arrCH.Add(dt_content.Rows[i]["Channel"].ToString());
                                // LinkChannelFile receives the whole table and the channel name,
                                // so it can collect every row for that channel, not just the
                                // current one.
                                htContent = LinkChannelFile(dt_content.Rows[i]["Channel"].ToString(), dt_content);

                                XmlDocument xmlContent = GetChannelXML(dt_content.Rows[i]["Channel"].ToString(), htContent);

                                _layoutURL = string.Format("http://{0}/media/signage/update_schedule&channel={1}", strIP, dt_content.Rows[i]["Channel"].ToString());
                                dt = DateTime.Now;
                                sResult = HttpAPI.UploadXML(_layoutURL, xmlContent);

                                if (sResult.Contains("OK"))
                                {
                                    ltExecution = new ListDictionary();
                                    ltExecution.Add("TaskID", TaskID);
                                    ltExecution.Add("IP", ltPara["IP"].ToString());
                                    ltExecution.Add("Status", "5. Channel Upload Completed" + strCH);
                                    ltExecution.Add("StartTime", dt.ToString("yyyy/MM/dd HH:mm:ss"));
                                    ltExecution.Add("Remark", sResult);
                                    ExecuttionHistory(ltExecution);
                                }
                                else
                                {
                                    // A failing channel does not stop the loop; the remaining
                                    // channels are still uploaded. One failure is enough to block
                                    // the reboot and to mark the device failed.
                                    boolUploadChannelSuccess = false;
                                    ltExecution = new ListDictionary();
                                    ltExecution.Add("TaskID", TaskID);
                                    ltExecution.Add("IP", ltPara["IP"].ToString());
                                    ltExecution.Add("Status", "5. Channel Upload Failed" + strCH);
                                    ltExecution.Add("StartTime", dt.ToString("yyyy/MM/dd HH:mm:ss"));
                                    ltExecution.Add("Remark", sResult);
                                    ExecuttionHistory(ltExecution);
                                }
                            }
                        }
                        // When the task has no channel rows, the loop never runs and this branch
                        // still runs. The Remark is then the layout upload's reply; otherwise it
                        // is the last channel's reply.
                        if (boolUploadChannelSuccess == true)
                        {
                            dt = DateTime.Now;
                            ltExecution = new ListDictionary();
                            ltExecution.Add("TaskID", TaskID);
                            ltExecution.Add("IP", ltPara["IP"].ToString());
                            ltExecution.Add("Status", "6. Content Upload Completed");
                            ltExecution.Add("StartTime", dt.ToString("yyyy/MM/dd HH:mm:ss"));
                            ltExecution.Add("Remark", sResult);
                            ExecuttionHistory(ltExecution);

                            //Reboot ECD
                            dt = DateTime.Now;

                            _layoutURL = string.Format("http://{0}/cgi-bin/serverConfig?Action=reboot", strIP);
                            sResult = HttpAPI.GetURL(_layoutURL);

                            // After the reboot command the thread waits 60 s. It then polls
                            // getLocal up to six times, sleeping 10 s after each blank reply, so
                            // the worst case waits about 120 s plus request time before giving up.
                            Thread.Sleep(60 * 1000);

                            _layoutURL = string.Format("http://{0}/cgi-bin/liveSync?getLocal", strIP);
                            for (int i = 0; i < 6; i++)
                            {
                                sResult = HttpAPI.GetURL(_layoutURL);
                                if (!string.IsNullOrWhiteSpace(sResult))
                                {
                                    break;
                                }
                                Thread.Sleep(10 * 1000);
                            }

                            //snapshot
                            if (!string.IsNullOrWhiteSpace(sResult))
                            {
                                // GetAccoutPW's value is split at its first colon into user and
                                // password. A password that contains colons therefore stays whole.
                                Thread.Sleep(8 * 1000);
                                string strAccount = HttpAPI.GetAccoutPW(ltPara["IP"].ToString());
                                int intLength = strAccount.IndexOf(":");
                                string _user = strAccount.Substring(0, intLength);
                                string _password = strAccount.Substring(intLength + 1, strAccount.Length - intLength - 1);
                                _layoutURL = string.Format("http://{0}/cgi-bin/debug?account=" + _user + "&password=" + _password + "&action=snapshot", ltPara["IP"].ToString());

                                string strPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
                                strPath += "\\Snapshot";
                                // FileInfo.Exists is false for a directory, so CreateDirectory
                                // runs each time. That call does nothing when the Snapshot folder
                                // already exists.
                                FileInfo fi = new FileInfo(strPath);
                                if (!fi.Exists)
                                    Directory.CreateDirectory(strPath);
                                // The snapshot is saved as TaskID, an underscore and the IP with
                                // its dots replaced by dashes, for example "T1_10-0-0-5.png".
                                sResult = HttpAPI.DownloadFile(_layoutURL, strPath + "\\" + TaskID + "_" + ltPara["IP"].ToString().Replace(".", "-") + ".png");

                                // A snapshot reply without "OK" writes no row and leaves success
                                // true, so the device is not counted as failed.
                                if (sResult.Contains("OK"))
                                {
                                    ltExecution = new ListDictionary();
                                    ltExecution.Add("TaskID", TaskID);
                                    ltExecution.Add("IP", ltPara["IP"].ToString());
                                    ltExecution.Add("Status", "7. Reboot ECD Completed");
                                    ltExecution.Add("StartTime", dt.ToString("yyyy/MM/dd HH:mm:ss"));
                                    ltExecution.Add("Remark", sResult);
                                    ExecuttionHistory(ltExecution);
                                }
                            }
                            else
                            {
                                // Reached when the device gave no non-blank getLocal reply after
                                // the reboot wait.
                                sResult = "Error:IP or Snaphot or Get Info";
                                ltExecution = new ListDictionary();
                                ltExecution.Add("TaskID", TaskID);
                                ltExecution.Add("IP", ltPara["IP"].ToString());
                                ltExecution.Add("Status", "7. Reboot ECD Failed");
                                ltExecution.Add("StartTime", dt.ToString("yyyy/MM/dd HH:mm:ss"));
                                ltExecution.Add("Remark", sResult);
                                ExecuttionHistory(ltExecution);
                                success = false;
                            }
                        }
                        else
                        {
                            dt = DateTime.Now;
                            ltExecution = new ListDictionary();
                            ltExecution.Add("TaskID", TaskID);
                            ltExecution.Add("IP", "");
                            ltExecution.Add("Status", "6. Content Upload Failed");
                            ltExecution.Add("StartTime", dt.ToString("yyyy/MM/dd HH:mm:ss"));
                            ltExecution.Add("Remark", sResult);
                            ExecuttionHistory(ltExecution);
                            success = false;
                        }
                    }
                    else
                    {
                        ltExecution = new ListDictionary();
                        ltExecution.Add("TaskID", TaskID);
                        ltExecution.Add("IP", ltPara["IP"].ToString());
                        ltExecution.Add("Status", "4. Layout Upload Failed");
                        ltExecution.Add("StartTime", dt.ToString("yyyy/MM/dd HH:mm:ss"));
                        ltExecution.Add("Remark", sResult);
                        ExecuttionHistory(ltExecution);
                        success = false;
                    }
                }
                else
                {
                    ltExecution = new ListDictionary();
                    ltExecution.Add("TaskID", TaskID);
                    ltExecution.Add("IP", ltPara["IP"].ToString());
                    ltExecution.Add("Status", "3. File Upload Failed");
                    ltExecution.Add("StartTime", dt.ToString("yyyy/MM/dd HH:mm:ss"));
                    ltExecution.Add("Remark", sResult);
                    ExecuttionHistory(ltExecution);
                    success = false;
                }
            }
            else
            {
                ltExecution = new ListDictionary();
                ltExecution.Add("TaskID", TaskID);
                ltExecution.Add("IP", strIP);
                ltExecution.Add("Status", "3. Connection Failed");
                ltExecution.Add("StartTime", dt.ToString("yyyy/MM/dd HH:mm:ss"));
                ltExecution.Add("Remark", "");
                ExecuttionHistory(ltExecution);
                success = false;
            }

            // Several device threads may fail at the same moment, so the shared list is changed
            // under its own lock. The Contains check keeps a single entry per task.
            if (!success)
            {
                lock (alTaskFail)
                {
                    if (!alTaskFail.Contains(TaskID))
                        alTaskFail.Add(TaskID);
                }
            }

            // Frees this thread's slot for the waiting loop in TaskDoWork.
            Interlocked.Decrement(ref iCurrentThread);
        }

        /// <summary>
        /// Sends an empty schedule to every channel in the device's current Order and returns the
        /// new order "1,2,…,n" for the layout XML.
        /// </summary>
        private string ClearChannelSchedules(string strIP, XmlDocument xmlRec)
        {
            // The channel count is the number of non-empty entries in the device's comma-separated
            // "Order". For example, an Order of "3,1,2" clears channels 1, 2 and 3 and returns
            // "1,2,3". The device's replies to the clear uploads are not checked. An Order with no
            // entries sends nothing and returns an empty string.
            Hashtable chOrderLayout = GetBCDChannelInfo(xmlRec);
            string[] StringSeparators = { "," };
            string[] OrderChannelInfo = chOrderLayout["Order"].ToString().Split(StringSeparators, StringSplitOptions.RemoveEmptyEntries);
            string strResetOrder = string.Empty;

            for (int i = 1; i < OrderChannelInfo.Length + 1; i++)
            {
                string _layoutURL = string.Format("http://{0}/media/signage/update_schedule&channel={1}", strIP, i);
                XmlDocument xmlSchedule = new XmlDocument();
                XmlElement elSchedule = xmlSchedule.CreateElement("schedule");
                xmlSchedule.AppendChild(elSchedule);
                HttpAPI.UploadXML(_layoutURL, xmlSchedule);

                if (i == OrderChannelInfo.Length)
                    strResetOrder += i;
                else
                    strResetOrder += i + ",";
            }
            return strResetOrder;
        }

        /// <summary>
        /// Returns every history row for the task under the current UUID. The IP filtering happens
        /// in alFailIP.
        /// </summary>
        private DataTable GetFailHistory(string TaskID, ArrayList alBmIp)
        {
            string Sql = string.Empty;
            ListDictionary ltPara = new ListDictionary();

            Sql += " select * from h_taskresult where taskid=@TaskID and UUID=@UUID ";
            ltPara.Add("TaskID", TaskID);
            ltPara.Add("UUID", CurrentUUID);

            return DB.SelectDB(Sql, ltPara);
        }

        /// <summary>
        /// Takes out every IP that has at least one row whose Status contains "Content Upload
        /// Completed". The list passed in is changed in place and then returned, and an IP with no
        /// history rows stays in the list.
        /// </summary>
        private ArrayList alFailIP(DataTable dt , ArrayList alBmIp)
        {
            string strIP = string.Empty;
            bool boolSucc = false;
            ArrayList alCompletedIP = new ArrayList();

            for (int k = 0; k < alBmIp.Count; k++)
            {
                boolSucc = false;
                strIP = alBmIp[k].ToString();

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    if (dt.Rows[i]["IP"].ToString().Equals(strIP))
                    {
                        if (dt.Rows[i]["Status"].ToString().Contains("Content Upload Completed"))
                        {
                            boolSucc = true;
                            break;
                        }
                    }
                }

                if (boolSucc)
                {
                    alCompletedIP.Add(strIP);
                }
            }

            // Completed IPs are gathered first and removed afterwards, so the loop above never
            // removes items from the list it is walking.
            for (int i = 0; i < alCompletedIP.Count; i++)
            {
                if (alBmIp.Contains(alCompletedIP[i].ToString()))
                    alBmIp.Remove(alCompletedIP[i].ToString());
            }

            return alBmIp;
        }


        /// <summary>
        /// The text after the first underscore in the button's name picks the matching progress
        /// bar. For example, a suffix "3" finds "pgbTask_3", which is reset to 0. That key is also
        /// removed from alTaskDoWork and the button is hidden.
        /// </summary>
        private void btTaskRestart_Clicked(object sender, RoutedEventArgs e)
        {
            Button bt = (Button)sender;
            string strName = bt.Name;
            string strButtonNumber = strName.Substring(strName.IndexOf("_") + 1, strName.Length - (strName.IndexOf("_") + 1));

            ProgressBar progress = (ProgressBar)this.FindName("pgbTask_" + strButtonNumber);
            progress.Value = 0.0;
            alTaskDoWork.Remove(strButtonNumber);
            bt.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// When several rows match, they are ordered by ExecuteTime. Callers use only the first
        /// row.
        /// </summary>
        private DataTable GetTaskInfo(string TaskID)
        {
            string Sql = string.Empty;
            Sql += " select TaskID, TaskName, Layout, ExecuteTime, Status from r_task ";
            Sql += " where TaskID=@TaskID and UUID=@UUID  order by ExecuteTime asc ";
            ListDictionary ltPara = new ListDictionary();
            ltPara.Add("TaskID", TaskID);
            ltPara.Add("UUID", CurrentUUID);
            return DB.SelectDB(Sql, ltPara);
        }

        /// <summary>
        /// Writes one row per call and adds "UUID" to the caller's dictionary. ExecuteTime is
        /// copied from the task row, EndTime is the database's current time and TimeStamp is
        /// EndTime minus the caller's StartTime. When the unique key already exists, the existing
        /// row is overwritten with the same values.
        /// </summary>
        private void ExecuttionHistory(ListDictionary lt)
        {
            string strSql = string.Empty;
            
            lt.Add("UUID", CurrentUUID);

            strSql += " insert into h_taskresult set ";
            strSql += " TaskID=@TaskID, IP=@IP, Status=@Status, ExecuteTime=(select ExecuteTime from r_task where TaskID=@TaskID and UUID=@UUID), ";
            strSql += " StartTime=@StartTime, EndTime=Now(), TimeStamp=timediff(EndTime, StartTime), Remark=@Remark, UUID=@UUID ";
            strSql += " on DUPLICATE key update ";
            strSql += " TaskID=@TaskID, IP=@IP, Status=@Status, ExecuteTime=(select ExecuteTime from r_task where TaskID=@TaskID and UUID=@UUID), ";
            strSql += " StartTime=@StartTime, EndTime=Now(), TimeStamp=timediff(EndTime, StartTime), Remark=@Remark, UUID=@UUID; ";
            strSql += " /*Without Msg*/";
            DB.UpdateDB(strSql, lt);
        }

        /// <summary>
        /// The button's suffix after the first underscore is mapped to a TaskID through
        /// ltTaskCorrespond. When the task has no r_task row, nothing is shown.
        /// </summary>
        private void btTaskDetail_Click(object sender, RoutedEventArgs e)
        {
            Button bt = (Button)sender;
            string strName = bt.Name;
            string num = strName.Substring(strName.IndexOf("_") + 1, strName.Length - (strName.IndexOf("_") + 1));
            string TaskID = ltTaskCorrespond[num].ToString();
            DataTable dtTask = GetTaskInfo(TaskID);
            string strTaskName = string.Empty;
            if (dtTask.Rows.Count > 0)
            {
                strTaskName = dtTask.Rows[0]["TaskName"].ToString();
                DisplayExecutionResult(TaskID, strTaskName);
            }
        }

        /// <summary>
        /// The text file holds the header from ExecutionHeader, then one block per history row in
        /// the order ReorderExecution returns, and ends with a line of #.
        /// </summary>
        private void DisplayExecutionResult(string TaskID, string TaskName)
        {
            string Sql = string.Empty;
            Sql += " select * from h_taskresult ";
            Sql += " where taskid=@taskid and UUID=@UUID ";
            Sql += " order by EndTime desc, remark ";
            ListDictionary ltPara = new ListDictionary();
            ltPara.Add("taskid", TaskID);
            ltPara.Add("UUID", CurrentUUID);

            DataTable dt = DB.SelectDB(Sql, ltPara);

            DataTable rdt = ReorderExecution(dt);

            string strMsg = string.Empty;
            strMsg += "#" + TaskID + "\t" + TaskName + "#\r\n" + "\r\n";
           
            string strHeader = ExecutionHeader(TaskID);
            strMsg += strHeader;

            for (int i = 0; i < rdt.Rows.Count; i++)
            {
                strMsg += "Status: " + rdt.Rows[i]["Status"].ToString() + "\r\n";
                strMsg += "IP: " + rdt.Rows[i]["IP"].ToString() + "\r\n";
                strMsg += "Remark: " + rdt.Rows[i]["Remark"].ToString() + "\r\n";
                strMsg += "StartTime: " + rdt.Rows[i]["StartTime"].ToString() + "\r\n";
                strMsg += "EndTime: " + rdt.Rows[i]["EndTime"].ToString() + "\r\n";
                strMsg += "TimeStamp: " + rdt.Rows[i]["TimeStamp"].ToString() + "\r\n";
                strMsg += "\r\n";
            }
            strMsg += "##########";
                                    
            CommonFunction.OpenTxt("Execution History.txt", strMsg);
        }

        /// <summary>
        /// Returns an empty string when the task has no r_task row. ExecutionFile's first entry
        /// goes above the layout line and its second entry at the end. The playback time and device
        /// list are added only when the task's Status contains "Complete".
        /// </summary>
        private string ExecutionHeader(string TaskID)
        {
            string strHeader = string.Empty;
            string Sql = string.Empty;
            Sql += " select * from r_task ";
            Sql += " where taskid=@taskid and UUID=@UUID ";
            ListDictionary ltPara = new ListDictionary();
            ltPara.Add("taskid", TaskID);
            ltPara.Add("UUID", CurrentUUID);
            DataTable dt = DB.SelectDB(Sql, ltPara);

            string strEcd = ExecutionECD(TaskID);
            ArrayList alFile = ExecutionFile(TaskID);

            if (dt.Rows.Count > 0)
            {
                strHeader += "TaskName: " + dt.Rows[0]["TaskName"].ToString() + "\r\n";
                if (alFile.Count > 0)
                    strHeader += alFile[0].ToString() + "\r\n";
                strHeader += "Layout: " + dt.Rows[0]["Layout"].ToString() + "\r\n";
                if (dt.Rows[0]["Status"].ToString().Contains("Complete"))
                {

                    strHeader += "Playback start time: " + dt.Rows[0]["UpdateTime"].ToString() + "\r\n";
                    strHeader += strEcd;
                }
                if (alFile.Count > 1)
                    strHeader += alFile[1].ToString() + "\r\n";
            }
            return strHeader;
        }

        /// <summary>
        /// Runs one alias query per device IP. A device without a c_device row is listed with a
        /// blank alias, followed by its snapshot position line from GetSnapshotPos.
        /// </summary>
        private string ExecutionECD(string TaskID)
        {
            string strHeader = string.Empty;
            ArrayList alBmIp = GetBmIP(TaskID);
            string strSql = string.Empty;
            strSql += "select AliasName from c_device where IP=@IP";
            ListDictionary ltPara = new ListDictionary();
            DataTable dt = new DataTable();
            string strPosition = string.Empty;
            string strAlias = string.Empty;
            string strIP = string.Empty; 

            strHeader += "ECD: " + "\r\n";

            for (int i = 0; i < alBmIp.Count; i++)
            {
                ltPara = new ListDictionary();
                strIP = alBmIp[i].ToString();
                ltPara.Add("IP", strIP);
                dt = DB.SelectDB(strSql, ltPara);
                strAlias = string.Empty;
                if (dt.Rows.Count > 0)
                    strAlias = dt.Rows[0]["AliasName"].ToString();

                strPosition = GetSnapshotPos(TaskID, strIP);
                strHeader = strHeader + "\t" + strAlias + ": " +  strIP + "\r\n";
                strHeader = strHeader + "\t" + strPosition + "\r\n";
            }
            return strHeader;
        }
        #endregion
    }
}

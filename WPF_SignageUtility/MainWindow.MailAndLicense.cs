/*
 * Builds and sends the mail reports shown in this window, and registers license keys. SendTestMail
 * reads the SMTP fields and the recipient list box and sends a fixed test body through
 * HttpAPI.SendMail. On success it locks the fields with MailLock; MailUnlock reverses that.
 * SendResponsMail reads the stored mail settings and the recipients for CurrentUUID, then sends an
 * HTML report from MailRespone, which combines GetTaskName, BindSignageContent (fed by
 * dtGetTaskCH) and BindECDHis (one V/X row per device, fed by dtExeECDLink and dtECDHisIP). The
 * two license handlers accept a key online or an activation key offline, skip keys already in
 * dtLK, and append the activation key to System.ini.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using WPF_SignageUtility.API;
using System.Net.NetworkInformation;
using WPF_SignageUtility.util;

namespace WPF_SignageUtility
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {
        /*
         * (method) SendTestMail: 寄出郵件
         */
        private void SendTestMail()
        {
            // The settings are read as raw text. The port is parsed with int.Parse only at the
            // send call, which throws if the text is not a whole number.
            string MailServer = tbSMTP.Text;
            string Port = tbSMTPPort.Text;
            string Account = tbMailAccount.Text;
            string Password = pwMailPW.Password;
            // SSL starts true, so the mail is sent with SSL on when neither radio button is
            // checked.
            bool SSL = true;

            if (rbSSLTrue.IsChecked == true)
                SSL = true;
            else if (rbSSLFalse.IsChecked == true)
                SSL = false;

            // Recipients are the list box's display strings, such as the 'Name: Mail' entries that
            // MailDefaultGroup adds.
            ArrayList reciver = new ArrayList();

            // Each field must hold non-blank text and at least one recipient must be listed, and
            // whitespace-only input counts as empty. Only the trimmed length is tested; the
            // untrimmed values are what get sent.
            if (MailServer.Trim().Length > 0 && Port.Trim().Length > 0 && Account.Trim().Length > 0 &&
                Password.Trim().Length > 0 && this.lbxMailGroup.Items.Count > 0)
            {
                for (int i = 0; i < this.lbxMailGroup.Items.Count; i++)
                {
                    reciver.Add(this.lbxMailGroup.Items[i].ToString());
                }
                // The fixed string "Test" fills the first argument, and the account doubles as the
                // sender address that follows the body.
                bool Status = HttpAPI.SendMail("Test", MailServer, int.Parse(Port), SSL, Account, Password, "Digital Signage Management Test Mail", TestMailBody(), Account, "Digital Signage Management", reciver);
                
                // A successful send locks the settings and swaps the Test button for the Unlock
                // button. A failed send leaves the fields editable, and MailUnlock restores the
                // Test button.
                if (Status)
                {
                    MailLock();
                    btMailUnlock.Visibility = Visibility.Visible;
                    btMailTest.Visibility = Visibility.Hidden;
                }
                else
                {
                    MailUnlock();
                }

            }
            else
            {
                // Each message text is taken from htCurrentMutiMsg when it holds the key, and a
                // built-in English text is shown otherwise. The same lookup-then-fallback pattern
                // recurs through the rest of the window.
                if (htCurrentMutiMsg.Contains("M24"))
                    MessageBox.Show(htCurrentMutiMsg["M24"].ToString());
                else
                    MessageBox.Show("Please fill out all the fields.");
            }
        }


        /*
         * (Method) SendResponsMail: 回覆郵件
         */

        private void SendResponsMail(string TaskID)
        {
            //收件者資料
            DataTable dt = CommonFunction.LoadDefaultSetting("Mail");

            // Nothing is sent when no Mail default setting is stored. The SMTP host is kept in the
            // AliasName column.
            if (dt.Rows.Count > 0)
            {
                string MailServer = dt.Rows[0]["AliasName"].ToString();
                string Port = dt.Rows[0]["Port"].ToString();
                string Account = dt.Rows[0]["Account"].ToString();
                string Password = dt.Rows[0]["Password"].ToString();
                bool SSL = true;

                // The cell is an object compared with the string "1" through Equals, so SSL is on
                // only when the column holds exactly that string. A numeric 1 or DBNull turns SSL
                // off.
                if (dt.Rows[0]["MailSSL"].Equals("1"))
                    SSL = true;
                else
                    SSL = false;

                ArrayList reciver = new ArrayList();
                string sql = string.Empty;
                ListDictionary list = new ListDictionary();

                // Recipients come from c_mailgroup for CurrentUUID rather than from the list box.
                // They use the same 'Name: Mail' format.
                sql += "select * from c_mailgroup where UUID=@UUID";
                list.Add("UUID", CurrentUUID);

                // dt is reused here, so the recipient rows replace the settings table. The
                // settings values must therefore be copied out first, as above.
                dt = DB.SelectDB(sql, list);


                string user = string.Empty;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    user = dt.Rows[i]["Name"].ToString() + ": " + dt.Rows[i]["Mail"].ToString();
                    reciver.Add(user);
                }

                string s_title = string.Empty;

                // The subject depends only on whether TaskID is in alTaskFail, which must already
                // be filled when this runs for a failure to be reported.
                if (alTaskFail.Contains(TaskID))
                    s_title = "Digital Signage Station - Failed to upload the Task";
                else
                    s_title = "Digital Signage Station - The Task uploaded successfully";

                // The task ID is passed as the first argument, where SendTestMail passes "Test".
                HttpAPI.SendMail(TaskID, MailServer, int.Parse(Port), SSL, Account, Password, s_title, MailRespone(TaskID), Account, "Digital Signage Station", reciver);
            }

        }

        /*
         * (Method) MailRespone: 中間表郵件回覆格式
         */
        private string MailRespone(string TaskID)
        {
            string Mail = string.Empty;

            // The device table is built first. Its column order, fixed by CreateDTFormat, becomes
            // the header order of the mail table.
            DataTable dtECDHis = BindECDHis(TaskID, CurrentUUID);

            Mail += @"<html>
                            <head>
                                <meta content='text/html; charset=UTF-8' http-equiv='content-type'>
                                <title></title>
                            </head>
                            
                            <style>
                            table, th, td {
                                border: 1px solid black;
                            }
                            th{
                                background-color:#7fffd4;
                            }
                            </style>

                            <body>
                            <p>Dear Customers, </p>";

            // An empty task name is written when no r_task row matches.
            Mail += "<p>Task Name: " + GetTaskName(TaskID, CurrentUUID) + "</p>";
            
            Mail += "<p>Content</p>";
            // The content paragraph is BindSignageContent's channel list, with one channel per
            // line separated by </br> tags.
            Mail += "<p>" + BindSignageContent(TaskID, CurrentUUID) + "</p></br>";
            Mail += "<table>";
            Mail += "<tr>";

            // Header cells use each ColumnName, which CreateDTFormat sets equal to the Caption.
            for (int i = 0; i < dtECDHis.Columns.Count; i++)
            {
                Mail += "<th>" + dtECDHis.Columns[i].ColumnName + "</th>";
            }

            Mail += "</tr>";

            for (int k = 0; k < dtECDHis.Rows.Count; k++)
            {
                Mail += "<tr>";

                for (int t = 0; t < dtECDHis.Columns.Count; t++)
                {
                    // Cells holding exactly "X" are shown in red, and all other cells are plain.
                    // Status is X whenever any step is X, so a failed device always shows at least
                    // two red cells.
                    if (dtECDHis.Rows[k][t].ToString().Equals("X"))
                        Mail += "<td><p style='color:red'>" + dtECDHis.Rows[k][t].ToString() + "</p></td>";
                    else
                        Mail += "<td>" + dtECDHis.Rows[k][t].ToString() + "</td>";
                }
                Mail += "</tr>";
            }

            Mail += "</table>";
            Mail += "</br></br><p>Bests,</p>";
            Mail += "<p>MelriLia</p>";
            Mail += "</body></html>";

            return Mail;
        }

        /*
         * (mMethod) GetTaskName: 顯示任務概要
         */
        private string GetTaskName(string sTaskID, string CurrentUUID)
        {
            DataTable dt = new DataTable();
            ListDictionary list = new ListDictionary();

            string sql = string.Empty;

            sql += " select * from r_task  ";
            sql += " where taskid=@taskid and uuid=@uuid ";

            list.Add("taskid", sTaskID);
            list.Add("uuid", CurrentUUID);

            dt = DB.SelectDB(sql, list);

            string Name = string.Empty;

            // Only the first matching row is used. With no match, the empty string set above is
            // returned.
            if (dt.Rows.Count > 0)
                Name = dt.Rows[0]["TaskName"].ToString();

            return Name;
        }



        /*
         * (Method) BindSignageContent: 顯示任務設定的影片或圖片名稱
         */
        private string BindSignageContent(string TaskID, string CurrentUUID)
        {
            DataTable dtTaskCH = new DataTable();

            string sMail = string.Empty;
            string CH = string.Empty;
            string FileName = string.Empty;

            // Rows arrive ordered by channel and then sequence, and the grouping below relies on
            // that order. A channel that reappeared after another one would start a second
            // 'Channel' entry.
            dtTaskCH = dtGetTaskCH(TaskID, CurrentUUID);

            // Example: rows (1, a.mp4), (1, b.jpg, dwell 10), (2, c.mp4) produce 'Channel 1:
            // a.mp4, b.jpg<10></br>Channel 2: c.mp4'.
            for (int j = 0; j < dtTaskCH.Rows.Count; j++)
            {
                FileName = dtTaskCH.Rows[j]["FileName"].ToString();

                // Only the part after the last backslash is kept, so 'D:\media\a.mp4' becomes
                // 'a.mp4'. The test is > 0, so a name whose only backslash is at index 0 is left
                // whole.
                if (FileName.LastIndexOf("\\") > 0)
                {
                    FileName = FileName.Substring(FileName.LastIndexOf("\\") + 1, FileName.Length - (FileName.LastIndexOf("\\") + 1));
                }

                // CH holds the previous row's channel. A new heading starts on the first row or
                // whenever the channel changes, and every heading except the first is preceded by
                // a line break. If a channel value is itself empty, CH stays empty and each such
                // row starts its own heading.
                if (CH.Equals(string.Empty) || !CH.Equals(dtTaskCH.Rows[j]["Channel"].ToString()))
                {
                    if (!CH.Equals(string.Empty))
                    {
                        sMail += "</br>";
                    }

                    sMail += "Channel " + dtTaskCH.Rows[j]["Channel"].ToString() + ": ";
                }
                else
                {
                    sMail += ", ";
                }

                sMail += FileName;

                // Names containing '.jpg' (matched case-sensitively) get their DwellTime appended
                // in angle brackets. Other files get no dwell time.
                if (FileName.Contains(".jpg"))
                    sMail += "<" + dtTaskCH.Rows[j]["DwellTime"].ToString() + ">";

                CH = dtTaskCH.Rows[j]["Channel"].ToString();

            }

            // Returns an empty string when the task has no channel rows.
            return sMail;
        }

        /*
         * (mMethod) dtGetTaskCH: 取該任務的CH
         */
        private DataTable dtGetTaskCH(string sTaskID, string CurrentUUID)
        {
            ListDictionary list = new ListDictionary();
            string sql = string.Empty;

            // Ordering by channel and then sequence is what BindSignageContent's grouping depends
            // on.
            sql += " select * from l_task_channel where taskid=@taskid and uuid=@uuid order by channel, sequence  ";

            list.Add("taskid", sTaskID);
            list.Add("uuid", CurrentUUID);

            return DB.SelectDB(sql, list);
        }


        /*
         * (method) BindECDHis: 中期表ECD的歷史資訊從V,X轉換方式
         */
        private DataTable BindECDHis(string TaskID, string CurrentUUID)
        {

            // The result always carries CreateDTFormat's columns, even when no devices are found
            // and no rows are added.
            DataTable dt = CreateDTFormat();//固定表格資訊

            // Holds the device names already reported, so only the first row per alias name is
            // used. dtExeECDLink orders by aliasname and then starttime descending, so that first
            // row is the alias's latest run.
            ArrayList alReportedAlias = new ArrayList();

            DataTable dtdistinct = dtExeECDLink(TaskID, CurrentUUID);

            for (int i = 0; i < dtdistinct.Rows.Count; i++)
            {
                string sAliasName = dtdistinct.Rows[i]["aliasname"].ToString();
                string sIP = dtdistinct.Rows[i]["ip"].ToString();

                if (!alReportedAlias.Contains(sAliasName))
                {
                    alReportedAlias.Add(sAliasName);

                    // The start and end times are parsed and reformatted as 'yyyy/MM/dd HH:mm:ss',
                    // and they are passed in that form to dtECDHisIP. A value that
                    // Convert.ToDateTime cannot parse throws.
                    string TaskStartTime = Convert.ToDateTime(dtdistinct.Rows[i]["starttime"].ToString()).ToString("yyyy/MM/dd HH:mm:ss");
                    string TaskEndTime = Convert.ToDateTime(dtdistinct.Rows[i]["endtime"].ToString()).ToString("yyyy/MM/dd HH:mm:ss");
                    // The task's end time stands in when no history row matches this device.
                    string EndTime = TaskEndTime;

                    // Fetches the history rows for this IP, or with an empty IP, that lie inside
                    // the task's start-to-end window.
                    DataTable dtHis = dtECDHisIP(TaskID, CurrentUUID, sIP, TaskStartTime, TaskEndTime);
                    // Steps that must be seen start false. Connection and channel start true and
                    // turn false only when a failure is reported. A device with no history rows
                    // therefore has conversion false, and every step becomes X.
                    bool conversion = false;//轉檔
                    bool compression = false;//壓縮
                    bool connection = true;//連線
                    bool upload = false;//上傳檔案
                    bool layout = false;//上傳 layout
                    bool channel = true;//上傳 channel
                    bool reboot = false;//重開機

                    for (int j = 0; j < dtHis.Rows.Count; j++)
                    {
                        // Matching is by substring and does not depend on order, and a flag stays
                        // set once a row sets it. The upload and layout texts end with a single
                        // ellipsis character, not three dots, so the stored status must contain
                        // that character.
                        string status = dtHis.Rows[j]["Status"].ToString();

                        if (status.Contains("Conversion Completed"))
                            conversion = true;
                        if (status.Contains("Compression Completed"))
                            compression = true;
                        if (status.Contains("Connection Failed"))
                        {
                            connection = false;
                        }

                        if (status.Contains("Uploading Files…"))
                        {
                            upload = true;
                        }
                        if (status.Contains("Uploading the Layout…"))
                        {
                            layout = true;
                        }
                        if (status.Contains("Channel Upload Failed"))
                        {
                            channel = false;
                        }

                        if (status.Contains("Reboot ECD Completed"))
                        {
                            reboot = true;
                        }

                        // Rows with an empty IP never match here, so only rows for this exact IP
                        // move EndTime. After the loop, EndTime holds the value from the last such
                        // row in Status order, which need not be the latest time.
                        if (sIP.Equals(dtHis.Rows[j]["IP"].ToString()))
                            EndTime = dtHis.Rows[j]["EndTime"].ToString();
                    }


                    //把固定格式塞進去
                    DataRow dr = dt.NewRow();
                    dr["Device Name"] = sAliasName;
                    dr["IP"] = sIP;
                    dr["Start Time"] = TaskStartTime;
                    // EndTime is either a database string or the formatted task end. It is parsed
                    // again, both for display and for Duration.
                    dr["End Time"] = Convert.ToDateTime(EndTime).ToString("yyyy/MM/dd HH:mm:ss");
                    // Duration is the absolute gap. For example, a start of 10:00:00 and an end of
                    // 11:05:30 give '01:05:30'.
                    dr["Duration"] = DateDiff(Convert.ToDateTime(TaskStartTime), Convert.ToDateTime(EndTime));

                    // The steps form a chain: the first unconfirmed step and every later step are
                    // marked X, and Status is V only when all seven steps are V. For example, if
                    // conversion and compression are seen plus a 'Connection Failed' row, the row
                    // reads V, V, then X from Connection through Reboot, and Status is X.
                    if (conversion)
                    {
                        dr["Conversion"] = "V";
                        if (compression)
                        {
                            dr["Compression"] = "V";
                            if (connection)
                            {
                                dr["Connection"] = "V";
                                if (upload)
                                {
                                    dr["Upload"] = "V";
                                    if (layout)
                                    {
                                        dr["Layout"] = "V";
                                        if (channel)
                                        {
                                            dr["Channel"] = "V";
                                            if (reboot)
                                            {
                                                dr["Reboot"] = "V";
                                                dr["Status"] = "V";
                                            }
                                            else
                                            {
                                                dr["Reboot"] = "X";
                                                dr["Status"] = "X";
                                            }
                                        }
                                        else
                                        {
                                            dr["Channel"] = "X";
                                            dr["Reboot"] = "X";
                                            dr["Status"] = "X";

                                        }
                                    }
                                    else
                                    {
                                        dr["Layout"] = "X";
                                        dr["Channel"] = "X";
                                        dr["Reboot"] = "X";
                                        dr["Status"] = "X";
                                    }
                                }
                                else
                                {
                                    dr["Upload"] = "X";
                                    dr["Layout"] = "X";
                                    dr["Channel"] = "X";
                                    dr["Reboot"] = "X";
                                    dr["Status"] = "X";
                                }
                            }
                            else
                            {
                                dr["Connection"] = "X";
                                dr["Upload"] = "X";
                                dr["Layout"] = "X";
                                dr["Channel"] = "X";
                                dr["Reboot"] = "X";
                                dr["Status"] = "X";
                            }
                        }
                        else
                        {
                            dr["Compression"] = "X";
                            dr["Connection"] = "X";
                            dr["Upload"] = "X";
                            dr["Layout"] = "X";
                            dr["Channel"] = "X";
                            dr["Reboot"] = "X";
                            dr["Status"] = "X";
                        }
                    }
                    else
                    {
                        dr["Conversion"] = "X";
                        dr["Compression"] = "X";
                        dr["Connection"] = "X";
                        dr["Upload"] = "X";
                        dr["Layout"] = "X";
                        dr["Channel"] = "X";
                        dr["Reboot"] = "X";
                        dr["Status"] = "X";
                    }

                    // At most one row is added per alias name, so two IPs under one alias yield
                    // only the first IP's row.
                    dt.Rows.Add(dr);
                }

            }

            return dt;
        }

        /*
         * (mMethod) CreateDTFormat: 郵件固定格式
         */
        private DataTable CreateDTFormat()
        {
            // Each check runs on a new, empty table, so every test passes and all thirteen columns
            // are added in the order written here.
            DataTable dt = new DataTable();
            DataColumn dc = new DataColumn();

            // This column order becomes the mail table's order: device and timing columns first,
            // then Status, then the seven steps.
            if (!dt.Columns.Contains("AliasName"))
            {
                dc = new DataColumn();
                // Every column is a nullable string. BindECDHis fills all of them for each row it
                // adds.
                dc.DataType = System.Type.GetType("System.String");
                dc.AllowDBNull = true;
                dc.Caption = "Device Name";
                dc.ColumnName = "Device Name";
                dt.Columns.Add(dc);
            }

            if (!dt.Columns.Contains("IP"))
            {
                dc = new DataColumn();
                dc.DataType = System.Type.GetType("System.String");
                dc.AllowDBNull = true;
                dc.Caption = "IP";
                dc.ColumnName = "IP";
                dt.Columns.Add(dc);
            }


            if (!dt.Columns.Contains("StartTime"))
            {
                dc = new DataColumn();
                dc.DataType = System.Type.GetType("System.String");
                dc.AllowDBNull = true;
                dc.Caption = "Start Time";
                dc.ColumnName = "Start Time";
                dt.Columns.Add(dc);
            }

            if (!dt.Columns.Contains("End Time"))
            {
                dc = new DataColumn();
                dc.DataType = System.Type.GetType("System.String");
                dc.AllowDBNull = true;
                dc.Caption = "End Time";
                dc.ColumnName = "End Time";
                dt.Columns.Add(dc);
            }

            if (!dt.Columns.Contains("Duration"))
            {
                dc = new DataColumn();
                dc.DataType = System.Type.GetType("System.String");
                dc.AllowDBNull = true;
                dc.Caption = "Duration";
                dc.ColumnName = "Duration";
                dt.Columns.Add(dc);
            }

            if (!dt.Columns.Contains("Status"))
            {
                dc = new DataColumn();
                dc.DataType = System.Type.GetType("System.String");
                dc.AllowDBNull = true;
                dc.Caption = "Status";
                dc.ColumnName = "Status";
                dt.Columns.Add(dc);
            }

            if (!dt.Columns.Contains("Conversion"))
            {
                dc = new DataColumn();
                dc.DataType = System.Type.GetType("System.String");
                dc.AllowDBNull = true;
                dc.Caption = "Conversion";
                dc.ColumnName = "Conversion";
                dt.Columns.Add(dc);
            }

            if (!dt.Columns.Contains("Compression"))
            {
                dc = new DataColumn();
                dc.DataType = System.Type.GetType("System.String");
                dc.AllowDBNull = true;
                dc.Caption = "Compression";
                dc.ColumnName = "Compression";
                dt.Columns.Add(dc);
            }

            if (!dt.Columns.Contains("Connection"))
            {
                dc = new DataColumn();
                dc.DataType = System.Type.GetType("System.String");
                dc.AllowDBNull = true;
                dc.Caption = "Connection";
                dc.ColumnName = "Connection";
                dt.Columns.Add(dc);
            }


            if (!dt.Columns.Contains("Upload"))
            {
                dc = new DataColumn();
                dc.DataType = System.Type.GetType("System.String");
                dc.AllowDBNull = true;
                dc.Caption = "Upload";
                dc.ColumnName = "Upload";
                dt.Columns.Add(dc);
            }

            if (!dt.Columns.Contains("Layout"))
            {
                dc = new DataColumn();
                dc.DataType = System.Type.GetType("System.String");
                dc.AllowDBNull = true;
                dc.Caption = "Layout";
                dc.ColumnName = "Layout";
                dt.Columns.Add(dc);
            }

            if (!dt.Columns.Contains("Channel"))
            {
                dc = new DataColumn();
                dc.DataType = System.Type.GetType("System.String");
                dc.AllowDBNull = true;
                dc.Caption = "Channel";
                dc.ColumnName = "Channel";
                dt.Columns.Add(dc);
            }

            if (!dt.Columns.Contains("Reboot"))
            {
                dc = new DataColumn();
                dc.DataType = System.Type.GetType("System.String");
                dc.AllowDBNull = true;
                dc.Caption = "Reboot";
                dc.ColumnName = "Reboot";
                dt.Columns.Add(dc);
            }

            return dt;
        }



        /*
         * (mMethod) dtExeECDLink: 取Distinct ECD IP
         */
        private DataTable dtExeECDLink(string TaskID, string CurrentUUID)
        {
            string sql = string.Empty;
            ListDictionary list = new ListDictionary();

            // DISTINCT covers all four columns, so an alias with several runs gives several rows.
            // Ordering puts each alias's latest start first, and that is the row BindECDHis keeps.
            sql += " select distinct aliasname, ip, starttime, endtime  from l_task_ip_dev ";
            sql += " where TaskID=@TaskID and UUID=@UUID ";
            sql += " order by aliasname, starttime desc ";

            list.Add("TaskID", TaskID);
            list.Add("UUID", CurrentUUID);

            return DB.SelectDB(sql, list);
        }

        /*
         * (mMethod) dtECDHisIP: 取個IP的各項下載情形
         */
        private DataTable dtECDHisIP(string TaskID, string CurrentUUID, string sIP, string TaskStartTime, string TaskEndTime)
        {
            string sql = string.Empty;

            ListDictionary list = new ListDictionary();

            // Rows with an empty IP are included for every device, so their statuses count toward
            // each device's flags in BindECDHis.
            sql += " select * from h_taskresult h ";
            sql += " where TaskID=@TaskID and UUID=@UUID  ";

            sql += " and (ip=@ip or length(ip)=0 ) ";

            // The bounds are the formatted strings from BindECDHis, passed through MySQL's
            // date_format, and both ends are inclusive. A row must start at or after the task
            // start and end at or before the task end.
            sql += " and EndTime <= date_format(@EndTime, '%Y-%m-%d %T') ";
            sql += " and StartTime >= date_format(@StartTime, '%Y-%m-%d %T') ";

            // Rows are sorted by Status text, which decides which row sets EndTime last in
            // BindECDHis.
            sql += " order by h.`Status`; ";

            list.Add("TaskID", TaskID);
            list.Add("UUID", CurrentUUID);
            list.Add("ip", sIP);
            list.Add("StartTime", TaskStartTime);
            list.Add("EndTime", TaskEndTime);

            return DB.SelectDB(sql, list);
        }

        /*
         * (mMethod) DateDiff:算出時間的差異
         */
        private string DateDiff(DateTime DateTime1, DateTime DateTime2)
        {
            // Both times become tick spans, and Duration makes the difference non-negative, so the
            // argument order does not matter. Only hours, minutes and seconds are printed, so
            // whole days drop out: a gap of 1 day 2 hours prints '02:00:00'.
            TimeSpan ts1 = new TimeSpan(DateTime1.Ticks);
            TimeSpan ts2 = new TimeSpan(DateTime2.Ticks);

            TimeSpan ts = ts1.Subtract(ts2).Duration();

            return ts.Hours.ToString("00") + ":" + ts.Minutes.ToString("00")
                + ":" + ts.Seconds.ToString("00");
        }

        /*
         * (method) MailLock: 輸入框鎖定
         */
        private void MailLock()
        {
            // Disables every mail setting control and enables btMailSetup. The Test/Unlock
            // visibility swap is left to SendTestMail.
            tbSMTP.IsEnabled = false;
            tbSMTPPort.IsEnabled = false;
            tbMailAccount.IsEnabled = false;
            pwMailPW.IsEnabled = false;
            rbSSLTrue.IsEnabled = false;
            rbSSLFalse.IsEnabled = false;
            btMailGroup.IsEnabled = false;
            lbxMailGroup.IsEnabled = false;

            btMailSetup.IsEnabled = true;
        }
        /*
         * (method) MailUnlock: 輸入框解鎖
         */
        private void MailUnlock()
        {
            // The reverse of MailLock. It also shows the Test button and hides the Unlock button,
            // so it fully returns the view to edit mode.
            tbSMTP.IsEnabled = true;
            tbSMTPPort.IsEnabled = true;
            tbMailAccount.IsEnabled = true;
            pwMailPW.IsEnabled = true;
            rbSSLTrue.IsEnabled = true;
            rbSSLFalse.IsEnabled = true;
            btMailGroup.IsEnabled = true;
            lbxMailGroup.IsEnabled = true;

            btMailSetup.IsEnabled = false;

            btMailTest.Visibility = Visibility.Visible;
            btMailUnlock.Visibility = Visibility.Hidden;
        }

        /*
         * (method) TestMailBody : 郵件內容
         */
        private string TestMailBody()
        {
            // Fixed HTML body used only by the test send. The runs of &nbsp; only indent the text.
            return @"<html>
                                <head>
                                    <meta content='text/html; charset=UTF-8' http-equiv='content-type'>
                                    <title></title>
                                </head>
                                <body>
                                    <p>Dear Sir: </p>
                                    <p>&nbsp;&nbsp;&nbsp; <span style='font-weight: bold; color: #3333ff;'>Mail
                                        setup finish</span> in Digital Signage Management.</p>
                                    <p><span style='color: #3333ff;'><span style='color: black;'>&nbsp;&nbsp;&nbsp;
                                          &nbsp;&nbsp;&nbsp; &nbsp;&nbsp;&nbsp; &nbsp;&nbsp;&nbsp;
                                          &nbsp;&nbsp;&nbsp; &nbsp;&nbsp;&nbsp; &nbsp;&nbsp;&nbsp;
                                          &nbsp;&nbsp;&nbsp; Best Regards.</span><br>
                                      </span></p>
                                    <p><br>
                                    </p>
                                </body>
                           </html>";
        }

        /// <summary>
        /// Keeps a text box digits-only. If the new text fails ^[0-9]*$, its last character is
        /// dropped and the caret moves to the end. Setting Text raises TextChanged again, so the
        /// shortened text is checked in turn until it passes or is empty. For example, typing 'a'
        /// after '25' gives '25a', which is cut back to '25'. A non-digit inserted mid-text still
        /// removes only the final character on each pass.
        /// </summary>
        private void TextInt_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            var box = (System.Windows.Controls.TextBox)sender;

            if (box.Text.Length > 0)
            {
                string pattern = @"^[0-9]*$";
                string PreText = box.Text.Substring(0, (box.Text.Length - 1));
                Match m = Regex.Match(box.Text, pattern);
                if (!m.Success)
                {
                    box.Text = PreText;
                    box.SelectionStart = box.Text.Length;
                }
                else
                {
                    PreText = box.Text;
                }
            }
        }


        /*
        * (method) MailDefaultSetting: 郵件預設值
        */
        private void MailDefaultSetting()
        {
            string Mac = HttpAPI.GetMacAddress();
            DataTable dt = CommonFunction.LoadDefaultSetting("Mail");

            // When a stored Mail row exists, it fills the fields. MailSSL selects the radio button
            // using the same exact "1" string test as SendResponsMail.
            if (dt.Rows.Count > 0)
            {
                tbSMTP.Text = dt.Rows[0]["AliasName"].ToString();
                tbSMTPPort.Text = dt.Rows[0]["Port"].ToString();
                tbMailAccount.Text = dt.Rows[0]["Account"].ToString();
                pwMailPW.Password = dt.Rows[0]["Password"].ToString();

                if (dt.Rows[0]["MailSSL"].Equals("1"))
                    rbSSLTrue.IsChecked = true;
                else
                    rbSSLFalse.IsChecked = true;
            }
            else
            {

                // With no stored row, a fixed host and account are shown and SSL is selected. The
                // port box keeps whatever it already holds.
                tbSMTP.Text = "soic.zenmemex.com.tw";
                tbMailAccount.Text = "brilatia@zenmemex.com.tw";
                // No password is built in: the user types the account's own.
                pwMailPW.Password = "";
                rbSSLTrue.IsChecked = true;
            }
        }

        /*
        * (method) MailDefaultGroup: 郵件收件者預設值
        */
        private void MailDefaultGroup()
        {
            // The name and mail inputs are cleared, then each c_mailgroup row is appended to the
            // list box as 'Name: Mail'. Existing items are removed only when no rows are found, so
            // calling this twice with rows present lists each recipient twice.
            tbMailName.Text = "";
            tbMail.Text = "";

            string sql = string.Empty;
            ListDictionary list = new ListDictionary();
            DataTable dt = new DataTable();

            sql += "select * from c_mailgroup where UUID=@UUID";
            list.Add("UUID", CurrentUUID);

            dt = DB.SelectDB(sql, list);

            string user = string.Empty;
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                user = dt.Rows[i]["Name"].ToString() + ": " + dt.Rows[i]["Mail"].ToString();

                lbxMailGroup.Items.Add(user);
            }

            if (!(dt.Rows.Count > 0))
                lbxMailGroup.Items.Clear();
        }

        #region license
        private void btLincenseOnline_Click(object sender, RoutedEventArgs e)
        {
            string Mac = getUserMAC();
            // The six key boxes are joined with dashes. For example, parts AB, CD, EF, GH, IJ, KL
            // give 'AB-CD-EF-GH-IJ-KL'.
            string strLicense = tbLK1.Text + "-" + tbLK2.Text + "-" + tbLK3.Text + "-" + tbLK4.Text + "-" + tbLK5.Text + "-" + tbLK6.Text;
            string UserName = tbLKAccount.Text;
            string Password = pwLKPW.Password;
            string strActivation = string.Empty;
            uint strErrorCode = 0;

            // The joined key, the MAC, the account and the password go to RegisterByLicenseKey. On
            // success, the out argument holds the activation key used for the rest of this method.
            bool result = LicenseHelper.RegisterByLicenseKey(
                            strLicense,
                            Mac,
                            UserName,
                            Password,
                            false,
                            out strActivation,
                            out strErrorCode
                        );

            if (result)
            {
                // The activation key is read back to obtain its license Key, which is compared
                // with the Key column of dtLK.
                ActivationInfoResult info = LicenseHelper.GetActivationInfoByActivationKey(strActivation);
                if (info.Success)
                {

                    bool isexist = false;

                    // A linear scan of dtLK. A key already listed stops the import with the M25
                    // message, and nothing is written.
                    for (int i = 0; i < dtLK.Rows.Count; i++)
                    {
                        if (info.Key.Equals(dtLK.Rows[i]["Key"].ToString()))
                        {
                            isexist = true;
                            break;
                        }
                    }


                    if (!isexist)
                    {
                        string l_cn = info.ChannelNumber;

                            // System.ini is expected beside the entry assembly. If it is missing,
                            // a message is shown and the application shuts down.
                            string currentPath = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
                            string systemconfig = System.IO.Path.Combine(currentPath, "System.ini");
                            FileInfo tfi = new FileInfo(systemconfig);
                            if (tfi.Exists)
                            {
                                // The [License]…[EndLicense] section is created first, and the
                                // activation key is then written inside it. A false return from
                                // TxtCreateValue is reported with the 'already existed' message.
                                // On success, UpdateDgLK and SurplusLK run, but unlike the offline
                                // path the inputs are not cleared.
                                CommonFunction.TxtCreateNode(systemconfig, "[License]", "[EndLicense]");
                                bool value = CommonFunction.TxtCreateValue(systemconfig, "[License]", "[EndLicense]", strActivation);

                                if (value)
                                {
                                    MessageBox.Show("Update Seccess");
                                    UpdateDgLK();
                                    SurplusLK();
                                }
                                else
                                {
                                    if (htCurrentMutiMsg.Contains("M25"))
                                        MessageBox.Show(htCurrentMutiMsg["M25"].ToString());
                                    else
                                        MessageBox.Show("This license key already existed.");

                                }
                            }
                            else
                            {
                                if (htCurrentMutiMsg.Contains("M04"))
                                    MessageBox.Show(systemconfig + "  " + htCurrentMutiMsg["M50"].ToString());
                                else
                                    MessageBox.Show(systemconfig + " This file does not exist.");

                                Application.Current.Shutdown();
                            }

                    }
                    else
                    {
                        if (htCurrentMutiMsg.Contains("M25"))
                            MessageBox.Show(htCurrentMutiMsg["M25"].ToString());
                        else
                            MessageBox.Show("This license key already existed.");
                    }
                }
                else
                    if (htCurrentMutiMsg.Contains("M26"))
                        MessageBox.Show(htCurrentMutiMsg["M26"].ToString());
                    else
                        MessageBox.Show("The MAC address does not match this license key.");
            }
            else
            {
                // The numeric out code is cast to LicenseHelper.ErrorCode and its name is shown. A
                // code with no matching enum member shows as the number itself.
                LicenseHelper.ErrorCode strError = (LicenseHelper.ErrorCode)strErrorCode;

                MessageBox.Show(strError.ToString());

            }

        }


        /// <summary>
        /// Empties both the online inputs (six key parts, account and password) and the offline
        /// activation box.
        /// </summary>
        private void ClearLincenseInput()
        {
            tbLK1.Text = "";
            tbLK2.Text = "";
            tbLK3.Text = "";
            tbLK4.Text = "";
            tbLK5.Text = "";
            tbLK6.Text = "";
            tbLKAccount.Text = "";
            pwLKPW.Password = "";

            tbLKActivation.Text = "";
        }

        private void btLincenseOffline_Click(object sender, RoutedEventArgs e)
        {
            string Mac = getUserMAC();
            // The offline path needs only the activation text and the MAC, with no account. After
            // LicenseHelper accepts the key, the address inside the activation info is also
            // compared with this machine's adapters.
            string strActivation = tbLKActivation.Text.Trim();

            bool result = LicenseHelper.RegisterByActivationKey(strActivation, Mac);

            if (result)
            {
                // If the activation info cannot be read, the method ends without showing any
                // message.
                ActivationInfoResult info = LicenseHelper.GetActivationInfoByActivationKey(strActivation);

                if (info.Success)
                {
                    bool isexist = false;

                    for (int i = 0; i < dtLK.Rows.Count; i++)
                    {
                        if (info.Key.Equals(dtLK.Rows[i]["Key"].ToString()))
                        {
                            isexist = true;
                            break;
                        }
                    }

                    if (!isexist)
                    {
                        // The license address has its dashes removed before the comparison. The
                        // values in GetFormatMAC's table must be dash-free to match, and any one
                        // adapter matching is enough.
                        Hashtable address = HttpAPI.GetFormatMAC();

                        bool IsMatch = false;

                        foreach (string key in address.Keys)
                        {
                            if (info.Address.ToString().Replace("-", "").Equals(address[key].ToString()))
                            {
                                IsMatch = true;
                                break;
                            }
                        }

                        if (IsMatch)
                        {
                            string l_cn = info.ChannelNumber;

                            // A channel count of zero or less ends the method with no message.
                            // int.Parse throws on text that is not a number.
                            if (int.Parse(l_cn) > 0)
                            {
                                string currentPath = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
                                string systemconfig = System.IO.Path.Combine(currentPath, "System.ini");
                                FileInfo tfi = new FileInfo(systemconfig);
                                if (tfi.Exists)
                                {
                                    // Same write sequence as the online path. In addition, success
                                    // clears every license input through ClearLincenseInput.
                                    CommonFunction.TxtCreateNode(systemconfig, "[License]", "[EndLicense]");
                                    bool value = CommonFunction.TxtCreateValue(systemconfig, "[License]", "[EndLicense]", strActivation);

                                    if (value)
                                    {
                                        MessageBox.Show("Update Seccess");
                                        UpdateDgLK();
                                        SurplusLK();
                                        ClearLincenseInput();
                                    }
                                    else
                                    {
                                        if (htCurrentMutiMsg.Contains("M25"))
                                            MessageBox.Show(htCurrentMutiMsg["M25"].ToString());
                                        else
                                            MessageBox.Show("This license key already existed.");

                                    }
                                }
                                else
                                {
                                    if (htCurrentMutiMsg.Contains("M04"))
                                        MessageBox.Show(systemconfig + "  " + htCurrentMutiMsg["M50"].ToString());
                                    else
                                        MessageBox.Show(systemconfig + " This file does not exist.");

                                    Application.Current.Shutdown();
                                }
                            }
                        }
                        else
                        {
                            if (htCurrentMutiMsg.Contains("M27"))
                                MessageBox.Show(htCurrentMutiMsg["M27"].ToString());
                            else
                                MessageBox.Show("The MAC is not Match by License");
                        }
                    }
                    else
                    {
                        if (htCurrentMutiMsg.Contains("M25"))
                            MessageBox.Show(htCurrentMutiMsg["M25"].ToString());
                        else
                            MessageBox.Show("This license key already existed.");
                    }
                }

            }
            else
            {
                // A false return from RegisterByActivationKey gives the M28 message. This is the
                // only failure message the offline path shows before any file work.
                if (htCurrentMutiMsg.Contains("M28"))
                    MessageBox.Show(htCurrentMutiMsg["M28"].ToString());
                else
                    MessageBox.Show("Failed to import the activation file.");
            }
        }



        #endregion
    }
}

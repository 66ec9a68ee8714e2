/*
 * Static helpers for the signage utility: a message table, sectioned text files such as
 * System.ini, a UUID kept in that file and in a MySQL table, zipping, DES text encryption, sample
 * and Excel import files, table conversions, file dialogs and a self-closing message box. The
 * helpers that read or rewrite text files share one format. A section starts at a line exactly
 * equal to a begin marker and ends at a line exactly equal to an end marker, and the marker lines
 * themselves are never treated as data. TxtCreateNode or HashtabNodeToTxt add markers and key
 * lines, HashtableToTxt fills in values, and TxtToHashtable or TxtToArraylist read them back.
 * loadUUID reads the UUID section and feeds LoadDefaultSetting, and Zip polls IsFileLocked before
 * copying each file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;
using System.Security.Cryptography;
using System.Data.SqlClient;
using System.Diagnostics;
using WPF_SignageUtility.API;
using MySql.Data.MySqlClient;
using Excel = Microsoft.Office.Interop.Excel;

namespace WPF_SignageUtility
{
    /// <summary>
    /// Holds only static helpers and nested types. Its shared static state is the lock object used
    /// by IsFileLocked and the fields of AutoClosingMessageBox.
    /// </summary>
    class CommonFunction
    {
        /// <summary>
        /// Exposes a progress percentage for data binding. It listens to a
        /// ProgressChangedEventHandler handed in by the caller and republishes each reported
        /// percentage through INotifyPropertyChanged.
        /// </summary>
        public class Task : INotifyPropertyChanged
        {
            public int Progress
            {
                get
                {
                    return _progress;
                }
                private set
                {
                    // Raising only on a real change means repeated reports of the same percentage,
                    // say 40 then 40, send a single notification.
                    if (_progress != value)
                    {
                        _progress = value;
                        OnPropertyChanged("Progress");
                    }
                }
            }
            private int _progress = 0;

            /// <summary>
            /// The handler is taken by ref because delegates are immutable: += builds a new
            /// combined delegate and stores it back into the caller's variable. Passed by value,
            /// the subscription would land on a copy, and the caller's later invocations would
            /// never reach this object.
            /// </summary>
            public Task(ref ProgressChangedEventHandler progressChangedEvent)
            {
                // The setter is private, so this lambda is the only path by which Progress
                // changes. Because it runs synchronously on whatever thread raises the event,
                // PropertyChanged fires on that thread too.
                progressChangedEvent += (s, e) => Progress = e.ProgressPercentage;
            }

            public event PropertyChangedEventHandler PropertyChanged;
            void OnPropertyChanged(String propertyName)
            {
                // The null check skips raising when nobody has subscribed; invoking a null
                // delegate would throw NullReferenceException.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }


        /// <summary>
        /// 預設Msg Hashtable M01->Error   D01->Display

        /// </summary>
        /// <returns></returns>
        /// 

        public static Hashtable DefaultMsg()
        {
            // A new table is built on every call, so a caller that edits or removes entries
            // changes only its own copy. Every key must stay unique: the collection initializer
            // calls Add, which throws ArgumentException on a repeated key whenever this method
            // runs.
            Hashtable MsgHT = new Hashtable
                                        {
                //【Error】
                                        {"M01","This file format is not supported."},
                                        {"M02","Because Click Wrong Position. Give You Default Row Index 0"},
                                        {"M03","This uploaded file is empty."},
                                        {"M04","This file does not exist."},
                                        {"M05","Are you sure you want to detele?"},
                                        {"M06","Please select at least one device."},
                                        {"M07","Invalid IP address format."},
                                        {"M08","The number of tasks exceeds 5."},
                                        {"M09","Please select at least one group."},
                                        {"M10","Please select the target group."},
                                        {"M11","Please define publishing time."},
                                        {"M12","Are you sure you want to publish now?"},
                                        {"M13","The device screenshot is not available."},
                                        {"M14","Failed to connect to the database. Please make sure the database information in \"System.ini\" is correct."},
                                        {"M15","DSS Watchdog is not working."},
                                        {"M16","Another Digital Signage Station application is already running."},
                                        {"M17","Are you sure you want to quit Digital Signage Station?"},
                                        {"M18","License is not enough."},
                                        {"M19","Changing Profile or Database will delete all the running tasks. Click \"Yes\" to confirm this change."},
                                        {"M20","Invalid Database settings."},
                                        {"M21","This email address already exits."},
                                        {"M22","Please input a valid email address."},
                                        {"M23","Please input the recipient's name."},
                                        {"M24","Please fill out all the fields."},
                                        {"M25","This license key already existed."},
                                        {"M26","The MAC address does not match this license key."},
                                        {"M27","The MAC is not Match by License"},
                                        {"M28","Failed to import the activation file."},
                                        {"M29","Invalid profile file format"},
                                        {"M30","There is no User Profile existing. Please set the profile in System->Profile."},
                                        {"M31","Update is complete."},
                                        {"M32","Failed to save the settings."},
                                        {"M33","Failed to access data from current Database"},
                                        {"D01","Connected"},
                                        {"D02","Disconnected"},
            {"M34","Failed to connect to the database."},
            {"M35","DB is already Exist, Do You Drop It?"},
            {"D03","Running"},
            {"M36","Are you sure you want to change the content folder? The contained files will be lost."},
            {"M37","The number of assigned signage channels exceeds 4."},
            {"M38","Failed to send the notification email(s)."},
            {"M39","Please choose layout."},
            {"D04","Quit DSS"},
            {"M40","This Profile doesn't exist in the database. Do you want to Add?"},
            {"M41","Failed to connect to the database. Are you want to retry?"},
            {"D05","Database Connetion"},
            {"M42","Fail to Connection"},
            {"M43","This data is not exist from the database"},
            {"M44","The Profile already exists in This database. Do you want to Replace?"},
            {"M45","Please set the profile in System->Profile."},
            {"D06","Local Connetion"},
            {"M46","Failed to connect to the network. Are you want to retry?"},
            {"M47","Sending E-mail successfully."},
            {"M48","Fail to send E-mail."},
            {"M49","This file is readonly."},
            {"M50","Fail to Create \"System.ini\". "},
            {"M51","Thie size of upload files is in excess of 200 MB."}
                                        };
            return MsgHT;
        }

        /// <summary>
        /// 有兩種顯示 多顯 Display 特別顯示與一般顯示
        /// </summary>
        /// <returns></returns>
        public static Hashtable BindMutiMsg(string FilePath)
        {
            // Reads key=value pairs between the exact lines [Display] and [End Display]. The file
            // must exist, since TxtToHashtable does not catch a read error. The clone is a shallow
            // copy of that freshly built table.
            Hashtable displayMsg = TxtToHashtable(FilePath, "[Display]", "[End Display]");
            return (Hashtable)displayMsg.Clone();
        }

        #region DB(loadUUID)
        /// <summary>
        /// DB mode Load UUID from your system.ini file.
        /// </summary>
        /// <returns></returns>
        /// 

        public static string loadUUID()
        {
            // The settings file is looked up beside the entry executable, not in the current
            // working directory.
            string AppPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string FilePath = System.IO.Path.Combine(AppPath, "System.ini");
            string UUID = string.Empty;
            if (FilePath.Trim().Length > 0)
            {
                // The first non-empty line between [UUID] and [EndUUID] is taken as the UUID, and
                // lines containing '#' are skipped. If the file is missing, TxtToArraylist shows
                // its error and returns an empty list, which leads to the else branch.
                ArrayList AL = TxtToArraylist(FilePath, "[UUID]", "[EndUUID]");
                if (AL.Count > 0)
                {
                    UUID = AL[0].ToString();
                }
                else
                {
                    // With no UUID in the file, the placeholder "None" is passed to SaveDBUUID and
                    // also returned. The file itself is not written here.
                    SaveDBUUID("None");
                    UUID = "None";
                }
            }
            return UUID;
        }

        #endregion
        #region UUID判斷
        /// <summary>
        /// UUID 存在判斷 
        /// true:原本即存在
        /// false:有變動
        /// </summary>
        /// <param name="ConnInfo"></param>
        /// <param name="sCurrentUUID"></param>
        /// <returns></returns>
        /// 
        public static bool bUUIDExist(string ConnInfo, string sCurrentUUID)
        {
            // Answers whether the given UUID already has a row in c_uuid. A MySqlException while
            // opening or querying is caught and leaves dt empty, so an unreachable database yields
            // false, the same answer as an absent UUID. Other exception types reach the caller
            // after the finally block closes the connection.
            bool returnbool = true;
            string SQLCmd = string.Empty;
            ListDictionary LD = new ListDictionary();
            DataTable dt = new DataTable();
            SQLCmd += " select UUID from c_uuid where uuid=@uuid ";
            LD.Add("uuid", sCurrentUUID);

            MySqlConnection MyDBConn = new MySqlConnection(ConnInfo);
            try
            {
                MyDBConn.Open();

                MySqlDataAdapter MyDA = new MySqlDataAdapter(SQLCmd, MyDBConn);
                // Each ListDictionary entry becomes one named parameter, so the UUID value travels
                // separately from the SQL text. The key "uuid" pairs with @uuid in the query.
                foreach (string param in LD.Keys)
                {
                    MyDA.SelectCommand.Parameters.Add(new MySqlParameter(param, LD[param].ToString()));
                }

                MyDA.Fill(dt);
            }
            catch (MySqlException)
            {
            }
            finally
            {
                // Closing and disposing in finally releases the connection whether Fill succeeded,
                // hit a caught MySqlException or threw something else.
                MyDBConn.Close();
                MyDBConn.Dispose();
            }

            if (dt.Rows.Count > 0) returnbool = true;
            else returnbool = false;

            return returnbool;
        }
        #endregion
        #region 存入UUID
        /// <summary>
        /// save UUID to database
        /// </summary>
        /// <param name="UUID"></param>
        /// <returns></returns>
        /// 
        public static bool SaveDBUUID(string UUID)
        {
            // MySQL's INSERT ... SET ... ON DUPLICATE KEY UPDATE form makes this an upsert: an
            // insert that would collide on a unique or primary key updates the row instead of
            // failing. The trailing SQL comment does not change the statement for MySQL; it stays
            // in the command text given to DB.UpdateDB, whose boolean result is returned as is.
            string SQLCmd = string.Empty;
            SQLCmd += " insert into c_uuid set ";
            SQLCmd += " uuid=@uuid ";
            SQLCmd += " on DUPLICATE key update ";
            SQLCmd += " uuid=@uuid ";
            SQLCmd += " /*Without Msg*/ ";
            ListDictionary LD = new ListDictionary();
            LD.Add("uuid", UUID);

            return DB.UpdateDB(SQLCmd, LD);
        }
        #endregion

        /// <summary>
        /// Load default menu setting
        /// </summary>
        public static DataTable LoadDefaultSetting(string defaultType)
        {
            // Each call reads the UUID from System.ini again, so rows are filtered by the UUID
            // currently stored there. If the file holds none, loadUUID yields "None", and the
            // query matches rows stored under that value.
            string UUID = CommonFunction.loadUUID();

            string SqlCmd = string.Empty;
            SqlCmd += " select * ";
            SqlCmd += " from c_defaultsetting ";
            SqlCmd += " where  DefaultType=@DefaultType and UUID=@UUID ";
            // The keys name the @DefaultType and @UUID placeholders, and whatever DataTable
            // DB.SelectDB returns is passed back unchanged.
            ListDictionary listDictionary = new ListDictionary
                                                               {
                                                                   {"DefaultType",defaultType},
                                                                   {"UUID",UUID}
                                                               };
            return DB.SelectDB(SqlCmd, listDictionary);
        }

        #region 壓縮
        /// <summary>
        /// create file by filelist and archivepath
        /// return to zipfile
        /// </summary>
        /// <param name="ZipPath"></param>
        /// <param name="FilesPath"></param>
        /// <returns></returns>
        /// 
        public static string Zip(string ZipPath, ArrayList FilesPath)
        {
            // Bundles the listed files into ZipPath\files.zip under a files/ folder, first staging
            // copies in ZipPath\TempZipFile\. Results come back as text: "Zip file ... created" on
            // success, or a message starting with "File Error", "File is not exist." or "Zip
            // Operation Error".
            string[] str = ZipPath.Split('\\');
            
            string ZipName = str[str.Length - 1];
            // Any previous files.zip is removed before staging begins, so after an early return no
            // archive is left in place.
            FileInfo fileinfo = new FileInfo(ZipPath + "\\files.zip");
            if (fileinfo.Exists)
            {
                fileinfo.Delete();
            }
            if (!Directory.Exists(ZipPath + "\\TempZipFile\\"))
            {
                Directory.CreateDirectory(ZipPath + "\\TempZipFile\\");
            }
            string TempZipPath = ZipPath + "\\TempZipFile\\";
            // The inner loop polls IsFileLocked with no delay until the file can be opened
            // exclusively, then copies it and sets isLocked to true to leave the loop. A file held
            // open elsewhere keeps this thread spinning.
            bool isLocked = false;
            for (int i = 0; i < FilesPath.Count; i++)
            {
                string FilePath = FilesPath[i].ToString();
                FileInfo fi = new FileInfo(FilePath);
                if (fi.Exists)
                {
                    try
                    {
                        isLocked = false;
                        while (!isLocked)
                        {
                            if (!IsFileLocked(fi))
                            {
                                // Copies are flattened into one folder with overwrite on. Two
                                // sources with the same file name, e.g. a\logo.png and b\logo.png,
                                // therefore leave only the later one in the archive.
                                fi.CopyTo(TempZipPath + fi.Name, true);
                                isLocked = true;
                            }
                        }
                    }
                    catch (Exception err)
                    {
                        // A copy failure, or an exception thrown by IsFileLocked such as
                        // UnauthorizedAccessException for a read-only source, removes the staging
                        // folder and ends the whole operation.
                        Directory.Delete(TempZipPath, true);
                        return "File Error: Could not copy files to temp folder" + fi.Name + " and " + err.Message;
                    }
                }
                else
                    return "File is not exist." + fi.Name;
            }

            try
            {
                // Every file found in the staging folder is zipped, not just the names in
                // FilesPath.
                string[] ss = System.IO.Directory.GetFiles(TempZipPath);
                using (ZipOutputStream s = new ZipOutputStream(File.Create(ZipPath + "\\files.zip")))
                {
                    // Level 0 stores entries without compression.
                    s.SetLevel(0);
                    byte[] buffer = new byte[4096];
                    foreach (string file in ss)
                    {
                        string folder = "files/"; // or define your folder name here like "MyFolder/"
                        string entryName = (0 < folder.Length ? folder : string.Empty)
                                           + Path.GetFileName(file);
                        ZipEntry entry = new ZipEntry(entryName);
                        entry.DateTime = DateTime.Now;
                        // IsUnicodeText marks the entry name as UTF-8, so non-ASCII file names
                        // survive in the archive.
                        entry.IsUnicodeText = true;
                        s.PutNextEntry(entry);

                        using (FileStream fs = File.OpenRead(file))
                        {
                            int sourceBytes;
                            // Copies in 4096-byte chunks. The final Read returns 0, and the
                            // matching zero-length Write adds nothing before the loop ends.
                            do
                            {
                                sourceBytes = fs.Read(buffer, 0, buffer.Length);
                                s.Write(buffer, 0, sourceBytes);
                            } while (sourceBytes > 0);
                        }
                    }
                    s.Finish();
                    s.Close();
                }

                // The staging folder is deleted only after the archive has been written; the catch
                // below leaves it in place.
                Directory.Delete(ZipPath + "\\TempZipFile\\", true);
                return "Zip file " + ZipPath + " created";
            }
            catch (Exception err)
            {
                return "Zip Operation Error: " + err.Message;
            }

        }

        #endregion
        #region 加密&解開

        /// <summary>
        /// Encrypts the UTF-8 bytes of source with DES, using a fixed 8-byte key and IV (DES needs
        /// exactly 8 bytes for each), and returns Base64. The default CBC mode and PKCS7 padding
        /// add 1 to 8 bytes. A 5-byte input becomes 8 bytes and 12 Base64 characters, and an 8-byte
        /// input becomes 16 bytes and 24 characters. desDecryptBase64 uses the same key and IV to
        /// reverse it.
        /// </summary>
        public static string desEncryptBase64(string source)
        {
            DESCryptoServiceProvider sha = new DESCryptoServiceProvider();

            byte[] sha_key = Encoding.ASCII.GetBytes("KEY8PLCH");
            byte[] sha_iv = Encoding.ASCII.GetBytes("IV08PLCH");

            byte[] inputByteArray = Encoding.UTF8.GetBytes(source);
            sha.Key = sha_key;
            sha.IV = sha_iv;


            string encrypt = "";
            try
            {
                using (MemoryStream mStream = new MemoryStream())
                {
                    using (CryptoStream cStream = new CryptoStream(mStream, sha.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cStream.Write(inputByteArray, 0, inputByteArray.Length);
                        // FlushFinalBlock pads and writes the last block before the memory stream
                        // is read. Without it the output would lack its final padded block.
                        cStream.FlushFinalBlock();
                        encrypt = Convert.ToBase64String(mStream.ToArray());
                    }
                }
            }
            catch
            {
                // On any failure the input is returned unchanged, so the result alone does not
                // show whether encryption happened.
                encrypt = source;
            }
            return encrypt;
        }

        /// <summary>
        /// Reverses desEncryptBase64. Input that is not valid Base64 makes FromBase64String throw
        /// and is returned unchanged. A decryption or padding error likewise returns the input as
        /// given.
        /// </summary>
        public static string desDecryptBase64(string encrypt)
        {
            DESCryptoServiceProvider sha = new DESCryptoServiceProvider();

            byte[] sha_key = Encoding.ASCII.GetBytes("KEY8PLCH");
            byte[] sha_iv = Encoding.ASCII.GetBytes("IV08PLCH");

            sha.Key = sha_key;
            sha.IV = sha_iv;

            string decrypt = "";
            try
            {
                byte[] inputByteArray = Convert.FromBase64String(encrypt);
                using (MemoryStream mStream = new MemoryStream())
                {
                    using (CryptoStream cStream = new CryptoStream(mStream, sha.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cStream.Write(inputByteArray, 0, inputByteArray.Length);
                        cStream.FlushFinalBlock();
                        decrypt = Encoding.UTF8.GetString(mStream.ToArray());
                        // Returning inside the using blocks still disposes both streams, so the
                        // return after the catch is reached only on failure.
                        return decrypt;
                    }
                }
            }
            catch
            {
                decrypt = encrypt;
            }
            return decrypt;
        }

        #endregion


        #region File

        public static void OpenDeviceExampleExcel()
        {
            // Starts a visible Excel instance through COM interop and fills a new workbook's first
            // sheet, renamed Device. Row 1 holds six column names and row 2 one sample device. The
            // workbook is left open for the user to edit and save.
            Excel.Application excelApp = new Excel.Application();
            excelApp.Visible = true;
            // Turning DisplayAlerts off suppresses Excel's own prompts while the sheet is filled.
            excelApp.DisplayAlerts = false;
            excelApp.Workbooks.Add(Type.Missing);

            excelApp.Caption = "Add Device Quickly";
            Excel._Workbook workbook = excelApp.Workbooks[1];
            workbook.Activate();

            try
            {

                Excel._Worksheet worksheet = (Excel._Worksheet)workbook.Worksheets[1];
                worksheet.Name = "Device";
                worksheet.Activate();

                // Cells are addressed [row, column], both starting at 1. excelApp.Cells writes to
                // the active sheet, which is why the worksheet is activated first.
                excelApp.Cells[1, 1] = "AliasName";
                excelApp.Cells[1, 2] = "IP";
                excelApp.Cells[1, 3] = "Port";
                excelApp.Cells[1, 4] = "Account";
                excelApp.Cells[1, 5] = "Password";
                excelApp.Cells[1, 6] = "Description";

                Excel.Range HeadRowRange1 = worksheet.Range[worksheet.Cells[1, 1], worksheet.Cells[1, 2]];
                HeadRowRange1.Select();

                excelApp.Cells[2, 1] = "Taipei_01";
                excelApp.Cells[2, 2] = "127.0.0.1";
                excelApp.Cells[2, 3] = "80";
                excelApp.Cells[2, 4] = "admin";
                excelApp.Cells[2, 5] = "123456";
                excelApp.Cells[2, 6] = "RD Test";

                // The range A1 to F2 covers the header and sample rows, so AutoFit sizes the six
                // columns to the longest text in either.
                HeadRowRange1 = worksheet.Range[worksheet.Cells[1, 1], worksheet.Cells[2, 6]];
                HeadRowRange1.Select();
                HeadRowRange1.Columns.AutoFit();
            }
            catch (Exception ex)
            {
                // Only failures after the workbook exists are caught here; an error while starting
                // Excel reaches the caller.
                MessageBox.Show(Environment.NewLine + ex.Message);
            }
        }
        public static System.Data.DataTable GetExcelDataTable(string filePath, string sql)
        {
            System.Data.DataTable returnDataTable = new System.Data.DataTable();
            System.Data.OleDb.OleDbConnection connect = new OleDbConnection();
            try
            {

                // The provider is chosen from the path. Any path containing ".xlsx" uses ACE 12.0,
                // and every other path uses Jet 4.0 for Excel 97-2003 files. HDR=YES makes the
                // first sheet row the column names, and IMEX=1 on the Jet path reads mixed-type
                // columns as text.
                if (filePath.LastIndexOf(".xlsx") > -1)
                {
                    connect = new OleDbConnection("Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + filePath + ";Extended Properties='Excel 12.0 Xml;HDR=YES'");
                }
                else
                {
                    connect = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + filePath + ";Extended Properties='Excel 8.0;HDR=YES;IMEX=1;Readonly=0'");
                }               
                // Fill opens the closed connection itself and closes it again when done.
                System.Data.OleDb.OleDbDataAdapter oledbadap = new OleDbDataAdapter(sql, connect);
                oledbadap.Fill(returnDataTable);
                returnDataTable.TableName = "tmp";//为表格取名
            }
            catch (Exception ex)
            {
                // Errors are shown to the user, and the table, empty or partly filled, is still
                // returned, never null.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                connect.Close();
            }
            return returnDataTable;
        }
        /// <summary>
        /// 開啟系統範例檔
        /// </summary>
        public static void OpenDeviceSample()
        {
            // Recreates DeviceSample_TextFile.txt beside the executable, with a tab-separated
            // header and one sample device between #Device# and #EndDevice#, then opens it.
            string nowpath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string SourceFile = Path.Combine(nowpath, "DeviceSample_TextFile.txt");
            if (File.Exists(SourceFile))
            {
                File.Delete(SourceFile);
            }

            using (FileStream fs = File.Create(SourceFile))
            {
                string sWrite = string.Empty;
                // The marker lines contain '#', which TxtToHashtable and TxtToArraylist skip, but
                // TxtToDataTable does not filter them, so these exact lines work as its begin and
                // end. Its RemoveEmptyEntries split collapses the double tabs, so both the header
                // and the sample row yield six fields.
                sWrite += "#Device#\r\n";
                sWrite += "Device Name\tIP Address\tPort\tAccount\t\tPassword\tDescription\r\n";
                sWrite += "Taipei_01\t127.0.0.1\t80\tadmin\t\t123456\t\tThis is a Device.\r\n";
                sWrite += "#EndDevice#";
                // GetBytes emits no byte order mark even though the encoding is built with one
                // enabled, so the file holds only the UTF-8 bytes of the text.
                byte[] data = new UTF8Encoding(true).GetBytes(sWrite);
                fs.Write(data, 0, data.Length);
            }
            Process.Start(@SourceFile);
        }
        /// <summary>
        /// 開啟系統範例檔
        /// </summary>
        public static void OpenGroupSample()
        {
            // Same pattern as OpenDeviceSample for subgroups: two columns, Subgroup Name and
            // Description, between #Subgroup# and #EndSubgroup#. The double tab in the sample row
            // collapses the same way when split.
            string nowpath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string SourceFile = Path.Combine(nowpath, "SubgroupSample_TextFile.txt");
            if (File.Exists(SourceFile))
            {
                File.Delete(SourceFile);
            }

            using (FileStream fs = File.Create(SourceFile))
            {
                string sWrite = string.Empty;
                sWrite += "#Subgroup#\r\n";
                sWrite += "Subgroup Name\tDescription\r\n";
                sWrite += "Taiwan\t\tThis is a Subgroup.\r\n";
                sWrite += "#EndSubgroup#";
                byte[] data = new UTF8Encoding(true).GetBytes(sWrite);
                fs.Write(data, 0, data.Length);
            }
            Process.Start(@SourceFile);
        }
        /// <summary>
        /// 開啟系統範例檔
        /// </summary>
        public static void OpenBmSample()
        {
            // Writes the group sample, with #Group# markers, to GroupSample_TextFile.txt. Any
            // existing file of that name is deleted first, so edits saved there are lost.
            string nowpath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string SourceFile = Path.Combine(nowpath, "GroupSample_TextFile.txt");
            if (File.Exists(SourceFile))
            {
                File.Delete(SourceFile);
            }

            using (FileStream fs = File.Create(SourceFile))
            {
                string sWrite = string.Empty;
                sWrite += "#Group#\r\n";
                sWrite += "Group Name\tDescription\r\n";
                sWrite += "Country\t\tThis is a Group.\r\n";
                sWrite += "#EndGroup#";
                byte[] data = new UTF8Encoding(true).GetBytes(sWrite);
                fs.Write(data, 0, data.Length);
            }
            Process.Start(@SourceFile);
        }

        /// <summary>
        /// 開啟系統檔案
        /// </summary>
        /// <param name="file"></param>
        /// <param name="content"></param>
        public static void OpenTxt(string file, string content)
        {
            // file is combined with the executable's folder unless it is already absolute, in
            // which case Path.Combine returns it unchanged. The file is rewritten from content
            // before it is opened.
            string nowpath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string SourceFile = Path.Combine(nowpath, file);
            if (File.Exists(SourceFile))
            {
                File.Delete(SourceFile);
            }

            using (FileStream fs = File.Create(SourceFile))
            {
                byte[] data = new UTF8Encoding(true).GetBytes(content);
                fs.Write(data, 0, data.Length);
            }
            Process.Start(@SourceFile);
        }

        /// <summary>
        /// Read Txt
        /// </summary>
        /// <param name="FilePath"></param>
        /// <returns></returns>
        public static Hashtable ReadTxt(string FilePath)
        {
            // Reads every key=value line in the file, with no section markers and no '#'
            // filtering. The value is the trimmed text between the first '=' and the next ';';
            // e.g. "Port = 80; note" gives key "Port" and value "80". A repeated key makes
            // Hashtable.Add throw, which the catch reports on the console, so reading stops there
            // and only the earlier pairs are returned.
            Hashtable RT = new Hashtable();

            string textline = string.Empty;
            string HeadString = string.Empty;
            string DataString = string.Empty;
            try
            {
                using (System.IO.StreamReader objReader = new System.IO.StreamReader(FilePath))
                {
                    while ((textline = objReader.ReadLine()) != null)
                    {
                        if (textline.Contains("="))
                        {
                            HeadString = textline.Substring(0, textline.IndexOf("=")).Trim();
                            // When the line has no ';' (IndexOf gives -1), or its first ';' comes
                            // before the '=', the value runs to the end of the line. For example,
                            // "a;b=c" gives key "a;b" and value "c".
                            int iEnd = textline.IndexOf(";") < textline.IndexOf("=") ? textline.Length : textline.IndexOf(";");
                            DataString = textline.Substring(textline.IndexOf("=") + 1, iEnd - (textline.IndexOf("=") + 1)).Trim();
                            RT.Add(HeadString, DataString);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("The file could not be read:");
                Console.WriteLine(e.Message);
            }
            return RT;
        }
        /// <summary>
        /// Save txt
        /// </summary>
        /// <param name="content"></param>
        public static void SaveTxt(string content)
        {
        }        
        /// <summary>
        /// read text to Hashtable
        /// </summary>
        /// <param name="FilePath"></param>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public static Hashtable TxtToHashtable(string FilePath, string begin, string end)
        {
            // Collects key=value pairs from the lines strictly between begin and end, parsed as in
            // ReadTxt. Any line containing '#' is ignored entirely, even a setting whose value
            // holds one, and the first occurrence of a key wins. Unlike ReadTxt, a missing file or
            // read error is not caught.
            Hashtable RT = new Hashtable();
            bool bWork = false;
            using (StreamReader objReader = new StreamReader(FilePath, System.Text.Encoding.UTF8))
            {
              
                string textline = string.Empty;
                string HeadString = string.Empty;
                string DataString = string.Empty;
                while ((textline = objReader.ReadLine()) != null)
                {
                    if (textline.Contains("#") == false)//忽略說明
                    {
                        // Checking end before parsing and begin after means neither marker line is
                        // parsed as data. A later begin line reopens the section.
                        if (textline.Equals(end)) bWork = false;
                        if (bWork)
                        {
                            if (textline.Contains("="))
                            {
                                HeadString = textline.Substring(0, textline.IndexOf("=")).Trim();
                                // With no ';' after the '=', the value runs to the end of the line.
                                int iEnd = textline.IndexOf(";") < textline.IndexOf("=") ? textline.Length : textline.IndexOf(";");
                                DataString = textline.Substring(textline.IndexOf("=") + 1, iEnd - (textline.IndexOf("=") + 1)).Trim();
                                // Later duplicates are skipped, because Hashtable.Add would throw
                                // on them.
                                if (!RT.Contains(HeadString))
                                    RT.Add(HeadString, DataString);
                            }
                        }
                        if (textline.Equals(begin)) bWork = true;
                    }
                }
            }
            return RT;
        }

        /// <summary>
        /// read text to ArrayList
        /// </summary>
        public static ArrayList TxtToArraylist(string FilePath, string begin, string end)
        {
            // Returns each non-empty line between begin and end, trimmed and in file order,
            // skipping lines that contain '#'. Errors such as a missing file are shown in a
            // message box, and the lines read so far are returned.
            ArrayList RT = new ArrayList();
            bool bWork = false;
            try
            {
                using (System.IO.StreamReader objReader = System.IO.File.OpenText(FilePath))
                {
                    string textline = string.Empty;
                    while ((textline = objReader.ReadLine()) != null)
                    {
                        if (textline.Contains("#") == false)//忽略說明
                        {
                            if (textline.Equals(end)) bWork = false;
                            if (bWork)
                            {
                                // A line of only spaces passes this check and is added as an empty
                                // string after Trim.
                                if (string.IsNullOrEmpty(textline) == false)
                                {
                                    RT.Add(textline.Replace("\r\n", "").Trim()); //刪除換行
                                }
                            }
                            if (textline.Equals(begin)) bWork = true;
                        }
                    }
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.ToString());
            }

            return RT;
        }
        /// <summary>
        /// add node from hashtable
        /// </summary>
        /// <param name="FilePath"></param>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <param name="ht"></param>
        public static void HashtabNodeToTxt(string FilePath, string begin, string end, Hashtable ht)
        {
            // Makes sure the section and a line for each key exist, without writing any values.
            // Missing markers are appended, and each key not found in the file text gets a "key=;"
            // line with an empty value that HashtableToTxt can later fill.
            string text = File.ReadAllText(FilePath);
            if (!text.Contains(begin))
            {
                text += "\r\n";
                text += begin;
                text += "\r\n";
            }
            foreach (string key in ht.Keys)
            {
                // The test is a substring search over the whole file. A key such as "IP" therefore
                // counts as present when "ServerIP=" or any other text contains it, and no line is
                // added.
                if (!text.Contains(key))
                {
                    // New key lines go at the end of the text, so they fall between the markers
                    // only when the end marker is also appended below them in this call.
                    text += key;
                    text += "=;\r\n";
                }
            }
            if (!text.Contains(end))
            {
                text += "\r\n";
                text += end;
                text += "\r\n";
            }
            File.WriteAllText(FilePath, text);
        }
        /// <summary>
        /// set value to source
        /// </summary>
        /// <param name="FilePath"></param>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <param name="ht"></param>
        public static void HashtableToTxt(string FilePath, string begin, string end, Hashtable ht)
        {
            // Rewrites the file line by line, replacing the value on each line inside the section
            // whose key matches an entry of ht. For example, "Port=80; x" with ht["Port"] = "8080"
            // becomes "Port=8080; ", dropping whatever followed the old ';'. Keys without a line
            // are not added, lines outside the section are copied unchanged, and every line is
            // written back ending in \r\n.
            string text = string.Empty;
            string tempstr = string.Empty;
            string DataString = string.Empty;
            bool bWork = false;
            using (System.IO.StreamReader objReader = System.IO.File.OpenText(FilePath))
            {
                while ((tempstr = objReader.ReadLine()) != null)
                {
                    if (tempstr.Equals(end)) bWork = false;
                    if (bWork)
                    {
                        foreach (string key in ht.Keys)
                        {
                            // The line's own key, the text before its first '=', has to equal key.
                            if (tempstr.Contains("=") && tempstr.Substring(0, tempstr.IndexOf("=")).Trim().Equals(key))
                            {
                                // ToString is called on each matched value, so a null value in ht
                                // throws NullReferenceException before WriteAllText runs, leaving
                                // the file untouched.
                                DataString = ht[key].ToString();
                                tempstr = key + "=" + DataString + "; ";
                                break;
                            }
                        }
                    }
                    if (tempstr.Equals(begin)) bWork = true;
                    text += tempstr + "\r\n";
                }
            }
            File.WriteAllText(FilePath, text);
        }

        /// <summary>
        /// add new div node
        /// </summary>
        /// <param name="FilePath"></param>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        public static void TxtCreateNode(string FilePath, string begin, string end)
        {
            // Appends the begin and end lines when missing, and leaves existing sections as they
            // are. Presence is tested by substring, so a marker that appears inside another line
            // counts as present.
            string text = File.ReadAllText(FilePath);
            if (!text.Contains(begin))
            {
                text += "\r\n";
                text += begin;
                text += "\r\n";
            }
            if (!text.Contains(end))
            {
                text += "\r\n";
                text += end;
                text += "\r\n";
            }
            File.WriteAllText(FilePath, text);
        }
        /// <summary>
        /// Create new value to div
        /// </summary>
        /// <param name="FilePath"></param>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <param name="value"></param>
        public static bool TxtCreateValue(string FilePath, string begin, string end, string value)
        {
            // Adds value to the section by filling its first empty line, and rewrites the file
            // either way, normalizing every line ending to \r\n. isCerated becomes false when a
            // section line is scanned while value already occurs somewhere in the file.
            bool isCerated = true;
            string text = string.Empty;
            string tempstr = string.Empty;
            bool bWork = false;
            string filetext = File.ReadAllText(FilePath);
            bool isNullOk = false;
            using (System.IO.StreamReader objReader = System.IO.File.OpenText(FilePath))
            {
                while ((tempstr = objReader.ReadLine()) != null)
                {
                    if (tempstr.Equals(end)) bWork = false;
                    if (bWork)
                    {
                        // The duplicate test searches the whole file as one string, so adding
                        // "Lobby" is refused when "Lobby2", or any other text containing it, is
                        // present.
                        if (filetext.Contains(value) == false)
                        {
                            if (string.IsNullOrEmpty(tempstr))
                            {
                                if (isNullOk == false)
                                {
                                    // The value takes the empty line's place with an extra \r\n,
                                    // so after the line ending added below, a fresh empty line
                                    // follows it for the next call. If the section has no empty
                                    // line, nothing is inserted and true is still returned.
                                    tempstr = value + "\r\n";
                                    isNullOk = true;//只能用一次 否則無限延伸
                                }
                            }
                        }
                        else
                            isCerated = false;
                       
                    }
                    if (tempstr.Equals(begin)) bWork = true;
                    text = text + tempstr + "\r\n";
                }
            }
            File.WriteAllText(FilePath, text);
            return isCerated;
        }
        /// <summary>
        /// RemoveNode 
        /// </summary>
        /// <param name="FilePath"></param>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        public static bool TxtRemoveDiv(string FilePath, string begin, string end)
        {
            // Empties a section but keeps its begin and end lines, leaving one blank line between
            // them, which is the slot TxtCreateValue fills next. It always returns true, and with
            // no matching end line everything after begin is dropped.
            bool isOk = true;
            string text = string.Empty;
            string tempstr = string.Empty;
            bool bWork = false;
            using (System.IO.StreamReader objReader = System.IO.File.OpenText(FilePath))
            {
                while ((tempstr = objReader.ReadLine()) != null)
                {
                    // The blank line is written just before the end marker, which the else branch
                    // then copies.
                    if (tempstr.Equals(end)) { bWork = false; text += "\r\n"; }
                    if (bWork)
                    {

                    }
                    else
                    {
                        if (tempstr.Equals(begin)) bWork = true;
                        text = text + tempstr + "\r\n";
                    }
                }
            }
            File.WriteAllText(FilePath, text);
            return isOk;
        }
        /// <summary>
        /// Remove One Value
        /// </summary>
        /// <param name="FilePath"></param>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <param name="value"></param>
        public static bool TxtRemoveValue(string FilePath, string begin, string end, string value)
        {
            bool isOk = false;
            string text = string.Empty;
            string tempstr = string.Empty;
            bool bWork = false;
            string filetext = File.ReadAllText(FilePath);
            if (filetext.Contains(value))
            {
                using (System.IO.StreamReader objReader = System.IO.File.OpenText(FilePath))
                {
                    while ((tempstr = objReader.ReadLine()) != null)
                    {
                        if (tempstr.Equals(end)) bWork = false;
                        if (bWork)
                        {
                            if (tempstr.Contains(value))
                            {
                                isOk = true;//已成功刪除
                                continue;
                            }
                        }
                        if (tempstr.Equals(begin)) bWork = true;
                        text = text + tempstr + "\r\n";
                    }
                }
            }
            else
            {
                text = filetext;
            }
            File.WriteAllText(FilePath, text);
            return isOk;
        }

        #endregion
        #region xml

        public static Hashtable XmlToHashtable(XmlDocument xml, string xmlNode)
        {
            // Runs xmlNode as an XPath query and maps every child of every matched node into one
            // flat table, name to inner text. Hashtable.Add throws ArgumentException on a repeated
            // name, so two matched nodes with the same children, or one node with two same-named
            // children, make the call fail.
            Hashtable RT = new Hashtable();
            XmlNodeList xn = xml.SelectNodes(xmlNode);

            XmlNodeList xnl;
            foreach (XmlNode xnf in xn)
            {
                xnl = xnf.ChildNodes;
                foreach (XmlNode xn1 in xnl)
                {
                    RT.Add(xn1.Name, xn1.InnerText);
                }
            }
            return RT;
        }
        #endregion
        #region Data
        /// <summary>
        /// Tab Txt To Datatable
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static DataTable TxtToDataTable(string filePath, int col, string begin, string end)
        {
            // Builds a table from the tab- or comma-separated lines between begin and end. The
            // first such line supplies the column names, and each later line becomes a row filled
            // from column 0 onward. Empty fields vanish under RemoveEmptyEntries, so "a\t\tb"
            // gives two fields. A row with fewer fields than columns leaves the rest DBNull, and
            // an empty line adds an all-DBNull row.
            DataTable dt = new DataTable();
            DataRow dr = null;
            bool bWork = false;
            string[] stringSeparators = null;

            using (System.IO.StreamReader objReader = System.IO.File.OpenText(filePath))
            {
                string strLine = "";//用来动态接收从TXT里面读出来的内容 先让它等于一个空值
                while ((strLine = objReader.ReadLine()) != null)//将TXT里面的东西读到strline里 
                {
                    // Markers are compared as whole lines, and lines with '#' are not filtered
                    // here, so lines like #Device# can delimit the section.
                    if (strLine.Equals(end)) bWork = false;
                    if (bWork)
                    {
                        stringSeparators = new string[] { "\t", ",", "\r\n" };
                        // A row gives at most one field a column, so a separator inside the last
                        // field (a comma in the description) stays in it.
                        string[] SetValueArray = strLine.Split(stringSeparators, 0 == dt.Columns.Count ? int.MaxValue : dt.Columns.Count, StringSplitOptions.RemoveEmptyEntries);
                        
                        //Head
                        if (0 == dt.Columns.Count)
                        {
                            // Duplicate header names make Columns.Add throw
                            // DuplicateNameException.
                            for (int i = 0; i < SetValueArray.Length; i++) dt.Columns.Add(SetValueArray[i]);
                        }
                        else
                        {
                            dr = dt.NewRow();
                            for (int i = 0; i < SetValueArray.Length; i++)
                                dr[i] = SetValueArray[i];
                            dt.Rows.Add(dr);
                        }
                    }
                    if (strLine.Equals(begin)) bWork = true;
                }
            }
            return dt;
        }
        
        /// <summary>
        /// Dataview To Datatable
        /// </summary>
        /// <param name="obDataView"></param>
        /// <returns></returns>
        public static DataTable DataviewToDatatable(System.Data.DataView obDataView)
        {
            // Copies the rows visible through the view, in the view's current sort and filter
            // order, into a new table carrying the source table's schema.
            if (null == obDataView)
            {
                throw new ArgumentNullException("DataView", "Invalid DataView object specified");
            }
            //动态声明一个临时的DataTable
            System.Data.DataTable objTable = obDataView.Table.Clone();

            //动态获取dataview的所有列
            int i = 0;
            string[] columnNames = new string[objTable.Columns.Count];
            foreach (DataColumn objColumn in objTable.Columns)
            {
                //保存列名
                columnNames[i++] = objColumn.ColumnName;
            }

            // A row whose copy throws is still added in finally, holding the columns set so far;
            // the error only goes to the console.
            IEnumerator objIE = obDataView.GetEnumerator();
            DataRowView objItem;
            DataRow objRow;
            while (objIE.MoveNext())
            {
                objItem = (DataRowView)objIE.Current;
                objRow = objTable.NewRow();
                try
                {
                    foreach (string columnName in columnNames)
                    {
                        objRow[columnName] = objItem[columnName];
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
                finally { objTable.Rows.Add(objRow); }
            }

            return objTable;
        }
        #endregion

        #region "OpenFile"
        public static void OpenSaveFile(string FilePath, string text)
        {
            // Writes text to FilePath, creating its folder if needed, and opens the file. The
            // folder is everything before the last backslash, so FilePath must contain one. With
            // none, LastIndexOf returns -1 and Substring throws ArgumentOutOfRangeException after
            // any existing file has already been deleted.
            if (File.Exists(FilePath))
            {
                File.Delete(FilePath);
            }

            if(!Directory.Exists(FilePath.Substring(0,FilePath.LastIndexOf("\\"))))
            {
                Directory.CreateDirectory(FilePath.Substring(0,FilePath.LastIndexOf("\\")));
            }

            using (FileStream fs = File.Create(FilePath))
            {
                byte[] data = new UTF8Encoding(true).GetBytes(text);
                fs.Write(data, 0, data.Length);
            }
            Process.Start(@FilePath);
        }
        #endregion
        #region "取得FilePath"
        /// <summary>
        /// 取得FilePath
        /// </summary>
        /// <param name="FileName">不含副檔名的檔名</param>
        /// <returns></returns>
        public static string GetProgramPos(string FileName)
        {
            // Resolves FileName against the entry executable's folder; Path.Combine returns an
            // absolute FileName unchanged.
            string nowpath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            return System.IO.Path.Combine(nowpath, FileName);
        }

        /// <summary>
        /// 防止程式重複開啟
        /// </summary>
        /// <param name="sProgramName"></param>
        /// <returns></returns>
        public static bool bDuplicateOpen(string sProgramName)
        {
            bool bReturn = false;

            // GetProcessesByName expects the name without ".exe". When the name matches this
            // process, the running instance counts itself, so a count above 1 means at least one
            // other process has that name.
            int nameCount = Process.GetProcessesByName(sProgramName).Length;
            if (nameCount > 1)
                bReturn = true;

            return bReturn;
        }
        #endregion
        #region FileDialog
        /// <summary>
        /// GetDialog Open Path
        /// </summary>
        /// <param name="DefaultExt"></param>
        /// <param name="Filter"></param>
        /// <returns></returns>
        public static string GetOpenFileDialog(string DefaultExt, string Filter)
        {
            // FileName is cleared first, so a cancelled dialog returns an empty string. The dialog
            // result itself is not checked.
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.FileName = "";
            dlg.DefaultExt = DefaultExt;
            dlg.Filter = Filter;
            dlg.ShowDialog();
            return dlg.FileName;
        }

        /// <summary>
        /// GetDialog FolderPath
        /// </summary>
        /// <returns></returns>
        public static string GetOpenFolderDialog()
        {
            // The selected path is returned whichever button closed the dialog; with no prior
            // selection and a cancel, it is empty.
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            dlg.ShowDialog();
            return dlg.SelectedPath;
        }

        /// <summary>
        /// MessageBoxClosing
        /// </summary>
        public class AutoClosingMessageBox
        {
            /// <summary>
            /// All state is static, so only one box can be tracked at a time. A second Show before
            /// the first times out replaces the timer and caption the first relies on.
            /// </summary>
            const int WM_CLOSE = 0x0010;
            static Timer _timeoutTimer;
            static string _caption;
            static bool bAutoClosed=false;

            [DllImport("user32.dll", SetLastError = true)]
            public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

            [DllImport("user32.dll", CharSet = CharSet.Auto)]
            static extern IntPtr SendMessage(IntPtr hWnd, UInt32 Msg, IntPtr wParam, IntPtr lParam);

            [System.Runtime.InteropServices.DllImport("User32.Dll")]
            static extern bool PostMessage(IntPtr hWnd, uint msg, int wParam, int lParam);

            [DllImport("user32.dll", SetLastError = true)]
            private static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

            /// <summary>
            /// Shows a Yes/No box and returns true if the user picks Yes, or if the timer found the
            /// box and sent it WM_CLOSE; any other outcome returns false. timeout is in
            /// milliseconds, and the one-shot timer starts before the box appears.
            /// </summary>
            public static bool Show(string text, string caption, int timeout)
            {
                _caption = caption;
                _timeoutTimer = new Timer(OnTimerElapsed, null, timeout, Timeout.Infinite);
                // The flag is set from the timer's thread-pool callback and read here after the
                // box returns.
                bAutoClosed = false;
                if (System.Windows.Forms.MessageBox.Show(text, caption, System.Windows.Forms.MessageBoxButtons.YesNo).Equals(System.Windows.Forms.DialogResult.Yes))
                {
                    return true;

                }
                else
                {
                    if (bAutoClosed)
                    {
                        return true;  //true:Auto run, false:Click no
                    }
                    else
                    {
                        return false;
                    }                
                }
            }

            private static void OnTimerElapsed(object state)
            {
                // Runs on a thread-pool thread and finds the box by its window title, so any
                // top-level window with exactly this caption can match. When none is found,
                // nothing is closed and the flag stays false.
                IntPtr mbWnd = FindWindow(null, _caption);
                if (mbWnd != IntPtr.Zero)
                {
                    bAutoClosed=true;
                    SendMessage(mbWnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);

                }
                // The one-shot timer disposes itself here whether or not a window was found.
                _timeoutTimer.Dispose();
            }

        }



        #endregion
        #region Check LockedFile

        /// <summary>
        /// Shared lock for IsFileLocked, so threads in this process make their exclusive open
        /// attempts one at a time.
        /// </summary>
        private static Object lockerFile = new Object();
        /// <summary>
        /// Check File Lock
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static bool IsFileLocked(FileInfo file)
        {
            // Tries to open the file for read and write with no sharing. Any IOException is taken
            // to mean locked, including FileNotFoundException, so a missing file also reports
            // true. Other errors, such as UnauthorizedAccessException for a read-only file, reach
            // the caller. The test stream is closed at once, so the check itself holds no lock
            // afterwards.
            FileStream stream = null;
            try
            {
                lock (lockerFile)
                {
                    stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                }
            }
            catch (IOException)
            {
                return true;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }
            return false;
        }

        #endregion

    }
}

/*
 * Wraps MariaDB access through the MySql.Data client, keeping the connection string, server
 * address and a table of localized messages in static fields shared by every call. DBConnInfo or
 * DBIniConnInfo must run first to fill the connection string, and MutiLangForDB loads the message
 * table used for dialogs. UpdateDB runs one parameterized statement inside a committable
 * transaction, and SelectDB fills a DataTable. Both first check the server through
 * HttpAPI.DBConnectStatus and, while it is unreachable, keep asking the user whether to retry.
 * DBCanWork tests any connection string without touching the stored state.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Input;
using System.Net.Sockets;

using System.IO;


using MySql.Data.MySqlClient;

using Microsoft.Win32;
using System.ServiceProcess;

using System.Threading;
using System.Transactions;

namespace WPF_SignageUtility.API
{
    class DB
    {

        /// <summary>
        /// Built as key=value; pairs by DBConnInfo or DBIniConnInfo. UpdateDB and SelectDB open
        /// their connections with it, so it stays empty until one of those runs.
        /// </summary>
        private static string MariaDbInfo = string.Empty;
        /// <summary>
        /// Only DBConnInfo sets this host, and both query methods pass it to
        /// HttpAPI.DBConnectStatus before connecting.
        /// </summary>
        private static string MariaDbServer = string.Empty;

        /// <summary>
        /// Maps message codes to dialog text. Each lookup below falls back to a built-in English
        /// string when its code is missing.
        /// </summary>
        private static Hashtable htCurrentMutiMsg = new Hashtable();

        /// <summary>
        /// Loads the MutiLang\&lt;name&gt;.ini file resolved by GetProgramPos. If it is missing,
        /// English.ini is tried, and if that is also missing, CommonFunction.DefaultMsg is used.
        /// </summary>
        private static void BindCurrentLang(string MutiLang)
        {
            string FileName = MutiLang + ".ini";
            
            //source file
            string srcFilePath = @"MutiLang\" + FileName;
            srcFilePath = CommonFunction.GetProgramPos(srcFilePath);

            FileInfo fi = new FileInfo(srcFilePath);

            if (fi.Exists)
            {
                htCurrentMutiMsg = CommonFunction.BindMutiMsg(srcFilePath);
            }
            else
            {
                FileName = "English.ini";

                //source file
                srcFilePath = @"MutiLang\" + FileName;
                srcFilePath = CommonFunction.GetProgramPos(srcFilePath);

                fi = new FileInfo(srcFilePath);

                if (fi.Exists)
                {
                    htCurrentMutiMsg = CommonFunction.BindMutiMsg(srcFilePath);
                }
                else
                {
                    htCurrentMutiMsg = CommonFunction.DefaultMsg();
                }

            }
        }

        public static void MutiLangForDB()
        {
            // An already loaded table is first replaced by the defaults, so a missing language
            // setting leaves the defaults rather than the previous language; an empty table is
            // left as it is.
            if (htCurrentMutiMsg.Count > 0) htCurrentMutiMsg = CommonFunction.DefaultMsg();

            #region Muti Lang
            DataTable dt = CommonFunction.LoadDefaultSetting("MutiLang");

            if (dt.Rows.Count > 0)
            {
                // Only the first MutiLang row is used, and its AliasName becomes the file name
                // without .ini.
                string MutiLang = dt.Rows[0]["AliasName"].ToString();

                BindCurrentLang(MutiLang);
            }
            #endregion
        }

        public static void DBConnInfo()
        {
            string appPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

            string strFilePath = Path.Combine(appPath, "System.ini");

            // Only the entries between the [MariaDBSetup] and [EndMariaDBSetup] markers are read.
            Hashtable ht = CommonFunction.TxtToHashtable(strFilePath, "[MariaDBSetup]", "[EndMariaDBSetup]");
            
            // Reset so that repeated calls rebuild the string instead of appending to the old one.
            MariaDbInfo = string.Empty;

            foreach (string Key in ht.Keys)
            {
                // Blank values are left out of the connection string.
                if (ht[Key].ToString().Trim().Length > 0)
                {
                    switch(Key)
                    {
                        case "password":
                            // The stored value goes through CommonFunction.desDecryptBase64, so
                            // the connection string holds the decrypted password.
                            string pwdDecrypt = CommonFunction.desDecryptBase64(ht[Key].ToString());
                            MariaDbInfo = MariaDbInfo + Key + "=" + pwdDecrypt + "; ";
                            break;
                        default:
                            MariaDbInfo = MariaDbInfo + Key + "=" + ht[Key].ToString() + "; ";
                            break;
                    }
                }

                // This check sits outside the blank test, so a blank server value still overwrites
                // MariaDbServer; the key match is case-sensitive.
                if (Key.Equals("server")) MariaDbServer = ht[Key].ToString();
            }
        }

        /// <summary>
        /// Builds the same key=value; format from a table the caller supplies, but with no password
        /// decryption and no change to MariaDbServer.
        /// </summary>
        public static void DBIniConnInfo(Hashtable ht)
        {
            MariaDbInfo = string.Empty;

            foreach (string Key in ht.Keys)
            {
                if (ht[Key].ToString().Trim().Length > 0)
                {
                    MariaDbInfo = MariaDbInfo + Key + "=" + ht[Key].ToString() + "; ";
                }
            }
        }

        public static string ConnInfoToServerInfo(string ConnInfo)
        {
            string ServerInfo = string.Empty;

            int pos1 = 0;
            int pos2 = 0;
            
            pos1 = ConnInfo.ToLower().IndexOf("server");

            if (!(pos1 < 0))
                ServerInfo = ConnInfo.ToLower().Substring(pos1, ConnInfo.Length - pos1);

            pos1 = ServerInfo.IndexOf("=");
            // The value must be followed by a semicolon, which both builders above always append.
            pos2 = ServerInfo.IndexOf(";");

            ServerInfo = ServerInfo.Substring(pos1+1, pos2 - (pos1+1));

            return ServerInfo.Trim();
        }

        /// <summary>
        /// Returns false when the host fails HttpAPI.ConnectStatus or when opening throws. Every
        /// exception, including one from ConnInfoToServerInfo, ends in the catch below.
        /// </summary>
        public static bool DBCanWork(string ConnInfo)
        {
            bool Result = true;

            try
            {
                string HostIP = ConnInfoToServerInfo(ConnInfo);
                
                if (HttpAPI.ConnectStatus(HostIP))
                {
                    // The timeout is added to the local copy only, after the existing trailing
                    // separator.
                    ConnInfo = ConnInfo + " Connection Timeout=1000; ";

                    using (MySqlConnection db = new MySqlConnection(ConnInfo))
                    {
                        db.Open();
                        db.Close();
                    }
                }
                else
                {
                    Result = false;
                }
            }
            catch (Exception)
            {
                
                Result = false;
            }
            finally
            { }

            return Result;
        }

        /// <summary>
        /// Binds each ListDictionary entry as its ToString text, runs sql once, commits, and
        /// returns true. A MySqlException rolls back and returns false. An unreachable server
        /// returns false once the user declines to retry.
        /// </summary>
        public static bool UpdateDB(string sql, ListDictionary ltParameter)
        {
            bool Result = true;

            string DBErrorTitle_Str = string.Empty;
            string DBErrorMsg_Str   = string.Empty;

            while (true)
            {
                // A fresh transaction is made on each pass, because the pass before disposed its
                // own, in the finally block or on the failed check.
                CommittableTransaction scope = new CommittableTransaction();

                MySqlConnection db = new MySqlConnection(MariaDbInfo);

                bool DBConnStatus = HttpAPI.DBConnectStatus(MariaDbServer);

                if (DBConnStatus)
                {
                    try
                    {
                        db.Open();

                        db.EnlistTransaction(scope);

                        MySqlCommand cmd = new MySqlCommand(sql, db);

                        foreach (string key in ltParameter.Keys)
                        {
                            cmd.Parameters.Add(new MySqlParameter(key, ltParameter[key].ToString()));
                        }
                        cmd.ExecuteNonQuery();

                        scope.Commit();

                        Result = true;

                        // Any statement whose text contains Without Msg suppresses both the
                        // success and the failure dialogs.
                        if (!sql.Contains("Without Msg"))
                        {
                            if (htCurrentMutiMsg.Contains("M31"))
                                MessageBox.Show(htCurrentMutiMsg["M31"].ToString());
                            else
                                MessageBox.Show("Update is complete.");
                        }
                    }
                    catch (MySqlException ex)
                    {
                        if (!sql.Contains("Without Msg"))
                        {
                            if (htCurrentMutiMsg.Contains("M32"))
                                MessageBox.Show(htCurrentMutiMsg["M32"].ToString() + "  " + ex.Message);
                            else
                                MessageBox.Show("Failed to save the settings.");
                        }
                        Result = false;
                        scope.Rollback();
                    }
                    finally {
                        // Runs on success and on failure, so each pass releases its connection and
                        // transaction before the loop ends or repeats.
                        db.Close();
                        db.Dispose();

                        scope.Dispose();
                        scope = null;
                    }
                }
                else
                {
                    Result = false;
                    db.Dispose();
                    scope.Dispose();

                    if (htCurrentMutiMsg.Contains("D05"))
                        DBErrorTitle_Str = htCurrentMutiMsg["D05"].ToString();
                    else
                        DBErrorTitle_Str = "Database Connetion";

                    
                    if (htCurrentMutiMsg.Contains("M41"))
                        DBErrorMsg_Str = htCurrentMutiMsg["M41"].ToString();
                    else
                        DBErrorMsg_Str = "Failed to connect to the database. Are you want to retry?";
                    
                    bool Retry = true;
                    while (Retry)
                    {
                        // When a dialog with this title is already open, no new one is shown and
                        // Retry stays true, so this pass only waits 500 ms and tries again.
                        IntPtr ptrWnd = CommonFunction.AutoClosingMessageBox.FindWindow(null, DBErrorTitle_Str);
                        
                        if (ptrWnd == IntPtr.Zero)
                        {
                            // The dialog closes itself after 10000 ms, and its return value
                            // decides whether the outer loop repeats.
                            Retry = CommonFunction.AutoClosingMessageBox.Show(DBErrorMsg_Str, DBErrorTitle_Str, 10000);
                        }

                        if (Retry)
                        {
                            Thread.Sleep(500);
                            break;
                        }
                        else
                        {
                            break;
                        }
                    }

                    // Skips the final break, so the next pass builds a new connection and
                    // transaction.
                    if (Retry) continue;

                    if (htCurrentMutiMsg.Contains("M34"))
                        MessageBox.Show(htCurrentMutiMsg["M34"].ToString());
                    else
                        MessageBox.Show("Failed to connect to the database.");
                }
                break;
            }

            return Result;
        }

        /// <summary>
        /// Always returns the DataTable created here. It may be empty after a MySqlException or
        /// after the user declines a retry.
        /// </summary>
        public static DataTable SelectDB(string sql, ListDictionary ltParameter)
        {
            DataTable dt = new DataTable();

            string DBErrorTitle_Str = string.Empty;
            string DBErrorMsg_Str = string.Empty;

            while (true)
            {
                bool DBConnStatus = HttpAPI.DBConnectStatus(MariaDbServer);

                if (DBConnStatus)
                {
                    MySqlConnection db = new MySqlConnection(MariaDbInfo);
                    
                    try
                    {
                        db.Open();
                        
                        MySqlDataAdapter da = new MySqlDataAdapter(sql, db);
                        
                        foreach (string key in ltParameter.Keys)
                        {
                            da.SelectCommand.Parameters.Add(new MySqlParameter(key, ltParameter[key].ToString()));
                        }

                        da.Fill(dt);
                    }
                    catch (MySqlException ex)
                    {
                        if (!sql.Contains("Without Msg"))
                        {
                            if (htCurrentMutiMsg.Contains("M33"))
                                MessageBox.Show(htCurrentMutiMsg["M33"].ToString() + "  " + ex.Message);
                            else
                                MessageBox.Show("Failed to access data from current Database." + "    " + ex.Message);
                        }
                    }
                    finally { 
                        db.Close();
                        db.Dispose(); 
                    }
                }
                else 
                {
                    if (htCurrentMutiMsg.Contains("D05"))
                        DBErrorTitle_Str = htCurrentMutiMsg["D05"].ToString();
                    else
                        DBErrorTitle_Str = "Database Connetion";

                    // The timestamp makes each title distinct, so this method has no FindWindow
                    // check and every failed pass shows a new dialog.
                    DBErrorTitle_Str = DBErrorTitle_Str + "    " + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss fff");

                    if (htCurrentMutiMsg.Contains("M41"))
                        DBErrorMsg_Str = htCurrentMutiMsg["M41"].ToString();
                    else
                        DBErrorMsg_Str = "Failed to connect to the database. Are you want to retry?";

                    bool Retry = true;
                    while (Retry)
                    {
                        Retry = CommonFunction.AutoClosingMessageBox.Show(DBErrorMsg_Str, DBErrorTitle_Str, 10000);

                        if (Retry)
                        {
                            Thread.Sleep(500);
                            break;
                        }
                        else
                        {
                            break;
                        }
                    }

                    // A retry checks the server again from the top of the loop before opening a
                    // new connection.
                    if (Retry) continue;

                    if (htCurrentMutiMsg.Contains("M34"))
                        MessageBox.Show(htCurrentMutiMsg["M34"].ToString());
                    else
                        MessageBox.Show("Failed to connect to the database.");
                }

                break;
            }

            return dt;
        }
    }
}

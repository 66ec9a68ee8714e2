/*
 * Provides static helpers that a signage utility uses to talk to HTTP devices, check connectivity,
 * send mail and read adapter MAC addresses. Each HTTP helper takes the host out of the URL with
 * ConvertIP and looks up that host's credentials in c_device with GetAccoutPW. It sends them as a
 * Basic Authorization header, or a fixed "admin:123456" pair when the lookup yields nothing.
 * ConnectStatus and SendMail share the static htCurrentMutiMsg table of localized messages, which
 * BindCurrentLang reloads on each of their calls from the "MutiLang" setting.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using WPF_SignageUtility.API;

namespace WPF_SignageUtility
{
    class HttpAPI
    {
        /// <summary>
        /// Win32 call used by IsConnectedToInternet; it returns true when wininet reports a
        /// connection, and conState receives the connection flags.
        /// </summary>
        [DllImport("wininet.dll", CharSet = CharSet.Auto)]
        public static extern bool InternetGetConnectedState(out int conState, int reserved);

        /// <summary>
        /// 獲取帳號密碼 依IP由DB撈資料
        /// </summary>
        /// <param name="sIP"></param>
        /// <returns></returns>
        public static string GetAccoutPW(string sIP)
        {
            // The query is parameterized, and "ip" in LD fills @ip. The ip column is matched
            // against whatever ConvertIP produced, so a URL with a port yields "host:port" as the
            // key.
            string sSQL = string.Empty;
            sSQL += "select account, password from c_device where ip=@ip; ";
            ListDictionary LD = new ListDictionary();
            LD.Add("ip", sIP);
            DataTable dt = DB.SelectDB(sSQL, LD);

            string sAccount = string.Empty;
            string sPassword = string.Empty;
            // With no matching row both parts stay empty and the result is ":", length 1. Callers
            // treat a result longer than 1 as a real credential pair.
            if (dt.Rows.Count > 0)
            {
                sAccount = dt.Rows[0]["account"].ToString();
                sPassword = dt.Rows[0]["password"].ToString();
            }

            return sAccount + ":" + sPassword;
        }

        /// <summary>
        /// 將IP從URL中切割
        /// </summary>
        /// <param name="URL"></param>
        /// <returns></returns>
        public static string ConvertIP(string URL)
        {
            int Pos = 0;
            int Length = 0;
            string sHost = string.Empty;

            if (URL.Contains("http://"))
            {
                Pos = URL.IndexOf("http://") + 7;
                Length = URL.Length - Pos;
                sHost = URL.Substring(Pos, Length);
                Pos = 0;
                // With no slash after the host, IndexOf returns -1 and the whole remainder is kept
                // as the host.
                Length = sHost.IndexOf("/");
                if (Length >= 0)
                    sHost = sHost.Substring(Pos, Length);
            }
            return sHost;
        }

        /// <summary>
        /// WebClient gives no direct access to the request it builds, so this subclass overrides
        /// GetWebRequest to apply Timeout and write buffering to each request.
        /// </summary>
        public class ExtendedWebClient : WebClient
        {
            /// <summary>
            /// Milliseconds, copied to WebRequest.Timeout. System.Threading.Timeout.Infinite (-1)
            /// disables the limit.
            /// </summary>
            public int Timeout { get; set; }
            /// <summary>
            /// Defaults to false. HttpWebRequest then streams the upload body instead of holding it
            /// all in memory first.
            /// </summary>
            public bool AllowWriteStreamBuffering { get; set; } // 加快發送速度

            protected override WebRequest GetWebRequest(Uri address)
            {
                WebRequest wr = base.GetWebRequest(address);
                // Only an HttpWebRequest has AllowWriteStreamBuffering; for other schemes only the
                // timeout is applied.
                if (wr != null)
                {
                    wr.Timeout = Timeout;
                    // 加快發送速度
                    HttpWebRequest hwr = wr as HttpWebRequest;
                    if (hwr != null)
                    {
                        hwr.AllowWriteStreamBuffering = AllowWriteStreamBuffering;                        
                    }
                }
                return wr;
            }

            public ExtendedWebClient()
            {
                // Matches the HttpWebRequest default of 100000 ms, so requests behave as with a
                // plain WebClient unless a caller changes it.
                this.Timeout = 100000; // 連線超時時間100 seconds。 
            }
        }

        /// <summary>
        /// Upload file 檔案上傳到遠端檔案
        /// </summary>
        /// <param name="uriString"></param>
        /// <param name="UploadPath"></param>
        /// <returns></returns>
        public static string UploadFiles(string uriString, string UploadPath)
        {
            ExtendedWebClient wc = new ExtendedWebClient();
            string sIP = ConvertIP(uriString);
            string sAccount_PW = GetAccoutPW(sIP);
            string sAccoutPW = string.Empty;
            // ":" alone (no row found, or both columns empty) falls back to the fixed pair. A row
            // with only an account or only a password still counts as a credential.
            if (sAccount_PW.Length > 1)
                sAccoutPW = Convert.ToBase64String(new ASCIIEncoding().GetBytes(sAccount_PW));
            else
                sAccoutPW = Convert.ToBase64String(new ASCIIEncoding().GetBytes("admin:123456"));

            wc.Headers[HttpRequestHeader.Authorization] = "Basic " + sAccoutPW;
            // Uploads may be large, so the timeout is removed entirely rather than left at 100 s.
            wc.Timeout = System.Threading.Timeout.Infinite;
            wc.AllowWriteStreamBuffering = false; // 加快發送速度

            byte[] bt;
            string strReturn = string.Empty;

            try
            {
                // UploadFile sends the file as multipart/form-data using POST, and bt holds the
                // raw response body.
                bt = wc.UploadFile(uriString, UploadPath);
                strReturn = System.Text.Encoding.ASCII.GetString(bt);
            }
            catch (Exception ex)
            {
                strReturn = ex.ToString();
            }
            finally
            {
                wc.Dispose();
            }
            // Success and failure both return a string; on failure the text is the exception dump.
            // The URL is appended either way, so callers must inspect the content to tell them
            // apart.
            return strReturn + ": " + uriString;
        }

        /// <summary>
        /// 取代URL中的 admin 與 123456
        /// </summary>
        /// <param name="sURL"></param>
        /// <returns></returns>
        public static string ReplaceUrlForAccountPW(string sURL)
        {
            // Rewrites credentials embedded in the query string with the ones stored for the URL's
            // host. Only the exact substrings "account=admin" and "password=123456" are replaced.
            string sIP = ConvertIP(sURL);
            string sAccount_PW = GetAccoutPW(sIP);
            string sAccount = string.Empty;
            string sPassword = string.Empty;

            // GetAccoutPW always contains a colon, so the inner check only guards the split. The
            // length test skips rewriting when no credentials are stored.
            if (sAccount_PW.Length > 1)
            {
                if (sAccount_PW.Contains(":"))
                {
                    // The split uses the first colon, so a password may itself contain colons.
                    // Example: "user:p:w" gives account "user" and password "p:w".
                    sAccount = sAccount_PW.Substring(0, sAccount_PW.IndexOf(":"));
                    sPassword = sAccount_PW.Substring(sAccount_PW.IndexOf(":") + 1, sAccount_PW.Length - (sAccount_PW.IndexOf(":") + 1));

                    // The values are inserted without URL encoding.
                    sURL = sURL.Replace("account=admin", "account=" + sAccount);
                    sURL = sURL.Replace("password=123456", "password=" + sPassword);
                }
            }

            return sURL;
        }

        /// <summary>
        /// Download file 下載遠端檔案
        /// </summary>
        /// <param name="sURL"></param>
        /// <param name="sDownloadPath"></param>
        /// <returns></returns>
        public static string DownloadFile(string sURL, string sDownloadPath)
        {
            // A URL carrying an account parameter first gets the stored credentials substituted.
            // The Basic header below is built from the same database row.
            if (sURL.Contains("account="))
            {
                sURL = ReplaceUrlForAccountPW(sURL);
            }
            ExtendedWebClient wc = new ExtendedWebClient();
            string sIP = ConvertIP(sURL);
            string sAccount_PW = GetAccoutPW(sIP);
            string sAccoutPW = string.Empty;
            // Same credential choice as UploadFiles: a lookup result longer than ":" is used,
            // otherwise the fixed pair.
            if (sAccount_PW.Length > 1)
                sAccoutPW = Convert.ToBase64String(new ASCIIEncoding().GetBytes(sAccount_PW));
            else
                sAccoutPW = Convert.ToBase64String(new ASCIIEncoding().GetBytes("admin:123456"));

            // No timeout or buffering change here, so the 100-second default from the
            // ExtendedWebClient constructor applies.
            wc.Headers[HttpRequestHeader.Authorization] = "Basic " + sAccoutPW;

            string strReturn = string.Empty;

            try
            {
                // DownloadFile writes to sDownloadPath, overwriting an existing file. A failure
                // may leave a partial file behind.
                wc.DownloadFile(new Uri(sURL), sDownloadPath);
                strReturn = "OK";
            }
            catch (Exception ex)
            {
                strReturn = "Error " + ex.ToString();
            }
            finally
            {
                wc.Dispose();
            }
            // The returned text starts with "OK" or "Error". It ends with the possibly rewritten
            // URL, which includes any credentials substituted above.
            return strReturn + ": " + sURL;
        }

        /// <summary>
        /// Upload XML 上傳XML檔到遠端檔案
        /// </summary>
        /// <param name="uriString"></param>
        /// <param name="xml"></param>
        /// <returns></returns>
        public static string UploadXML(string uriString, XmlDocument xml)
        {
            // A plain WebClient, so the request keeps the default timeout and write buffering.
            WebClient wc = new WebClient();
            string sIP = ConvertIP(uriString);
            string sAccount_PW = GetAccoutPW(sIP);
            string sAccoutPW = string.Empty;
            if (sAccount_PW.Length > 1)
                sAccoutPW = Convert.ToBase64String(new ASCIIEncoding().GetBytes(sAccount_PW));
            else
                sAccoutPW = Convert.ToBase64String(new ASCIIEncoding().GetBytes("admin:123456"));

            wc.Headers[HttpRequestHeader.Authorization] = "Basic " + sAccoutPW;
            string strReturn = string.Empty;
            try
            {
                // UploadString sends the serialized document with POST. The server's response body
                // becomes the return text.
                strReturn = wc.UploadString(uriString, xml.OuterXml);
            }
            catch (Exception ex)
            {
                strReturn = ex.ToString();
            }
            finally
            {
                wc.Dispose();
            }
            return strReturn + ": " + uriString;
        }

        /// <summary>
        /// Get API
        /// </summary>
        /// <param name="uriString"></param>
        /// <returns></returns>
        public static string GetURL(string uriString)
        {
            string txtReturn = null;
            using (WebClient wc = new WebClient())
            {
                // A null proxy skips automatic proxy lookup, so the request goes straight to the
                // device.
                wc.Proxy = null;

                string sIP = ConvertIP(uriString);
                string sAccount_PW = GetAccoutPW(sIP);
                string sAccoutPW = string.Empty;
                if (sAccount_PW.Length > 1)
                    sAccoutPW = Convert.ToBase64String(new ASCIIEncoding().GetBytes(sAccount_PW));
                else
                    sAccoutPW = Convert.ToBase64String(new ASCIIEncoding().GetBytes("admin:123456"));

                wc.Headers[HttpRequestHeader.Authorization] = "Basic " + sAccoutPW;

                try
                {
                    // Returns the whole response body as a string, read with StreamReader's
                    // default UTF-8 detection.
                    Stream objS = wc.OpenRead(uriString);
                    StreamReader objSR = new StreamReader(objS);
                    txtReturn = objSR.ReadToEnd();
                    objSR.Close();
                }
                catch (WebException ex)
                {
                    // 401 and 404 yield null, and any other HTTP status is rethrown. A
                    // WebException with no HTTP response, such as a timeout or a refused
                    // connection, falls through and also yields null.
                    if (ex.Response is HttpWebResponse)
                    {
                        switch (((HttpWebResponse)ex.Response).StatusCode)
                        {
                            case HttpStatusCode.Unauthorized:
                            case HttpStatusCode.NotFound:
                                txtReturn = null;
                                break;
                            default:
                                throw ex;
                        }
                    }
                }
            }
            return txtReturn;
        }

        /// <summary>
        /// Maps message keys such as "D06", "M46", "M47" and "M48" to localized text. It is
        /// replaced wholesale by BindCurrentLang and shared by every caller.
        /// </summary>
        private static Hashtable htCurrentMutiMsg = new Hashtable();
        /// <summary>
        /// Tries MutiLang\&lt;name&gt;.ini under the program folder, then MutiLang\English.ini,
        /// then the built-in DefaultMsg table. A table is assigned whichever file exists.
        /// </summary>
        private static void BindCurrentLang(string MutiLang)
        {
            string fileName = MutiLang + ".ini";

            string path = @"MutiLang\" + fileName;
            path = CommonFunction.GetProgramPos(path);
            FileInfo fileinfo = new FileInfo(path);
            if (fileinfo.Exists)
                htCurrentMutiMsg = CommonFunction.BindMutiMsg(path);
            else
            {
                fileName = "English.ini";
                path = @"MutiLang\" + fileName;
                path = CommonFunction.GetProgramPos(path);
                fileinfo = new FileInfo(path);
                if (fileinfo.Exists)
                    htCurrentMutiMsg = CommonFunction.BindMutiMsg(path);
                else
                    htCurrentMutiMsg = CommonFunction.DefaultMsg();
            }
        }

        /// <summary>
        /// 檢查客戶端IP是否有連線成功
        /// </summary>
        public static void CountTcpConnections()
        {
            // Writes every active TCP connection's endpoints to the console, whatever its state,
            // but counts only those in the Established state.
            IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
            TcpConnectionInformation[] tcpConnections = ipGlobalProperties.GetActiveTcpConnections();

            int totalConnections = 0;
            foreach (TcpConnectionInformation tcpConnection in tcpConnections)
            {
                if (tcpConnection.State == TcpState.Established)
                {
                    totalConnections++;
                }

                Console.Write("Local endpoint: {0} ", tcpConnection.LocalEndPoint.Address);
                Console.WriteLine("Remote endpoint: {0} ", tcpConnection.RemoteEndPoint.Address);
            }

            Console.WriteLine("There are {0} established TCP connections.", totalConnections);
        }

        /// <summary>
        /// 檢查本機網路連線狀態
        /// </summary>
        /// <returns></returns>
        public static bool IsConnectedToInternet()
        {
            int Desc;
            // The connection flags in Desc are discarded; only the boolean result is returned.
            return InternetGetConnectedState(out Desc, 0);
        }

        /// <summary>
        /// 檢查遠端網路是否連線
        /// </summary>
        /// <param name="IP"></param>
        /// <returns></returns>
        public static bool ConnectStatus(string IP)
        {
            // Ensures the message table has entries before the language setting is read. When no
            // MutiLang row exists, these defaults remain.
            if (htCurrentMutiMsg.Count == 0)
                htCurrentMutiMsg = CommonFunction.DefaultMsg();

            // AliasName in the first row names the language file, such as "English" for
            // English.ini.
            DataTable dt = CommonFunction.LoadDefaultSetting("MutiLang");
            string MutiLang;
            if (dt.Rows.Count > 0)
            {
                MutiLang = dt.Rows[0]["AliasName"].ToString();
                BindCurrentLang(MutiLang);
            }

            bool isConnect = true;
            try
            {
                // Jump target for the retry dialog. Each retry re-checks the adapter, wininet and
                // ping from the start.
                retry:
                if (NetworkInterface.GetIsNetworkAvailable())
                {
                    if (IsConnectedToInternet())
                    {
                        Ping ping = new Ping();
                        // A 50 ms ping timeout; any status other than Success counts as
                        // disconnected. An exception, for example an unresolvable host, lands in
                        // the catch and also returns false.
                        PingReply pr = ping.Send(IP, 50);
                        ping.Dispose();
                        if (pr.Status == IPStatus.Success)
                        {
                            isConnect = true;
                        }
                        else
                        {
                            isConnect = false;
                        }
                    }
                    else
                    {
                        isConnect = false;
                        string MsgBody;
                        string MsgTitle;

                        // Title and body come from the localized table when it has the keys, else
                        // from the English literals.
                        if (htCurrentMutiMsg.Contains("D06"))
                            MsgTitle = htCurrentMutiMsg["D06"].ToString();
                        else
                            MsgTitle = "Local Connetion";
                        if (htCurrentMutiMsg.Contains("M46"))
                            MsgBody = htCurrentMutiMsg["M46"].ToString();
                        else
                            MsgBody = "Failed to connect to the network. Are you want to retry?";

                        bool Retry = true;
                        while (Retry)
                        {
                            // Looks for an open window with this title. If one exists, no second
                            // box is shown and Retry stays true, so the method keeps polling every
                            // 500 ms while that box is open.
                            IntPtr hWnd = CommonFunction.AutoClosingMessageBox.FindWindow(null, MsgTitle);
                            if (hWnd == IntPtr.Zero)
                                Retry = CommonFunction.AutoClosingMessageBox.Show(MsgBody, MsgTitle, 10000); //顯示 10 秒鐘
                            // A true result from Show, or an existing box, restarts the whole
                            // check. A false result ends the loop with isConnect false.
                            if (Retry)
                            {
                                System.Threading.Thread.Sleep(500);
                                goto retry;
                            }
                        }
                    }
                }
                else
                {
                    // Same dialog and retry flow as the wininet branch, reached when no network
                    // adapter is available at all.
                    isConnect = false;
                    string MsgBody;
                    string MsgTitle;
                    if (htCurrentMutiMsg.Contains("D06"))
                        MsgTitle = htCurrentMutiMsg["D06"].ToString();
                    else
                        MsgTitle = "Local Connetion";
                    if (htCurrentMutiMsg.Contains("M46"))
                        MsgBody = htCurrentMutiMsg["M46"].ToString();
                    else
                        MsgBody = "Failed to connect to the network. Are you want to retry?";

                    bool Retry = true;
                    while (Retry)
                    {
                        IntPtr hWnd = CommonFunction.AutoClosingMessageBox.FindWindow(null, MsgTitle);
                        if (hWnd == IntPtr.Zero)
                            Retry = CommonFunction.AutoClosingMessageBox.Show(MsgBody, MsgTitle, 10000); //顯示 10 秒鐘
                        if (Retry)
                        {
                            System.Threading.Thread.Sleep(500);
                            goto retry;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure inside the checks, including the ping, is reported as not connected.
                isConnect = false;
            }
            finally
            {
            }

            return isConnect;
        }

        /// <summary>
        /// 檢查DB是否連線
        /// </summary>
        /// <param name="IP"></param>
        /// <returns></returns>
        public static bool DBConnectStatus(string IP)
        {
            // Same check as ConnectStatus but without the wininet test or any dialog. The method
            // returns at once after one 50 ms ping.
            bool isConnect = true;
            try
            {
                if (NetworkInterface.GetIsNetworkAvailable())
                {
                    Ping ping = new Ping();
                    PingReply pr = ping.Send(IP, 50);
                    ping.Dispose();
                    if (pr.Status == IPStatus.Success)
                    {
                        isConnect = true;
                    }
                    else
                    {
                        isConnect = false;
                    }
                }
                else
                {
                    isConnect = false;
                }

            }
            catch (Exception e)
            {
                isConnect = false;
            }
            finally
            {
            }

            return isConnect;
        }

        /// <summary>
        /// 透過EMAIL API發送信件
        /// </summary>
        /// <param name="TaskID">Task ID of the mail, or "Test"; the mail is sent before SendMail returns</param>
        /// <param name="Host">SMTP伺服器的主機名</param>
        /// <param name="Port">SMTP伺服器使用的連接埠</param>
        /// <param name="SSL">指定 SSL 是否用來存取資訊</param>
        /// <param name="Account">寄件人帳號</param>  
        /// <param name="Password">寄件人密碼</param>
        /// <param name="MailSubject">郵件標題</param>
        /// <param name="MailContent">郵件內容</param>
        /// <param name="FromAddress">郵件寄件者</param>
        /// <param name="FromName">顯示寄件者</param>
        /// <param name="ToAddress">收件者清單</param>
        /// <returns></returns>
        public static bool SendMail(string TaskID, string Host, int Port, Boolean SSL, string Account, string Password, string MailSubject, string MailContent, string FromAddress, string FromName, System.Collections.ArrayList ToAddress)
        {
            // Loads localized text so the result message below can use keys M47 and M48.
            if (htCurrentMutiMsg.Count == 0)
                htCurrentMutiMsg = CommonFunction.DefaultMsg();

            DataTable dt = CommonFunction.LoadDefaultSetting("MutiLang");
            string MutiLang;
            if (dt.Rows.Count > 0)
            {
                MutiLang = dt.Rows[0]["AliasName"].ToString();
                BindCurrentLang(MutiLang);
            }

            string strReturn = string.Empty;
            bool isSuccess = true;
            try
            {
                // The whole build-and-send sequence sits in one try. An invalid address, a bad
                // host or an SMTP error all give isSuccess false and the M48 message.
                MailMessage msg = new MailMessage();
                msg.From = new MailAddress(FromAddress, FromName); // 寄件者資料
                // 收件者地址，一次可以傳遞多個(以逗號,分隔)email address
                for (int i = 0; i < ToAddress.Count; i++)
                {
                    // Each entry is converted with ToString. MailAddressCollection.Add accepts a
                    // comma-separated list, so one entry may hold several addresses.
                    msg.To.Add(ToAddress[i].ToString());
                }
                msg.Subject = MailSubject; // 信件主旨
                msg.Body = MailContent; // 信件本文
                msg.BodyEncoding = System.Text.Encoding.UTF8; // 本文編碼
                msg.IsBodyHtml = true;  // 是否採用html格式來撰寫信件本文

                //實際使用的E-Mail伺服器 以及通訊埠
                SmtpClient MySmtp = new SmtpClient(Host, Port);
                NetworkCredential myNetworkCredential = new NetworkCredential(Account, Password); // 登入所需的驗證資料

                MySmtp.EnableSsl = SSL; // 啟用SSL加密傳輸                        
                MySmtp.Credentials = myNetworkCredential; // 採用CredentialCache類別建立郵件認證資訊                                                
                // Send is synchronous, so success is reported only after the SMTP server accepts
                // the message.
                MySmtp.Send(msg); // 寄出郵件(msg)，寄出後才回報成功   
                if (htCurrentMutiMsg.Contains("M47"))
                    strReturn = htCurrentMutiMsg["M47"].ToString();
                else
                    strReturn = "Sending E-mail successfully.";
                isSuccess = true;
            }
            catch (Exception e)
            {
                if (htCurrentMutiMsg.Contains("M48"))
                    strReturn = htCurrentMutiMsg["M48"].ToString();
                else
                    strReturn = "Fail to send E-mail.";
                isSuccess = false;
            }
            finally
            {
            }
            // The result is shown in a modal message box on both paths. The method does not return
            // until the user closes it.
            System.Windows.Forms.MessageBox.Show(strReturn);

            return isSuccess;
        }

        /// <summary>
        /// Get Mac Address and concatenate
        /// </summary>
        /// <returns></returns>
        public static string GetMacAddress()
        {
            // PhysicalAddress.ToString gives hex digits with no separators, and the addresses are
            // joined with no delimiter. Two active adapters give one 24-character string, in the
            // order GetAllNetworkInterfaces returns.
            String sMacAddress = "";
            NetworkInterface[] nice = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface adaper in nice)
            {
                if (adaper.NetworkInterfaceType == NetworkInterfaceType.Ethernet ||
                    adaper.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                {
                    // Only Ethernet or Wi-Fi adapters that are currently up contribute.
                    if (adaper.OperationalStatus == OperationalStatus.Up)
                    {
                        sMacAddress += adaper.GetPhysicalAddress().ToString();
                    }
                }
            }
            return sMacAddress;
        }

        /// <summary>
        /// Get Mac Address and format
        /// </summary>
        /// <returns></returns>
        public static Hashtable GetFormatMAC()
        {
            // Keyed by adapter name, covering Ethernet and Wi-Fi adapters whether up or down.
            // Hashtable.Add throws ArgumentException if a name repeats.
            Hashtable ht = new Hashtable();

            NetworkInterface[] nice = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface adaper in nice)
            {
                if (adaper.NetworkInterfaceType == NetworkInterfaceType.Ethernet ||
                    adaper.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                {
                    ht.Add(adaper.Name, adaper.GetPhysicalAddress().ToString());
                }
            }
            return ht;
        }

        /// <summary>
        /// Get Mac Address by Type
        /// </summary>
        /// <returns></returns>
        public static Hashtable NetworkMacAddress()
        {            
            // Keyed by the NetworkInterfaceType enum name, such as "Ethernet" or "Wireless80211",
            // across all adapter types. Each key holds the address of one adapter of that type.
            Hashtable ht = new Hashtable();

            NetworkInterface[] nice = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface adaper in nice)
            {                                                
                // The first adapter of each type is kept.
                if (!ht.Contains(adaper.NetworkInterfaceType.ToString()))
                    ht.Add(adaper.NetworkInterfaceType.ToString(), adaper.GetPhysicalAddress().ToString());
            }
            // Hashtable enumeration order is unspecified, so callers must look up by type name
            // rather than rely on order.
            return ht;
        }
    }
}

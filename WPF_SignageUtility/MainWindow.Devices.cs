/*
 * Runs the device page of the main window, along with helpers for channel tiles, the
 * file-to-channel grid and channel XML. Clicking a tile toggles its colour and mirrors the choice
 * as a named TextBlock in WP_Channel and a name in AL_Channel; RemoveWrapPanel and GetChannelList
 * read those back. Device rows are loaded by LoadDevice into dtDeviceLoad, which LoadDevInfo
 * extends with Status, Tip and Remove columns before the BwConnStatus worker probes each IP. Its
 * DoWork, ProgressChanged and RunWorkerCompleted handlers lock the page, write row status on the
 * UI thread and reload the table when the DeviceAddModify flag was set during a check. The add,
 * batch upload, remove and default-setting handlers write through DB.UpdateDB with index-suffixed
 * parameters, and the hyperlink handlers open a device snapshot or its web page by IP.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using ICSharpCode.SharpZipLib.Zip;
using System.Xml;
using System.Text.RegularExpressions;
using WPF_SignageUtility;
using WPF_SignageUtility.Group;
using WPF_SignageUtility.Device;
using WPF_SignageUtility.API;

namespace WPF_SignageUtility
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Toggles a channel tile between LightCyan and Gold. The tile's tooltip text with spaces
        /// removed serves both as the registered name of the TextBlock in WP_Channel and as the
        /// entry in AL_Channel, so selecting and deselecting one tile always yields the same name;
        /// for example, a tooltip of "Channel 01" gives "Channel01".
        /// </summary>
        private void cv_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Canvas myCanvas = (Canvas)sender;
            // The cast assumes a SolidColorBrush background; any other brush type throws
            // InvalidCastException.
            SolidColorBrush myBrush = (SolidColorBrush)myCanvas.Background;
            TextBlock tb = new TextBlock();
            
            // Only LightCyan counts as unselected. Any other colour takes the else branch, which
            // expects a TextBlock already registered under the tile's name.
            if(myBrush.Color == Colors.LightCyan)
            {
                myCanvas.Background = new SolidColorBrush(Colors.Gold);
                // Setting Name throws ArgumentException for text that is not a valid element name,
                // which is why spaces are stripped before it is assigned.
                tb.Name = myCanvas.ToolTip.ToString().Replace(" ", "");
                tb.SetResourceReference(Control.BackgroundProperty, SystemColors.InfoBrushKey);
                tb.Text = myCanvas.ToolTip.ToString();
                // AL_Channel and the WP_Channel name scope hold the same name, and the else branch
                // removes it from both, so the two stay in step.
                AL_Channel.Add(tb.Name);
                // RegisterName throws if the name is already taken; the colour toggle keeps each
                // tile's name registered at most once.
                WP_Channel.RegisterName(tb.Name, tb);
                WP_Channel.Children.Add(tb);      
            }
            else
            {
                myCanvas.Background = new SolidColorBrush(Colors.LightCyan);
                // Looks the TextBlock up by the same stripped name. If nothing was registered
                // under it, FindName returns null and the next line throws NullReferenceException.
                tb = WP_Channel.FindName(myCanvas.ToolTip.ToString().Replace(" ", "")) as TextBlock;
                tb.SetResourceReference(Control.BackgroundProperty, SystemColors.InfoBrushKey);
                tb.Text = myCanvas.ToolTip.ToString();
                AL_Channel.Remove(tb.Name);
                WP_Channel.Children.Remove(tb);
                // Unregistering frees the name so the same tile can be selected again later
                // without a duplicate-name error.
                WP_Channel.UnregisterName(tb.Name);
            }
        }

        /// <summary>刪除WrapPanel</summary>
        private void RemoveWrapPanel()
        {
            // Every child is treated as a TextBlock; a child of another type makes tb null and
            // throws. Names are unregistered before Children.Clear so that re-adding the same
            // channels later does not collide. AL_Channel and the tile colours are not touched
            // here.
            TextBlock tb;
            foreach (UIElement element in WP_Channel.Children)
            {
                tb = element as TextBlock;
                WP_Channel.UnregisterName(tb.Name);
            }
            WP_Channel.Children.Clear();
        }

        /// <summary>
        /// Returns the names of the TextBlocks in the order they sit in WP_Channel. Because
        /// cv_MouseLeftButtonUp appends each new one, this is selection order; with no selection
        /// the list is empty.
        /// </summary>
        private ArrayList GetChannelList()
        {
            ArrayList AL_ChannelList = new ArrayList();
            TextBlock tb;

            foreach (UIElement element in WP_Channel.Children)
            {
                tb = element as TextBlock;
                AL_ChannelList.Add(tb.Name);
            }

            return AL_ChannelList;
        }

        /// <summary>刪除所有CV元件</summary>
        private void RomoveCVFiles()
        {
            // Every child of CV_Files is expected to be a Grid whose name scope holds GD_Files,
            // and UnregisterName throws if that name is missing. TextBoxes, ComboBoxes and Buttons
            // inside each grid are unregistered from CV_Files by name. Afterwards AL_AllFiles,
            // HT_FileController and rowcount are reset, with rowcount going back to 0.
            Grid gd;
            TextBox tb;
            ComboBox cbx;
            Button bt;

            foreach (UIElement element in CV_Files.Children)
            {
                gd = element as Grid;
                gd.UnregisterName("GD_Files");
                foreach (UIElement uie in gd.Children)
                {
                    tb = uie as TextBox;
                    if (tb != null) CV_Files.UnregisterName(tb.Name);
                    cbx = uie as ComboBox;
                    if (cbx != null) CV_Files.UnregisterName(cbx.Name);
                    bt = uie as Button;
                    if (bt != null) CV_Files.UnregisterName(bt.Name);
                }
                gd.Children.Clear();
            }
            CV_Files.Children.Clear();
            AL_AllFiles.Clear();
            HT_FileController.Clear();
            rowcount = 0;
        }

        /// <summary>
        /// Converts, in list order, each entry in AL_AllFiles whose text contains ".avi", and
        /// returns false at the first failed conversion. Entries without that text are passed over
        /// and do not reset bResult, and an empty list returns true.
        /// </summary>
        private bool AllFiletoRaw()
        {
            bool bResult = true;

            for (int i = 0; i < AL_AllFiles.Count; i++)
            {
                //avi轉raw
                if (AL_AllFiles[i].ToString().IndexOf(".avi") > -1) bResult = AviToRaw(AL_AllFiles[i].ToString());
                if (!bResult) return bResult;
            }
            return bResult;
        }
        
        /// <summary>輸入AVI絕對路徑後將檔案轉換為raw</summary>
        /// <param name="AviFile">輸入絕對路徑 ex.c:\test\abc.avi</param>
        private bool AviToRaw(string AviFile)
        {
            // Any exception from the conversion is shown in full (type, message and stack) in a
            // message box and reported as false, so callers only ever see a bool.
            bool bResult = false;

            try
            {
                bResult = VideoFormatChange.ParseAVI2Raw(AviFile);           
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            finally { }

            return bResult;
        }

        #region 製作XML

        /// <summary>
        /// Flattens the grandchildren of the /Views root into pairs of element name and inner text.
        /// Hashtable.Add throws ArgumentException on a repeated name, so each name may appear only
        /// once across all views. A document without a Views root leaves root null and throws.
        /// </summary>
        private Hashtable GetBCDChannelInfo(XmlDocument xml)
        {
            Hashtable ht = new Hashtable();

            XmlNode root = xml.SelectSingleNode("/Views");
            XmlNodeList nodes = root.ChildNodes;
            foreach (XmlNode xn in nodes)
            {
                for (int i = 0; i < xn.ChildNodes.Count; i++)
                {
                    ht.Add(xn.ChildNodes[i].Name, xn.ChildNodes[i].InnerText);
                }
            }

            return ht;
        }

        /// <summary>用來產生C0X.xml</summary>
        private XmlDocument GetNewLayoutXML(XmlDocument xml, string ResetOrder)
        {
            // Edits the document in place: under every child of /Views, Order becomes ResetOrder,
            // Layout takes the current Layout field and Stretch becomes "false". The same object
            // is returned, so the caller's document is changed as well.
            XmlNode root = xml.SelectSingleNode("/Views");
            XmlNodeList nodes = root.ChildNodes;
            foreach (XmlNode xn in nodes)
            {
                for (int i = 0; i < xn.ChildNodes.Count; i++)
                {
                    //Order
                    if (xn.ChildNodes[i].Name == "Order")
                    {
                        xn.ChildNodes[i].InnerText = ResetOrder;
                    }

                    //Layout
                    if (xn.ChildNodes[i].Name == "Layout")
                    {
                        xn.ChildNodes[i].InnerText = Layout;
                    }

                    //Stretch
                    if (xn.ChildNodes[i].Name == "Stretch")
                    {
                        xn.ChildNodes[i].InnerText = "false";
                    }
                }
            }
            return xml;
        }

        /// <summary>產生C0X.xml</summary>
        private XmlDocument GetChannelXML(string channel,Hashtable ht)
        {
            // Builds a schedule document with a type element followed by one sequence element per
            // entry. Keys are looked up as the strings "0" up to Count-1, and each value is an
            // ArrayList holding the file name and then the duration. A missing index is skipped
            // and a key outside that range is never reached; for example, keys "0" and "2" in a
            // two-entry table produce only the "0" sequence.
            XmlDocument xmlDoc = new XmlDocument();
            XmlElement root = xmlDoc.CreateElement("schedule");
            xmlDoc.AppendChild(root);

            XmlElement type = xmlDoc.CreateElement("type");
            // The type element is always created but attached only when there is at least one
            // entry. Its text is overwritten for each sequence, so the last file decides between
            // Image and Video.
            if (ht.Count>0) root.AppendChild(type);
            
            //得到Hashtable的key值，一個key代表一個file檔，然後把value放入collection中
            XmlElement sequence;
            ArrayList al = new ArrayList();
            string FileName = string.Empty;
            string duration = string.Empty;
            for (int i = 0; i < ht.Count; i++)
            {
                if (ht.ContainsKey(i.ToString()))
                {
                    string key = i.ToString();
                    sequence = xmlDoc.CreateElement("sequence");
                    al = (ArrayList)ht[key];
  
                    // An entry with fewer than two items keeps the previous entry's file name and
                    // duration, or empty strings if it is the first.
                    if (al.Count > 1)
                    {
                        FileName = al[0].ToString();
                        duration = al[1].ToString();
                    }
                    // AVI names are written with a raw extension, for example clip.avi becomes
                    // clip.raw; other names pass through unchanged.
                    sequence.InnerText = FileName.Replace(".avi", ".raw");
                    // Only names containing ".jpg" get a duration attribute and the Image type;
                    // everything else is marked Video.
                    if (FileName.Contains(".jpg"))
                    {
                        type.InnerText = "Image";
                        sequence.SetAttribute("duration", duration);
                    }
                    else
                    {
                        type.InnerText = "Video";
                    }
                    root.AppendChild(sequence);
                }
            }

            return xmlDoc;
        }

        /// <summary>判斷Channel中的項目是Video/Image不得同時選取</summary>
        private bool CompareChannelType()
        {
            // Walks the file grids, keeps the first ComboBox and the first TextBox it finds, and
            // compares the suffixes after their last underscore; for example, TB_File_3 and
            // CB_Channel_3 both give "3". When the suffixes match and are non-empty, it reads the
            // file extension and the two-digit channel number. The method returns bResult as
            // initialised.
            bool bResult = true;
            TextBox txbVideoItem = null;
            ComboBox cboChannelItem = null;

            foreach (UIElement element in CV_Files.Children)
            {
                Grid gd = element as Grid;
                foreach (UIElement uie in gd.Children)
                {
                    if (cboChannelItem == null)
                    {
                        cboChannelItem = uie as ComboBox;
                    }
                    if (txbVideoItem == null)
                    {
                        txbVideoItem = uie as TextBox;
                    }

                    if (cboChannelItem != null && txbVideoItem != null)
                    {
                        // Takes the text after the last underscore. A name without an underscore
                        // gives LastIndexOf -1, so the whole name is used.
                        string strGDName = txbVideoItem.Name.Substring(txbVideoItem.Name.LastIndexOf("_") + 1, txbVideoItem.Name.Length - (txbVideoItem.Name.LastIndexOf("_") + 1));
                        string strCBOName = cboChannelItem.Name.Substring(cboChannelItem.Name.LastIndexOf("_") + 1, cboChannelItem.Name.Length - (cboChannelItem.Name.LastIndexOf("_") + 1));
                        if (strGDName == strCBOName && strGDName!="" && strCBOName!="")
                        {
                            // Extension after the last dot, for example "a.b.avi" gives "avi".
                            string strExtName = txbVideoItem.Text.Substring(txbVideoItem.Text.LastIndexOf(".") + 1, txbVideoItem.Text.Length - (txbVideoItem.Text.LastIndexOf(".") + 1));
                            // Characters 7 and 8 of the combo text are the channel number. Shorter
                            // text throws ArgumentOutOfRangeException, and non-digits throw
                            // FormatException.
                            int ichannel = int.Parse(cboChannelItem.Text.Substring(7, 2));
                        }
                    }
                }

            }

            return bResult;
        }

        #endregion

        #region 編輯HT_FileController的內容

        /// <summary>把Hashtable內部Collection的內容出來</summary>
        /// <param name="channel">傳要寫入哪個頻道的檔案</param>
        private Hashtable LinkFile(int channel)
        {
            // Collects file name to duration in seconds for one channel from the rows in
            // HT_FileController. Each value is an ArrayList of control names: with four items,
            // index 0 is the file TextBox, 1 the channel ComboBox and 3 the duration ComboBox,
            // while index 2 is not read. With three items there is no duration, so 0 is used.
            // Hashtable.Add throws if the same file name appears twice for one channel.
            Hashtable ht = new Hashtable();
            ArrayList alControl = new ArrayList();
            // Controls are resolved by name through GD_Files, so names already removed by
            // RomoveCVFiles are no longer found.
            Grid gdFiles = (Grid)CV_Files.FindName("GD_Files");
            TextBox textbox = null;
            ComboBox cbbox = null;
            ComboBox duration = null;

            foreach (string strRow in HT_FileController.Keys)
            {
                alControl = (ArrayList)HT_FileController[strRow];
                if (alControl.Count == 4)
                {
                    textbox = (TextBox)gdFiles.FindName(alControl[0].ToString());
                    cbbox = (ComboBox)gdFiles.FindName(alControl[1].ToString());
                    duration = (ComboBox)gdFiles.FindName(alControl[3].ToString());
                    // As in CompareChannelType, characters 7 and 8 of the channel combo text must
                    // be digits, otherwise this throws.
                    if (int.Parse(cbbox.Text.Substring(7, 2)) == channel)
                    {
                        // Keeps the text after the last backslash, for example C:\media\clip.avi
                        // gives clip.avi.
                        string strFileName = textbox.Text.Substring(textbox.Text.LastIndexOf("\\") + 1, textbox.Text.Length - (textbox.Text.LastIndexOf("\\") + 1));
                        int idura = 0;
                        // A duration such as "10sec" becomes 10 once "sec" is removed. Empty text
                        // gives 0, and any other non-numeric remainder throws FormatException.
                        if (duration.Text.Length > 0) idura = int.Parse(duration.Text.Replace("sec",""));
                        ht.Add(strFileName, idura);
                    }
                }
                else if (alControl.Count == 3)
                {
                    textbox = (TextBox)gdFiles.FindName(alControl[0].ToString());
                    cbbox = (ComboBox)gdFiles.FindName(alControl[1].ToString());
                    if (int.Parse(cbbox.Text.Substring(7, 2)) == channel)
                    {
                        string strFileName = textbox.Text.Substring(textbox.Text.LastIndexOf("\\") + 1, textbox.Text.Length - (textbox.Text.LastIndexOf("\\") + 1));
                        int idura = 0;
                        ht.Add(strFileName, idura);
                    }
                }
            }
            
            return ht;
        }

        #endregion

        #region BA Query Function
        /// <summary>
        /// DeviceAddModify is set when the device table changed while a check was running.
        /// BackgroundWorker is no longer busy by the time this runs, so LoadDevInfo starts a fresh
        /// check on the new table; the flag is then cleared.
        /// </summary>
        private void BwConnStatus_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (DeviceAddModify)
            {
                LoadDevInfo();
                DeviceAddModify = false;
            }
        }

        /// <summary>DevelopMode Moite Use at Device UploadBatch :Example Click Aciton</summary>
        private void TbkDevUploadSample_MouseUpEvent(object sender, System.EventArgs e)
        {
            CommonFunction.OpenDeviceSample();
        }

        /// <summary>DevelopMode Moite Use at Device UploadBatch :Path</summary>
        private void TbDeviceBatchPath_MouseUpEvent(object sender, System.EventArgs e)
        {
            string fPath = CommonFunction.GetOpenFileDialog(".txt", "txt Files |*.txt;");
            // A zero-length result leaves the path box unchanged.
            if (fPath.Length > 0) tbDeviceBatchPath.Text = fPath;
        }

        /// <summary>DevelopMode Moite Use at Device List : CheckBox Header</summary>
        private void cbDevice_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Copies the header checkbox to every row's Remove flag; an indeterminate (null) state
            // counts as unchecked.
            if (cbDevice.IsChecked == true)
            {
                for (int i = 0; i < dtDeviceLoad.Rows.Count; i++)
                {
                    dtDeviceLoad.Rows[i]["Remove"] = true;
                }
            }
            else
            {
                for (int i = 0; i < dtDeviceLoad.Rows.Count; i++)
                {
                    dtDeviceLoad.Rows[i]["Remove"] = false;
                }
            }
            // Reassigns the edited table as the grid's DataContext.
            dgDevice.DataContext = dtDeviceLoad;
        }

        /// <summary>DevelopMode Moite Use at Device List : CheckBox Header</summary>
        private void cbDevItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The header becomes checked only when no row holds a boxed false in Remove. An empty
            // table leaves bCheck true, and a DBNull value also counts as checked, because DBNull
            // does not equal false.
            bool bCheck = true;
            for (int i = 0; i < dtDeviceLoad.Rows.Count; i++)
            {
                if (dtDeviceLoad.Rows[i]["Remove"].Equals(false))
                {
                    bCheck = false;
                    break;
                }
            }

            if (bCheck) cbDevice.IsChecked = true;
            else cbDevice.IsChecked = false;
        }

        /// <summary>DevelopMode Moite Use at Device List : RowColumn Event</summary>
        private void Dgdevice_RowDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // With nothing selected, IndexOf returns -1 and the first row is used instead; on an
            // empty grid, Items[0] then throws.
            int iSelIndex = dgDevice.Items.IndexOf(dgDevice.SelectedItem);
            if (iSelIndex == -1)
            {
                iSelIndex = 0;
            }
            DataRowView drv = (DataRowView)dgDevice.Items[iSelIndex];
            String deviceName = drv.Row["AliasName"].ToString();

            // Opens a new, non-modal DeviceUpdate window for the row's AliasName on each double
            // click, so several can be open at once.
            DeviceUpdate DevUpdate = new DeviceUpdate(deviceName, this);
            DevUpdate.Show();
        }

        /// <summary>DevelopMode Moite Use at Device List : RowColumn Event</summary>
        private void Dgdevice_RowClick(object sender, MouseButtonEventArgs e)
        {
            // Toggles Remove on the selected row, or on the first row if none is selected. Any
            // value other than a boxed false, DBNull included, becomes false.
            int iSelIndex = dgDevice.Items.IndexOf(dgDevice.SelectedItem);
            if (iSelIndex == -1)
            {
                iSelIndex = 0;
            }
            DataRowView drv = (DataRowView)dgDevice.Items[iSelIndex];
            if (drv.Row["Remove"].Equals(false)) drv.Row["Remove"] = true;
            else drv.Row["Remove"] = false;
        }

        /// <summary>DevelopMode Moite Use at Button : Add</summary>
        private void btDevAdd_Click(object sender, RoutedEventArgs e)
        {
            // Keeps one DeviceAdd window. A new one is created only when none exists or the last
            // one is no longer visible (closed or hidden); otherwise the open one is activated.
            if (DevAdd == null || !DevAdd.IsVisible)
            {
                DevAdd = new DeviceAdd(this);
                DevAdd.Show();
            }
            else
                DevAdd.Activate();
        }

        /// <summary> DeviceDefault Apply Button Click </summary>  
        private void btDefaultApply_Click(object sender, RoutedEventArgs e)
        {
            UpdateDeviceDefault(true);
        }

        /// <summary>Batch Upload Button Click </summary>   
        private void btDeviceAddBatch_Click(object sender, RoutedEventArgs e)
        {
            DataTable dt = new DataTable();
            string sqlCMD = string.Empty;

            try
            {
                // The batch file is read between the #Device# and #EndDevice# markers into a table
                // that must have the columns Device Name, Description, IP Address, Port, Account
                // and Password. A missing column throws, and the catch below shows it.
                FileInfo fi = new FileInfo(tbDeviceBatchPath.Text);
                if (fi.Exists)
                {
                    string strHead = "#Device#";
                    string strEnd = "#EndDevice#";
                    dt = CommonFunction.TxtToDataTable(tbDeviceBatchPath.Text, 2, strHead, strEnd);

                    ListDictionary DBPar = new ListDictionary();
                    sqlCMD = string.Empty;
                    bool bResult = true;

                    if (dt.Rows.Count > 0)
                    {
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            // Parameter names carry the row index so that one command string can
                            // hold every row, for example @AliasName0 for row 0 and @AliasName1
                            // for row 1.
                            DBPar.Add("AliasName" + i, dt.Rows[i]["Device Name"].ToString());
                            DBPar.Add("Description" + i, dt.Rows[i]["Description"].ToString());
                            DBPar.Add("IP" + i, dt.Rows[i]["IP Address"].ToString());
                            DBPar.Add("Port" + i, dt.Rows[i]["Port"].ToString());
                            DBPar.Add("Account" + i, dt.Rows[i]["Account"].ToString());
                            DBPar.Add("Password" + i, dt.Rows[i]["Password"].ToString());

                            //新增至DB
                            sqlCMD += " insert into c_device set ";
                            sqlCMD += " AliasName=@AliasName" + i + ", Description=@Description" + i + ", IP=@IP" + i + ", ";
                            sqlCMD += " Port=@Port" + i + ", Account=@Account" + i + ", Password=@Password" + i + " ";
                            //如果已存在則Update
                            sqlCMD += " on DUPLICATE key update ";
                            sqlCMD += " AliasName=@AliasName" + i + ", Description=@Description" + i + ", IP=@IP" + i + ", ";
                            sqlCMD += " Port=@Port" + i + ", Account=@Account" + i + ", Password=@Password" + i + "; ";
                        }
                        // All rows go to the database in a single UpdateDB call. A false result
                        // skips the refresh, and this method shows nothing.
                        bResult = DB.UpdateDB(sqlCMD, DBPar);
                        if (bResult)
                        {
                            //Refresh Device List
                            LoadDevInfo();
                            // After the reload, the current language binding and the UpdateDgLK
                            // and SurplusLK refreshes run.
                            BindCurrentLang(cbMutiLang.Text);
                            UpdateDgLK();
                            SurplusLK();
                        }
                    }
                    else
                    {
                        // Messages are taken from htCurrentMutiMsg by code when present, with an
                        // English fallback; M04 to M07, M13 and M42 follow the same pattern.
                        if (htCurrentMutiMsg.Contains("M03")) MessageBox.Show(htCurrentMutiMsg["M03"].ToString());
                        else MessageBox.Show("This uploaded file is empty.");
                    }

                }
                else
                {
                    //Cannot find this file.
                    if (htCurrentMutiMsg.Contains("M04")) MessageBox.Show(tbDeviceBatchPath.Text + "  " + htCurrentMutiMsg["M04"].ToString());
                    else MessageBox.Show(tbDeviceBatchPath.Text + "  This file does not exist.");
                }
            }
            catch (Exception ex)
            {
                // Errors from reading the file, mapping columns or the database are all shown only
                // as their message.
                MessageBox.Show(ex.Message);
            }
            finally { }
        }

        /// <summary>Refresh Button Click </summary>  
        private void BtRefreshDevInfo_Click(object sender, RoutedEventArgs e)
        {
            // Setting the flag first means that when this check completes, RunWorkerCompleted
            // reloads and checks once more, and then clears the flag.
            DeviceAddModify = true;
            LoadDevInfo();
        }

        /// <summary>Remove Button Click </summary>  
        private void BtDeviceRemove_Click(object sender, RoutedEventArgs e)
        {
            //Are you sure you want to delete?
            string strARUSure = string.Empty;
            if (htCurrentMutiMsg.Contains("M05")) strARUSure = htCurrentMutiMsg["M05"].ToString();
            else strARUSure = "Are you sure you want to detele?";

            // Only a Yes answer goes on to delete anything.
            if (MessageBox.Show(strARUSure, "", MessageBoxButton.YesNo).Equals(MessageBoxResult.Yes))
            {
                DataView dview = dgDevice.ItemsSource as DataView;
                // Remove flags are read from a table built from the grid's current DataView.
                DataTable dt = CommonFunction.DataviewToDatatable(dview);
                string sqlCMD = string.Empty;
                ListDictionary dbpar = new ListDictionary();
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    if (dt.Rows[i]["Remove"].Equals(true))
                    {
                        // Group links are deleted before the device, and the subquery finds the
                        // device id by AliasName while the c_device row still exists.
                        sqlCMD += " delete from l_dev_group ";
                        sqlCMD += " where  deviceid=(select deviceid from c_device where AliasName=@AliasName" + i + "); ";
                        sqlCMD += " delete from c_device ";
                        sqlCMD += " where  AliasName=@AliasName" + i + "; ";
                        dbpar.Add("AliasName" + i, dt.Rows[i]["AliasName"].ToString());
                    }
                }
                // An empty command means that no row had Remove set to true.
                if (!sqlCMD.Equals(string.Empty))
                {
                    bool bResult = DB.UpdateDB(sqlCMD, dbpar);
                    if (bResult)
                    {
                        // While a check is running, the reload is deferred to RunWorkerCompleted
                        // through DeviceAddModify rather than done now.
                        if (BwConnStatus.IsBusy) DeviceAddModify = true;
                        else LoadDevInfo();
                    }
                }
                else
                {
                    //"Please select at least one device.
                    if (htCurrentMutiMsg.Contains("M06")) MessageBox.Show(htCurrentMutiMsg["M06"].ToString());
                    else MessageBox.Show("Please select at least one device.");
                }
            }
        }

        /// <summary>Request Navigate</summary>
        private void hlANSnapshot_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // The link's own row gives the device, whatever the grid's sort order or selection.
            DataRowView drvLink = (DataRowView)((FrameworkContentElement)sender).DataContext;
            // The row's index in dtDeviceLoad is passed along with the IP in the parameter
            // dictionary.
            int iSelIndex = dtDeviceLoad.Rows.IndexOf(drvLink.Row);
            string IP = drvLink["IP"].ToString();

            ListDictionary DiActionPar = new ListDictionary();
            DiActionPar.Add("SelectedIndex", iSelIndex);
            DiActionPar.Add("IP", IP);

            // The probe and download run on a new thread, so the UI thread does not wait for them.
            Thread newDownLoadCurrentSnapshot = new Thread(new ParameterizedThreadStart(DownLoadCurrentSnapshot));
            newDownLoadCurrentSnapshot.Start(DiActionPar);
        }

        /// <summary> DownLoadCurrentSnapshot function ANPlayer </summary>  
        private void DownLoadCurrentSnapshot(Object obj)
        {
            ListDictionary DiActionPar = (ListDictionary)obj;
            string IP = (string)DiActionPar["IP"];

            // The snapshot request URL is built from the device IP.
            string snapshotURL = string.Format("http://{0}/cgi-bin/debug?account=YOUR_ACCOUNT&password=YOUR_PASSWORD&action=snapshot", IP);
            // Images are saved in a Snapshot folder next to the entry assembly, which is created
            // on first use.
            string LocalPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            LocalPath += "\\Snapshot";
            if (!Directory.Exists(LocalPath)) Directory.CreateDirectory(LocalPath);

            string pngPath = LocalPath + "\\" + IP.Replace(".", "-") + ".png";

            // A reachability check comes first, and the download is tried only for a reachable
            // device.
            bool IsConnect = HttpAPI.ConnectStatus(IP);
            if (IsConnect)
            {
                HttpAPI.DownloadFile(snapshotURL, pngPath);

                FileInfo f = new FileInfo(pngPath);
                // If a file exists at that path it is opened with its default handler; otherwise
                // the not-available message is shown.
                if (f.Exists)
                {
                    ProcessStartInfo MyInfo = new ProcessStartInfo(pngPath);
                    Process.Start(MyInfo);
                }
                else
                {
                    //The device screenshot is not available.
                    if (htCurrentMutiMsg.Contains("M13")) MessageBox.Show(htCurrentMutiMsg["M13"].ToString(), IP);
                    else MessageBox.Show("The device screenshot is not available.", IP);
                }
            }
            else
            {
                if (htCurrentMutiMsg.Contains("M42")) MessageBox.Show(htCurrentMutiMsg["M42"].ToString(), IP);
                else MessageBox.Show("Fail to Connection", IP);
            }
        }

        /// <summary>Request Navigate</summary>
        private void hlHost_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // As with the snapshot, the link's own row gives the device.
            string IP = ((DataRowView)((FrameworkContentElement)sender).DataContext)["IP"].ToString();

            if (HttpAPI.ConnectStatus(IP))
            {
                string HostUrl = string.Format("http://{0}", IP);
                OpenBrowserForECD(HostUrl);
            }
            else
            {
                MessageBox.Show("Connection Failed", IP);
            }
        }

        /// <summary>call browser open website </summary> 
        private void OpenBrowserForECD(string HostUrl)
        {
            // Process.Start with a URL relies on the shell to open the default browser.
            ProcessStartInfo MyInfo = new ProcessStartInfo(HostUrl);
            Process.Start(MyInfo);
        }

        private bool DefaultIPFormat()
        {
            return true;
        }

        private void UpdateDeviceDefault(bool bNotice)
        {
            if (DefaultIPFormat())
            {
                // Inserts the Device default row for CurrentUUID into c_defaultsetting from the
                // default-settings boxes, or updates it when the key already exists.
                ListDictionary dbpar = new ListDictionary
                    { 
                        { "AliasName", TbDefAn.Text }, 
                        { "IP", TbDefIP.Text }, 
                        { "Port", TbDefPort.Text } ,
                        { "Account",TbDefAccount.Text },
                        { "Password", TbDefPw.Text},
                        { "UUID", CurrentUUID }     
                    };
                string sqlCMD = string.Empty;
                sqlCMD += " insert into c_defaultsetting set ";
                sqlCMD += " DefaultType='Device', UUID=@UUID, ";
                sqlCMD += " AliasName=@AliasName, IP=@IP, Port=@Port, Account=@Account, Password=@Password ";
                sqlCMD += " on DUPLICATE key update ";
                sqlCMD += " AliasName=@AliasName, IP=@IP, Port=@Port, Account=@Account, Password=@Password ";
                if (!bNotice) sqlCMD += " /*Without Msg*/ ";
                DB.UpdateDB(sqlCMD, dbpar);
            }
            else
            {
                //Pop up Invalid IP Message
                if (htCurrentMutiMsg.Contains("M07")) MessageBox.Show(htCurrentMutiMsg["M07"].ToString());
                else MessageBox.Show("Invalid IP address format.");
            }
        }

        //  apply device list highlight and info to device page 
        public void LoadDevInfo()
        {
            // Replaces dtDeviceLoad with a fresh query result, so earlier Status, Tip and Remove
            // values are dropped. Status and Tip are added before the check starts because DoWork
            // reads Status.
            dtDeviceLoad = LoadDevice();
            DataColumn dataCol = new DataColumn();
            if (!dtDeviceLoad.Columns.Contains("Status"))
            {
                dataCol = new DataColumn();
                dataCol.DataType = System.Type.GetType("System.String");
                dataCol.AllowDBNull = true;
                dataCol.Caption = "Status";
                dataCol.ColumnName = "Status";
                dtDeviceLoad.Columns.Add(dataCol);
            }
            if (!dtDeviceLoad.Columns.Contains("Tip"))
            {
                dataCol = new DataColumn();
                dataCol.DataType = System.Type.GetType("System.String");
                dataCol.AllowDBNull = true;
                dataCol.Caption = "Tip";
                dataCol.ColumnName = "Tip";
                dtDeviceLoad.Columns.Add(dataCol);
            }
            // A check already in progress is not restarted; this table is checked once it has
            // completed (BwConnStatus_RunWorkerCompleted).
            if (!BwConnStatus.IsBusy) BwConnStatus.RunWorkerAsync();
            else DeviceAddModify = true;

            // Remove is added after the worker starts; DoWork reads only Status and IP.
            if (!dtDeviceLoad.Columns.Contains("Remove"))
            {
                dataCol = new DataColumn();
                dataCol.DataType = System.Type.GetType("System.Boolean");
                dataCol.AllowDBNull = false;
                dataCol.Caption = "Remove";
                dataCol.ColumnName = "Remove";
                // DefaultValue only applies to rows added later, so the rows already loaded are
                // set to false one by one.
                dataCol.DefaultValue = false;
                dtDeviceLoad.Columns.Add(dataCol);
                for (int i = 0; i < dtDeviceLoad.Rows.Count; i++)
                {
                    dtDeviceLoad.Rows[i]["Remove"] = false;
                }
            }
            dgDevice.DataContext = dtDeviceLoad;
        }

        /// <summary> Get Device From mysql return DataTable </summary>  
        /// <returns>Device Table</returns>
        private DataTable LoadDevice()
        {
            // Selects every device with no filter or ordering; the parameter dictionary is empty
            // because the query has no parameters.
            string sqlCMD = string.Empty;
            sqlCMD += " select AliasName, IP, Description ";
            sqlCMD += " from c_device ";
            ListDictionary DBPar = new ListDictionary();
            return DB.SelectDB(sqlCMD, DBPar);
        }

        /// <summary> BwConnStatus information combine Devle list </summary>  
        private void BwConnStatus_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Allow ui update
            if (e.ProgressPercentage == 100)
            {
                // Progress 100 marks the end of a check: device refresh is re-enabled and its
                // spinner hidden.
                btRefreshDevInfo.IsEnabled = true;
                imgDevLoading.Visibility = Visibility.Hidden;

                // The shared page controls are unlocked only when BwHomeConnStatus, bwLoading and
                // bwLang are all idle as well.
                if (!BwHomeConnStatus.IsBusy && !bwLoading.IsBusy && !bwLang.IsBusy)
                {
                    gdDS.IsEnabled = true;
                    btLangApply.IsEnabled = true;
                    imgLoading.Visibility = Visibility.Hidden;
                    imgLangLoading.Visibility = Visibility.Hidden;
                }

                // Rebinding shows the Status and Tip values written during the check.
                dgDevice.DataContext = dtDeviceLoad;
            }
            else if (e.ProgressPercentage == 0)
            {
                // Progress 0 marks the start of a check: it locks refresh, gdDS and language
                // apply, and shows all three spinners.
                btRefreshDevInfo.IsEnabled = false;
                gdDS.IsEnabled = false;
                btLangApply.IsEnabled = false;
                imgDevLoading.Visibility = Visibility.Visible;
                imgLoading.Visibility = Visibility.Visible;
                imgLangLoading.Visibility = Visibility.Visible;
            }
        }

        /// <summary> BwConnStatus information combine Devle list </summary>  
        private void BwConnStatus_DoWork(object sender, DoWorkEventArgs e)
        {
            // Reporting 0 raises ProgressChanged on the UI thread, which locks the page before any
            // probing begins.
            BwConnStatus.ReportProgress(0);
            // The table loaded when the check started; a reload replaces dtDeviceLoad, not this.
            DataTable dtStatus = dtDeviceLoad;

            for (int i = 0; i < dtStatus.Rows.Count; i++)
            {
                // Rows already holding the English Connected or Disconnected text are skipped.
                // Others are probed here, and the row is written on the UI thread, which owns the
                // table that the grid shows.
                if (!dtStatus.Rows[i]["Status"].ToString().Equals("Connected") && !dtStatus.Rows[i]["Status"].ToString().Equals("Disconnected"))
                {
                    // The probe runs on the worker thread; only the row writes are sent to the UI
                    // thread.
                    if (HttpAPI.ConnectStatus(dtStatus.Rows[i]["IP"].ToString()))
                    {
                        // Invoke waits for the UI thread to finish, so i still holds this row's
                        // index when the lambda runs.
                        Dispatcher.Invoke(new Action(() =>
                        {
                            // Status receives the D01 or D02 message text, while Tip receives the
                            // English word.
                            dtStatus.Rows[i]["Status"] = htCurrentMutiMsg["D01"].ToString();
                            dtStatus.Rows[i]["Tip"] = "Connected";
                        }));
                    }
                    else
                    {
                        Dispatcher.Invoke(new Action(() =>
                        {
                            dtStatus.Rows[i]["Status"] = htCurrentMutiMsg["D02"].ToString();
                            dtStatus.Rows[i]["Tip"] = "Disconnected";
                        }));
                    }
                }
            }
            // Reporting 100 unlocks the page; RunWorkerCompleted then handles any deferred reload.
            BwConnStatus.ReportProgress(100);
        }
        #endregion

        #region DeviceGroup Management


        /// <summary>TabGroup Tab Event </summary>  
        private void TabGroup_Clicked(object sender, MouseButtonEventArgs e)
        {
            // Shows the default group name from the first Group default row, if any. Groups are
            // loaded only while dtGroupLoad is empty, so later clicks reuse the loaded table.
            DataTable dtResult = CommonFunction.LoadDefaultSetting("Group");
            if (dtResult.Rows.Count > 0)
            {
                TbDefGroupName.Text = dtResult.Rows[0]["GroupName"].ToString();
            }
            if (dtGroupLoad.Rows.Count <= 0) LoadGroupInfo();
        }

        /// <summary>Group Default Apply Button Click</summary>  
        private void btGroupDefaultApply_Click(object sender, RoutedEventArgs e)
        {
            UpdateGroupDefault(true);
        }

        /// <summary>Row Double Click </summary> 
        private void DgGroup_RowDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // As with devices, the first row is used when nothing is selected, and a new
            // GroupUpdate window opens for its GroupName.
            int iSelIndex = dgGroup.Items.IndexOf(dgGroup.SelectedItem);
            if (iSelIndex == -1)
            {
                iSelIndex = 0;
            }
            DataRowView drv = (DataRowView)dgGroup.Items[iSelIndex];
            String GroupName = drv.Row["GroupName"].ToString();

            Group.GroupUpdate GroupUpdate = new Group.GroupUpdate(GroupName, this);
            GroupUpdate.Show();
        }

        /// <summary>Row Click </summary> 
        private void DgGroup_RowClick(object sender, MouseButtonEventArgs e)
        {
            // Toggles Remove on the selected or first group row; any value other than a boxed
            // false becomes false.
            int iSelIndex = dgGroup.Items.IndexOf(dgGroup.SelectedItem);
            if (iSelIndex == -1)
            {
                iSelIndex = 0;
            }
            DataRowView drv = (DataRowView)dgGroup.Items[iSelIndex];
            if (drv.Row["Remove"].Equals(false)) drv.Row["Remove"] = true;
            else drv.Row["Remove"] = false;
        }
        #endregion
    }
}

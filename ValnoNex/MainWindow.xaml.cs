using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ValnoNex
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        // This function retrieves information from a specified Excel file and returns the data in a DataTable object
        private DataTable GetExcelDataTable(string filePath, string sql)
        {
            // Create a new DataTable object to hold the data from the Excel file
            DataTable dt = new DataTable();

            // Create a new OleDbConnection object
            OleDbConnection oleConn = new OleDbConnection();

            // Create a new OleDbDataAdapter object
            OleDbDataAdapter oleAdapter = new OleDbDataAdapter();

            // On any failure the message is shown and an empty table is returned, so the caller's
            // row loop simply does nothing for that sheet.
            try
            {
                // Determine the Excel file format and create the appropriate connection string
                if (filePath.Contains(".xlsx"))
                {
                    oleConn = new System.Data.OleDb.OleDbConnection("Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + filePath + ";Extended Properties='Excel 12.0 Xml;HDR=YES'");
                }
                else
                {
                    // HDR=YES makes the first row the column names, which the English and
                    // Translated header check relies on. IMEX=1 reads mixed-type columns as text.
                    // Any path that contains ".xlsx" anywhere goes to the ACE provider, and every
                    // other path goes to Jet.
                    oleConn = new System.Data.OleDb.OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + filePath + ";Extended Properties='Excel 8.0;HDR=YES;IMEX=1;Readonly=0'");
                }

                // Set the SQL command to retrieve the data from the Excel file
                oleAdapter = new OleDbDataAdapter(sql, oleConn);

                // Fill the DataTable object with the data from the Excel file
                oleAdapter.Fill(dt);
            }
            catch (Exception ex)
            {
                // Display an error message if an exception occurs
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Close the connection to the Excel file
                oleConn.Close();
            }

            // Return the DataTable object containing the data from the Excel file
            return dt;
        }

        // This function retrieves the names of all the tables in a specified Excel file and returns them in an ArrayList object
        private ArrayList GetExcelTab(string filePath)
        {
            // Create a new ArrayList object to hold the table names
            ArrayList sheets = new ArrayList();

            // Declare a variable to hold the connection string for the Excel file
            string strConn = string.Empty;

            // Determine the Excel file format and create the appropriate connection string
            if (filePath.Contains(".xlsx"))
            {
                strConn = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + filePath + ";Extended Properties='Excel 12.0 Xml;HDR=YES'";
            }
            else
            {
                strConn = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + filePath + ";Extended Properties='Excel 8.0;HDR=YES;IMEX=1;Readonly=0'";
            }

            // Create a new OleDbConnection object with the appropriate connection string
            using (OleDbConnection conn = new OleDbConnection(strConn))
            {
                // Open the connection to the Excel file
                conn.Open();

                // Retrieve a schema table containing information about the tables in the Excel file
                DataTable schemaTable = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });

                // Close the connection to the Excel file
                conn.Close();

                // Loop through each row in the schema table and add the table name to the ArrayList object
                foreach (DataRow dataRow in schemaTable.Rows)
                {
                    // Each name is used unchanged inside the bracketed select for that sheet.
                    sheets.Add(dataRow.Field<string>("TABLE_NAME"));
                }
            }

            // Return the ArrayList object containing the names of all the tables in the Excel file
            return sheets;
        }

        // This function retrieves key-value pairs from a specified configuration file (.ini format) and returns them in a Hashtable object
        private Hashtable TxtToHashtable(string FilePath)
        {
            // Create a new Hashtable object to hold the key-value pairs from the configuration file
            Hashtable hashtable = new Hashtable();

            // Create a new StreamReader object to read the configuration file
            using (StreamReader sr = new StreamReader(FilePath, Encoding.Default))
            {
                string line = string.Empty;
                string key = string.Empty;
                string val = string.Empty;

                // Loop through each line in the configuration file and add the key-value pair to the Hashtable object
                while ((line = sr.ReadLine()) != null)
                {
                    // A line containing '#' anywhere is skipped entirely, even when the '#' falls
                    // inside the value.
                    if (!line.Contains("#") && line.Contains("="))
                    {
                        // The key is the text before the first '=', and the value starts after
                        // that same '='.
                        key = line.Substring(0, line.IndexOf("="));
                        key = key.Trim();
                        if (key.Equals("btGroupAdd"))
                        {
                            Console.WriteLine("");
                        }
                        int valueEnd = line.IndexOf(";");
                        // IndexOf returns -1 when the line has no ';', and -1 is below the '='
                        // index, so the value then runs to the end of the line; a ';' that sits
                        // before the '=' is treated the same way. Example: "Title = Save ; tip"
                        // gives "Save", and "Title=Save" gives "Save".
                        if (valueEnd < line.IndexOf("="))
                        {
                            valueEnd = line.Length;
                        }
                        val = line.Substring(line.IndexOf("=") + 1, valueEnd - (line.IndexOf("=") + 1));
                        val = val.Trim();

                        // If a key appears more than once, its first occurrence is kept.
                        if (!hashtable.Contains(key))
                        {
                            hashtable.Add(key, val);
                        }
                    }
                }
            }

            // Return the Hashtable object containing the key-value pairs from the configuration file
            return hashtable;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // handledEventsToo is true because a TextBox handles mouse-up itself. A handler added
            // the usual way would not fire on a click inside the box.
            tbExcelSource.AddHandler(MouseUpEvent, new MouseButtonEventHandler(tbExcelSource_MouseUpEvent), true);
            tbETxtCompare.AddHandler(MouseUpEvent, new MouseButtonEventHandler(tbETxtCompare_MouseUpEvent), true);

        }

        private void tbETxtCompare_MouseUpEvent(object sender, MouseButtonEventArgs e)
        {
            string file = GetOpenFileDialog(".ini", "System Files |*.ini");
            TextBox tb = (TextBox)sender;

            // A cancelled dialog returns an empty name, so the path already in the box stays.
            if (file.Trim().Length > 0)
            {
                tb.Text = file;
                tb.ToolTip = file;
            }
        }

        private void tbExcelSource_MouseUpEvent(object sender, MouseButtonEventArgs e)
        {
            string file = GetOpenFileDialog(".xls;.xlsx", "Excel Files |*.xls;*.xlsx");
            TextBox tb = (TextBox)sender;

            if (file.Trim().Length > 0)
            {
                tb.Text = file;
                tb.ToolTip = file;
            }
        }

        private string GetOpenFileDialog(string DefaultExt, string Filter)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.FileName = "";
            openFileDialog.DefaultExt = DefaultExt;
            openFileDialog.Filter = Filter;
            // The dialog result is not checked. FileName stays empty when the user cancels.
            openFileDialog.ShowDialog();

            return openFileDialog.FileName;
        }

        private void btGenarate_Click(object sender, RoutedEventArgs e)
        {
            // The entered text becomes the output file name, "<text>.ini", placed beside the
            // executable.
            string sMultiLang = tbMultiLang.Text;

            // Check if files are selected
            if (!string.IsNullOrEmpty(sMultiLang))
            {
                string iniPath = string.Empty;
                

                // Check if the operation was successful
                if (bCreateNecessaryDocument(sMultiLang))
                {
                    // The English ini is copied over this freshly created file, and the translated
                    // sections are then written into that copy.
                    iniPath= GetProgramPos(sMultiLang + ".ini");
                    string sETxtPath = tbETxtCompare.Text;
                    FileInfo fileETxt = new FileInfo(sETxtPath);
                    Hashtable htETxt = new Hashtable();

                    // Check if files are selected
                    if (!string.IsNullOrEmpty(sETxtPath))
                    {
                        if (fileETxt.Exists)
                        {
                            // Copy the text file to a new file
                            CopytoTxt(sETxtPath, iniPath);

                            // Convert the text file to a Hashtable object
                            htETxt = TxtToHashtable(sETxtPath);

                            string sExcelSource = tbExcelSource.Text;
                            FileInfo fileExcelSource = new FileInfo(sExcelSource);
                            DataTable dt = new DataTable();
                            Hashtable htStaticHT = new Hashtable();
                            Hashtable htDisplayHT = new Hashtable();

                            // Check if files are selected
                            if (!string.IsNullOrEmpty(sExcelSource))
                            {
                                if (fileExcelSource.Exists)
                                {
                                    // Get tables from Excel file
                                    var fileTab = GetExcelTab(sExcelSource);
                                    string sSql = string.Empty;
                                    for (int i = 0; i < fileTab.Count; i++)
                                    {
                                        // Square brackets let sheet names that contain spaces or
                                        // '$' work in the query. The string is cleared after every
                                        // sheet, so each query reads exactly one sheet.
                                        sSql += "select * from [" + fileTab[i].ToString() + "]";

                                        // Get data table from Excel file
                                        dt = GetExcelDataTable(sExcelSource, sSql);

                                        // Iterate over rows in the data table
                                        for (int row = 0; row < dt.Rows.Count; row++)
                                        {
                                            // Skip sheets without the English and translated columns
                                            if (dt.Columns.Count < 5 || !dt.Columns[2].ToString().Contains("English") || !dt.Columns[4].ToString().Contains("Translated"))
                                            {
                                                // The break leaves only the row loop, so the whole
                                                // sheet is skipped and the next sheet is read. A
                                                // sheet with no rows is never tested.
                                                break;
                                            }

                                            // Iterate over keys in the Hashtable object
                                            foreach (string key in htETxt.Keys)
                                            {
                                                // The match is on the whole trimmed English text and
                                                // is case-sensitive, so one English text shared by
                                                // several keys gives every one of those keys the
                                                // same translation.
                                                if (htETxt[key].ToString().Trim().Equals(dt.Rows[row][2].ToString().Trim()))
                                                {
                                                    // Keys starting with an upper-case letter go to the display section
                                                    if (char.IsUpper(key, 0))
                                                    {
                                                        // The first non-empty translation found for a key
                                                        // wins, across all sheets; rows with an empty
                                                        // translation are passed over, so a later row or
                                                        // sheet can still supply that key.
                                                        if (!htDisplayHT.Contains(key) && !string.IsNullOrEmpty(dt.Rows[row][4].ToString().Trim()))
                                                        {
                                                            htDisplayHT.Add(key, dt.Rows[row][4].ToString().Trim());
                                                        }
                                                    }
                                                    else if (!htStaticHT.Contains(key) && !string.IsNullOrEmpty(dt.Rows[row][4].ToString().Trim()))
                                                    {
                                                        htStaticHT.Add(key, dt.Rows[row][4].ToString().Trim());
                                                    }
                                                }
                                            }
                                        }

                                        // Reset SQL string and DataTable object
                                        sSql = string.Empty;
                                        // Each sheet gets a fresh table, because Fill into a used
                                        // table would merge in the previous sheet's columns and
                                        // rows.
                                        dt = new DataTable();
                                    }

                                    // Check if either Hashtable object contains items
                                    if (htStaticHT.Count > 0 || htDisplayHT.Count > 0)
                                    {
                                        // Write data to the ini file. Each call reads the file
                                        // back as the previous call left it, so the two sections
                                        // are filled one after the other in the same file.
                                        HashtableToTxt(iniPath, "[Static Element]", "[End Static Element]", htStaticHT);
                                        HashtableToTxt(iniPath, "[Display]", "[End Display]", htDisplayHT);

                                        OpenTxt(iniPath);
                                    }
                                    else
                                    {
                                        _ = MessageBox.Show("Fail");
                                    }
                                }
                                else
                                {
                                    _ = MessageBox.Show("This file does not exist.");
                                }
                            }
                            else
                            {
                                _ = MessageBox.Show("Please fill out all the fields.");
                            }
                        }
                        else
                        {
                            _ = MessageBox.Show("This file does not exist.");
                        }                        
                    }
                    else
                    {
                        _ = MessageBox.Show("Please fill out all the fields.");
                    }
                }
                else
                {
                    _ = MessageBox.Show("Fail to Create the ini File.");
                }
            }
            else
            {
                _ = MessageBox.Show("Please fill out all the fields.");
            }
        }

        // This function rewrites a text file as UTF-8 and opens it in the default text editor for the operating system
        private void OpenTxt(string FilePath)
        {
            // Get the directory path of the current assembly
            string assemblyDir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

            // Combine the assembly directory path with the provided file path to obtain the full path
            string fullPath = Path.Combine(assemblyDir, FilePath);

            // Read text file
            var values = File.ReadAllText(FilePath);
            if (File.Exists(fullPath))
            {
                // Delete the existing file
                File.Delete(fullPath);
            }

            // Create a new file
            using (FileStream fs = File.Create(fullPath))
            {
                // Write the values from the text file to the new file
                var contentToAddInBytes = new UTF8Encoding(true).GetBytes(values);
                fs.Write(contentToAddInBytes, 0, contentToAddInBytes.Length);
            }

            // Open the file in the default text editor for the operating system
            System.Diagnostics.Process.Start(fullPath);
        }

        // This is a method called "HashtableToTxt" that converts a given Hashtable object into a text file.
        // The method takes four parameters:
        //  FilePath: A string representing the file path where the text file will be saved.
        //  begin and end: Strings representing the beginning and end of a section in the text file. This is where the hash table entries will be added.
        //  ht: A Hashtable object to be converted into a text file.
        private void HashtableToTxt(string FilePath, string begin, string end, Hashtable ht)
        {
            string sWrittenIn = string.Empty;
            string line = string.Empty;
            string value = string.Empty;
            var isBegin = false;

            // Open a StreamReader object to read the text file.
            using (StreamReader sr = File.OpenText(FilePath))
            {
                // Loop through each line in the text file.
                while ((line = sr.ReadLine()) != null)
                {
                    // Check if the current line is the end of the section.
                    if (line.Equals(end))
                    {
                        isBegin = false;
                    }

                    // If the section has begun, look for matching keys in the Hashtable and replace the corresponding values in the text file.
                    if (isBegin)
                    {
                        foreach (var key in ht.Keys)
                        {
                            // The line takes the key that equals its own key, the text before its
                            // first '=', trimmed.
                            if (line.Contains("=") && line.Substring(0, line.IndexOf("=")).Trim().Equals(key.ToString()))
                            {
                                value = ht[key].ToString();
                                // The rebuilt line drops the original spacing and any text after
                                // the ';'. Lines with no matching key keep the English text from
                                // the copied file.
                                line = key + "=" + value + "; ";
                                break;
                            }
                        }
                    }

                    // Check if the current line is the beginning of the section.
                    if (line.Equals(begin))
                    {
                        isBegin = true;
                    }

                    // Append the current line to the string that will be written to the file.
                    sWrittenIn = sWrittenIn + line + Environment.NewLine;
                }
            }

            // Write the string to the file.
            File.WriteAllText(FilePath, sWrittenIn);
        }

        // This is a method called "CopytoTxt" that copies the contents of one text file into another text file. The method takes two parameters:
        //  SourceFilePath: A string representing the file path of the source text file.
        //  NewFilePath: A string representing the file path of the new text file.
        private void CopytoTxt(string SourceFilePath, string NewFilePath)
        {
            // Read the contents of the source file using the "File.ReadAllText()" method.
            var values = File.ReadAllText(SourceFilePath);

            // Write the contents to the new file using the "File.WriteAllText()" method.
            File.WriteAllText(NewFilePath, values);
        }

        // This is a method called "HashtabNodeToTxt" that writes the keys of a Hashtable into a text file. The method takes four parameters:
        //  FilePath: A string representing the file path of the text file.
        //  begin and end: Strings representing the beginning and end of a section in the text file.
        //  ht: A Hashtable object that contains the data to be written into the text file.
        private void HashtabNodeToTxt(string FilePath, string begin, string end, Hashtable ht)
        {
            // Read the existing content of the file.
            var fileContent = File.ReadAllText(FilePath);

            // Add the beginning node if it doesn't already exist.
            if (!fileContent.Contains(begin))
            {
                // The begin and end markers are each checked separately as plain substrings of the
                // whole file, and are added only when missing.
                fileContent += Environment.NewLine;
                fileContent += begin;
                fileContent += Environment.NewLine;
            }

            // Add the keys from the Hashtable to the file with empty values.
            foreach (var key in ht.Keys)
            {
                // Keys are appended at the end of the file with empty values. They fall between
                // the markers only when the begin marker was just appended and the end marker
                // comes after them.
                fileContent += key;
                fileContent += "=;";
                fileContent += Environment.NewLine;
            }

            // Add the ending node if it doesn't already exist.
            if (!fileContent.Contains(end))
            {
                fileContent += Environment.NewLine;
                fileContent += end;
                fileContent += Environment.NewLine;
            }

            // Write the updated content to the file.
            File.WriteAllText(FilePath, fileContent);
        }

        // This is a method called "TxtCreateNode" that adds a section of data to a text file. The method takes three parameters:
        //  FilePath: A string representing the file path of the text file.
        //  begin and end: Strings representing the beginning and end of a section in the text file.
        private void TxtCreateNode(string FilePath, string begin, string end)
        {
            // Read the existing content of the file.
            var fileContent = File.ReadAllText(FilePath);

            // Add the beginning node if it doesn't already exist.
            if (!fileContent.Contains(begin))
            {
                // The begin and end markers are checked separately, so a file that already has one
                // of them gains only the other.
                fileContent += Environment.NewLine;
                fileContent += begin;
                fileContent += Environment.NewLine;
            }

            // Add the ending node if it doesn't already exist.
            if (!fileContent.Contains(end))
            {
                fileContent += Environment.NewLine;
                fileContent += end;
                fileContent += Environment.NewLine;
            }

            // Write the updated content to the file.
            File.WriteAllText(FilePath, fileContent);
        }

        // This is a method called "GetProgramPos" that returns the full file path of a file in the same directory as the running program. The method takes one parameter:
        //  FileName: A string representing the name of the file.
        private string GetProgramPos(string FileName)
        {
            // Get the directory path of the currently executing program.
            string assemblyDir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

            // Combine the directory path with the file name to get the full file path.
            string fullPath = Path.Combine(assemblyDir, FileName);

            // If FileName is already a rooted path, Path.Combine returns it unchanged.
            return fullPath;
        }

        // This function creates the initially generated ini file
        private bool bCreateNecessaryDocument(string sMultiLang)
        {
            bool isSuccessful = true;

            var fullPath = GetProgramPos(sMultiLang + ".ini");
            var fileinfo = new FileInfo(fullPath);

            if (!fileinfo.Exists)
            {
                fileinfo.Delete();
            }

            // File.Create truncates an existing file of the same name, so each run starts from an
            // empty ini.
            try
            {
                // Create a blank ini file
                using (FileStream fs = File.Create(fullPath))
                {
                    var initialContent = string.Empty;
                    initialContent = initialContent ?? "";
                    var contentToAddInBytes = new UTF8Encoding(true).GetBytes(initialContent);
                    fs.Write(contentToAddInBytes, 0, contentToAddInBytes.Length);
                }
            }
            catch (Exception)
            {
                isSuccessful = false;
            }

            return isSuccessful;
        }
    }
}

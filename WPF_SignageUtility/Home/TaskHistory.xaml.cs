/*
 * Queries h_taskresult once, in the constructor, for one device IP under MainWindow.CurrentUUID
 * and binds the rows to dgTaskHistory; nothing refreshes the list afterwards.
 */
using System.Collections.Specialized;
using System.Data;
using System.Windows;

namespace WPF_SignageUtility.Home
{
    /// <summary>
    /// Lists the h_taskresult rows of one device in the current profile, newest first.
    /// </summary>
    public partial class TaskHistory : Window
    {
        public TaskHistory(string ip)
        {
            InitializeComponent();
            // Keeps the title from XAML and appends the device IP.
            Title = Title + " - " + ip;

            string sqlCMD = string.Empty;
            sqlCMD += " select TaskID, Status, StartTime, EndTime ";
            sqlCMD += " from h_taskresult ";
            sqlCMD += " where IP=@IP and UUID=@UUID ";
            // Rows with equal StartTime fall back to the later EndTime first.
            sqlCMD += " order by StartTime desc, EndTime desc ";
            ListDictionary DBPar = new ListDictionary { { "IP", ip }, { "UUID", MainWindow.CurrentUUID } };
            DataTable dt = API.DB.SelectDB(sqlCMD, DBPar);

            dgTaskHistory.ItemsSource = dt.DefaultView;
        }
    }
}

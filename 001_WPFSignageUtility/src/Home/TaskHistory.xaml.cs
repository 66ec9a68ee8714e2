using System.Collections.Specialized;
using System.Data;
using System.Windows;

namespace WPF_SignageUtility.Home
{
    /// <summary>
    /// Lists the h_taskresult rows of one device, newest first.
    /// </summary>
    public partial class TaskHistory : Window
    {
        public TaskHistory(string ip)
        {
            InitializeComponent();
            Title = Title + " - " + ip;

            string sqlCMD = string.Empty;
            sqlCMD += " select TaskID, Status, StartTime, EndTime ";
            sqlCMD += " from h_taskresult ";
            sqlCMD += " where IP=@IP ";
            sqlCMD += " order by StartTime desc, EndTime desc ";
            ListDictionary DBPar = new ListDictionary { { "IP", ip } };
            DataTable dt = API.DB.SelectDB(sqlCMD, DBPar);

            dgTaskHistory.ItemsSource = dt.DefaultView;
        }
    }
}

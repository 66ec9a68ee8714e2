using System.Windows;

namespace WPF_SignageUtility
{
    public partial class App : Application
    {
    }
}

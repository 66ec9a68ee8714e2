using System.Windows;

namespace WPF_WatchDog
{
    public partial class App : Application
    {
    }
}

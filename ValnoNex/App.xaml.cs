using System.Windows;

namespace ValnoNex
{
    public partial class App : Application
    {
    }
}

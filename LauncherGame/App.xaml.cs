using System.Windows;

namespace Star.Launcher
{
    public partial class App : Application
    {
    }
}

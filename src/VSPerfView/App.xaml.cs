using System.Windows;

namespace VSPerfView
{
    public partial class App : Application
    {
    }
}

using System.Windows;

namespace WpfAppComboTest
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        

    }  
}

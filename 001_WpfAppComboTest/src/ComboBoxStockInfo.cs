using System.Windows;

namespace WpfAppComboTest
{
}

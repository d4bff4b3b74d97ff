using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace C1.WPF.Input
{
	public partial class C1DropDownButton
	{
	}
}

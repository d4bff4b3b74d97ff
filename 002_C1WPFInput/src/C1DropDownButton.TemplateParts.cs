/*
 * Names the template parts that OnApplyTemplate looks up, and stores what it finds. The button and
 * popup are required; the auto-size presenter may be null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using C1.WPF.Core;


namespace C1.WPF.Input
{
	public partial class C1DropDownButton
	{
		internal const string DropDownButtonElementName = "DropDownButton";
		internal const string DropDownPopupElementName = "DropDownPopup";
		internal const string AutoSizeElementName = "AutoSize";

		internal C1ToggleButton _elementDropDownButton;
		internal Popup _elementDropDownPopup;
		internal AutoSizeContentPresenter _elementAutoSize;
	}
}

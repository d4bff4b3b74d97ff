/*
 * Converts between combo box items and their display text. ConvertToString unwraps a
 * C1ComboBoxItem to its Content, then formats it through DisplayMemberPath, the optional
 * Converter, or ToString. The from-string methods search Items for matching text, fall back to
 * Converter, and may return the text itself.
 */
using System;
using System.Windows;
using C1.WPF.Core;
using System.ComponentModel;

namespace C1.WPF.Input
{
	internal class C1ComboBoxItemConverterBridge : StringTypeConverter
	{
		private C1ComboBox _combo;

		public TypeConverter Converter { get; set; }

		internal C1ComboBoxItemConverterBridge(C1ComboBox combo)
		{
			_combo = combo;
		}

		public override object ConvertFromString(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, string text)
		{
			if (text.Length == 0)
				return null;
			object retVal = null;

			if (retVal == null)
			{
				object result = null;
				C1ComboBoxItem item;

				// The current selection is checked first with an ordinal comparison, so case
				// always matters here, unlike the search below.
				if (_combo.SelectedItem != null && String.Compare(ConvertToString(_combo.SelectedItem), text, StringComparison.Ordinal) == 0)
					result = _combo.SelectedItem;
				else
				{
					int i = -1;
					i = _combo.DoCircularSearch(x => String.Compare(x, text,
						_combo.IsTextSearchCaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase) == 0);
					if (i != -1)
						result = _combo.Items[i];
				}

				// A matched container is unwrapped to its Content, so callers get the data value
				// and not the C1ComboBoxItem.
				item = result as C1ComboBoxItem;
				if (item != null)
					retVal = item.Content;
				else
					retVal = result;
			}
			if (retVal == null && Converter != null)
				retVal = Converter.ConvertFrom(context, culture, text);

			if (retVal == null)
			{
				// With no match, the text comes back as-is in three cases: editable combos, text
				// being set, or non-editable combos with ItemStringFormat and no ItemTemplate.
				// Otherwise the result is null.
				if (_combo.IsEditable || _combo._isSettingText || (!_combo.IsEditable && _combo.ItemStringFormat != null && _combo.ItemTemplate == null))
					return text;
			}
			return retVal;
		}

		public override string ConvertToString (ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
		{
			if (value == null)
				return "";
			C1ComboBoxItem cbi = value as C1ComboBoxItem;
			if (cbi != null)
				value = cbi.Content;

			if (!string.IsNullOrEmpty(_combo.DisplayMemberPath))
			{
				object result = value.GetPropertyValue<object>(_combo.DisplayMemberPath);
				if (result != null)
					return result.ToString() ?? "";
				else
				{
					// A null display-member value shows as empty for any non-string object; a
					// string falls through to ToString.
					if (!(value is string))
						return "";
				}
			}
			else if (Converter != null)
			{
				try
				{
					return (string)Converter.ConvertTo(context, culture, value, typeof(string));
				}
				catch (NotImplementedException)
				{
				}
			}
			if (value != null)
				return value.ToString();
			return "";
		}

		/// <summary>
		/// Unlike ConvertFromString, this skips the selection check and returns the Items entry
		/// without unwrapping it.
		/// </summary>
		public object ConvertFromStringToItem(string text)
		{
			object retVal = null;
			int i = -1;
			i = _combo.DoCircularSearch(x => String.Compare(x, text,
				_combo.IsTextSearchCaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase) == 0);
			if (i != -1)
				retVal = _combo.Items[i];

			if (retVal == null && Converter != null)
				retVal = Converter.ConvertFrom(text);

			if (retVal == null)
			{
				if (_combo.IsEditable || _combo._isSettingText)
					return text;
			}

			return retVal;
		}
	}
}

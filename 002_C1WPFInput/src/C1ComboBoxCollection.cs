/*
 * Keeps a subset of the owning combo box's Items with no duplicates, because inserts that fail the
 * check below are silently dropped.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace C1.WPF.Input
{
	internal class C1ComboBoxCollection : ObservableCollection<object>
	{
		private C1ComboBox _combo;

		public C1ComboBoxCollection(C1ComboBox Combo)
		{
			_combo = Combo;
		}

		protected override void ClearItems()
		{
			lock (this)
			{
				// Removing from index 0 raises one removal notification per entry instead of a
				// single reset.
				while (this.Count > 0)
					this.RemoveAt(0);
			}
		}

		protected override void InsertItem(int index, object item)
		{
			if (_combo.Items.Contains(item) && !this.Contains(item))
			{
				base.InsertItem(index, item);
			}
		}


	}
}

/*
 * Stacks children along one axis, pairing each child by index with a LineDefinition length.
 * Pairs() builds the child/length list fresh for both layout passes, applying Reverse after the
 * pairing. MeasureOverride measures non-star children with unlimited room along the axis first,
 * then gives star children shares of the space left over. ArrangeOverride repeats that split using
 * the measured DesiredSize values and places children one after another from offset zero. Changes
 * to Orientation, Reverse or the LineDefinitions membership invalidate measure.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Linq;
using C1.Util.Licensing;

namespace C1.WPF.Core
{
	public class C1LinePanel : Panel
	{
		// Panel that positions its children in a line - like a horizontal or vertical stack panel,
		// but allows the children to have specific positions (length, in terms of rows or columns)
		// similar to that of a Grid.

		#region ** fields

		public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
			"Orientation", typeof(Orientation), typeof(C1LinePanel), new PropertyMetadata(Orientation.Horizontal, OnAnyPropertyChanged));
		public static readonly DependencyProperty ReverseProperty = DependencyProperty.Register(
			"Reverse", typeof(bool), typeof(C1LinePanel), new PropertyMetadata(false, OnAnyPropertyChanged));

		#endregion

		#region ** private class

		private class Trace
		{
			[System.Diagnostics.Conditional("DEBUG")]
			public static void Assert(bool b)
			{
				if (!b)
				{
					"".ToString();
				}
			}
		}

		/// <summary>
		/// One layout entry, rebuilt by Pairs on every measure and arrange pass.
		/// </summary>
		struct ChildLength
		{
			public UIElement Child;
			public GridLength Length;
		}

		#endregion

		#region ** object model

		public C1LinePanel()
		{
			// CollectionChanged covers adds, removes and replacements of definitions, so any
			// change in which lengths apply leads to a fresh layout.
			_lineDefinitions.CollectionChanged += (s, e) =>
			{
				InvalidateMeasure();
			};
		}

		public Orientation Orientation
		{
			get { return (Orientation)this.GetValue(OrientationProperty); }
			set { this.SetValue(OrientationProperty, value); }
		}

		public bool Reverse
		{
			get { return (bool)this.GetValue(ReverseProperty); }
			set { this.SetValue(ReverseProperty, value); }
		}

		/// <summary>
		/// Typed as Collection, but the backing ObservableCollection still raises the change events
		/// the constructor listens to.
		/// </summary>
		public Collection<LineDefinition> LineDefinitions
		{
			get { return _lineDefinitions; }
		}

		#endregion // object model

		#region ** implementation

		private ObservableCollection<LineDefinition> _lineDefinitions = new ObservableCollection<LineDefinition>();

		private static void OnAnyPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			((C1LinePanel)sender).InvalidateMeasure();
		}

		// merge child elements and column definitions into a list of pairs,
		// ensuring the two collections are the same length.
		List<ChildLength> Pairs()
		{
			var list = new List<ChildLength>();
			// Children past the end of LineDefinitions get Auto: with three children and one "2*"
			// definition the lengths are 2*, Auto, Auto.
			for (int i = 0; i < this.Children.Count; i++)
				list.Add(new ChildLength()
				{
					Child = this.Children[i],
					Length = (i < _lineDefinitions.Count) ? _lineDefinitions[i].Length : GridLength.Auto
				});
			// Reversal happens after pairing, so each definition stays with the child at its
			// original index even though that child is now laid out in another position.
			if (Reverse)
				list.Reverse();
			return list;
		}

		protected override Size MeasureOverride(Size availableSize)
		{
			var pairs = Pairs();

			// measure auto-sized children first
			double maxWidth = 0;
			double childLengths = 0;
			foreach (var pair in pairs)
			{
				var child = pair.Child;
				if (child != null)
				{
					var ln = pair.Length;
					// Pixel lengths take this branch too, so they are measured to content like
					// Auto; ln.Value is used only for star entries.
					if (!ln.IsStar)
					{
						if (this.Orientation == Orientation.Vertical)
						{
							child.Measure(new Size(availableSize.Width, double.PositiveInfinity));
							childLengths += child.DesiredSize.Height;
							maxWidth = Math.Max(maxWidth, child.DesiredSize.Width);
						}
						else
						{
							child.Measure(new Size(double.PositiveInfinity, availableSize.Height));
							childLengths += child.DesiredSize.Width;
							// maxWidth tracks the cross-axis extent, which is height when the
							// orientation is horizontal.
							maxWidth = Math.Max(maxWidth, child.DesiredSize.Height);
						}
					}
				}
			}

			// calculate total units and space available for star-sized children
			double totalUnits = 0;
			foreach (var pair in pairs)
				if (pair.Length.IsStar)
					totalUnits += pair.Length.Value;
			// Clamped at zero so star children get no space, rather than a negative size, when the
			// auto children already overflow.
			double availableStarSpace = Math.Max(0, (this.Orientation == Orientation.Vertical ? availableSize.Height : availableSize.Width) - childLengths);

			// measure star-sized children now
			double starLengths = 0;
			foreach (var pair in pairs)
			{
				var child = pair.Child;
				if (child != null)
				{
					var ln = pair.Length;
					if (ln.IsStar)
					{
						// Example: width 300, auto children 100, stars 1* and 3* give totalUnits 4
						// and sizes 50 and 150.
						double size = availableStarSpace * ln.Value / totalUnits;
						if (this.Orientation == Orientation.Vertical)
						{
							child.Measure(new Size(availableSize.Width, size));
							starLengths += child.DesiredSize.Height;
							maxWidth = Math.Max(maxWidth, child.DesiredSize.Width);
						}
						else
						{
							child.Measure(new Size(size, availableSize.Height));
							starLengths += child.DesiredSize.Width;
							maxWidth = Math.Max(maxWidth, child.DesiredSize.Height);
						}
					}
				}
			}

			// return desired size
			Size desSize = this.Orientation == Orientation.Vertical
				? new Size(maxWidth, Math.Min(availableSize.Height, childLengths + starLengths))
				: new Size(Math.Min(availableSize.Width, childLengths + starLengths), maxWidth);
			// The axis length is capped at the available size, while the cross axis reports the
			// largest child.
			return desSize;
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			var pairs = Pairs();

			// calculate space available for star-sized children
			double autoSpace = 0;
			// Repeats the auto total from the children's DesiredSize values so arrange splits the
			// final size the same way measure did.
			foreach (var pair in pairs)
				if (!pair.Length.IsStar)
				{
					var child = pair.Child;
					if (child != null)
					{
						if (this.Orientation == Orientation.Vertical)
						{
							autoSpace += child.DesiredSize.Height;
						}
						else
						{
							autoSpace += child.DesiredSize.Width;
						}
					}
				}

			// measure total units for star-sized children
			double totalUnits = 0;
			foreach (var pair in pairs)
				if (pair.Length.IsStar)
					totalUnits += pair.Length.Value;

			// arrange everything
			double availableStarSpace = Math.Max(0, (this.Orientation == Orientation.Vertical ? finalSize.Height : finalSize.Width) - autoSpace);
			double pos = 0;
			foreach (var pair in pairs)
			{
				var child = pair.Child;
				var ln = pair.Length;

				// star-sized children get the remaining space
				double size = 0;
				// A star entry with no child still gets a size, but pos only advances for real
				// children.
				if (ln.IsStar)
					size = availableStarSpace * ln.Value / totalUnits;

				// auto-sized children use their desired size
				else if (child != null)
				{
					if (this.Orientation == Orientation.Vertical)
					{
						// An auto child is trimmed to what remains before the far edge, so later
						// children cannot extend past finalSize.
						size = Math.Min(child.DesiredSize.Height, finalSize.Height - pos);
					}
					else
					{
						size = Math.Min(child.DesiredSize.Width, finalSize.Width - pos);
					}
				}

				// arrange child element
				if (child != null)
				{
					if (this.Orientation == Orientation.Vertical)
					{
						child.Arrange(new Rect(0, pos, finalSize.Width, size));
					}
					else
					{
						child.Arrange(new Rect(pos, 0, size, finalSize.Height));
					}
					pos += size;
				}
			}

			// The full final size is reported even when the children use less of it.
			return finalSize;
		}

		#endregion // implementation
	}

	public class LineDefinition
	{
		public GridLength Length { get; set; }
	}
}

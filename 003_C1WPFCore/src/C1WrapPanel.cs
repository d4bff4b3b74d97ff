using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using C1.Util.Licensing;

namespace C1.WPF.Core
{
	/// <summary>
	/// Positions child elements sequentially from left to right or top to bottom and then breaks content to the next line at the edge of
	/// the containing box. Subsequent ordering happens sequentially from top to bottom or from right to left. Inspired by
	/// the WrapPanel in SL 4.0
	/// </summary>
	public class C1WrapPanel : Panel
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="C1WrapPanel"/> class.
		/// </summary>
		public C1WrapPanel()
		{
			LicenseHelper.Validate(typeof(C1WrapPanel), this);
		}

		/// <summary>
		/// Identifies the Orientation dependency property. 
		/// </summary>
		public static readonly DependencyProperty OrientationProperty = DependencyPropertyEx.Register<C1WrapPanel, Orientation>(
			nameof(Orientation),
			Orientation.Horizontal,
			null,
			(c, o, n) => c.OnOrientationPropertyChanged(o, n));

		/// <summary>
		/// Gets or sets a value that specifies the horizontal or vertical
		/// orientation of a C1WrapPanel control. 
		/// </summary>
		public Orientation Orientation
		{
			get { return (Orientation)this.GetValue(OrientationProperty); }
			set { this.SetValue(OrientationProperty, value); }
		}

		private void OnOrientationPropertyChanged(Orientation oldValue, Orientation newValue)
		{
			if (newValue != oldValue)
				InvalidateMeasure();
		}

		/// <summary>
		/// Identifies the ItemWidth dependency property. 
		/// </summary>
		public static readonly DependencyProperty ItemWidthProperty = DependencyPropertyEx.Register<C1WrapPanel, double>(
			nameof(ItemWidth),
			double.NaN,
			null,
			(c, o, n) => c.OnItemWidthPropertyChanged(o, n));

		/// <summary>
		/// Gets or sets the width for all items that are contained
		/// within a C1WrapPanel control.
		/// </summary>
		public double ItemWidth
		{
			get { return (double)this.GetValue(ItemWidthProperty); }
			set { this.SetValue(ItemWidthProperty, value); }
		}

		private void OnItemWidthPropertyChanged(double oldValue, double newValue)
		{
			if (newValue != oldValue)
				InvalidateMeasure();
		}

		/// <summary>
		/// Identifies the ItemHeightProperty dependency property. 
		/// </summary>
		public static readonly DependencyProperty ItemHeightProperty = DependencyPropertyEx.Register<C1WrapPanel, double>(
			nameof(ItemHeight),
			double.NaN,
			null,
			(c, o, n) => c.OnItemHeightPropertyChanged(o, n));


		/// <summary>
		/// Gets or sets the height for all items that are contained
		/// within a C1WrapPanel control.
		/// </summary>
		public double ItemHeight
		{
			get { return (double)this.GetValue(ItemHeightProperty); }
			set { this.SetValue(ItemHeightProperty, value); }
		}

		private void OnItemHeightPropertyChanged(double oldValue, double newValue)
		{
			if (newValue != oldValue)
				InvalidateMeasure();
		}

		/// <summary>
		/// Identifies the BreakLine attached property.
		/// </summary>
		public static readonly DependencyProperty BreakLineProperty = DependencyProperty.RegisterAttached(
		"BreakLine", 
		typeof(BreakLine), 
		typeof(C1WrapPanel),
		new PropertyMetadata(OnBreakLinePropertyChanged));

		/// <summary>
		/// Gets a value from the BreakLine attached property.
		/// </summary>
		/// <param name="element">DependencyObject from which to retrieve the property value.</param>
		/// <returns>Property value.</returns>
		public static BreakLine GetBreakLine(DependencyObject element)
		{
			if (element == null)
				throw new ArgumentNullException("element");
			return (BreakLine)element.GetValue(C1WrapPanel.BreakLineProperty);
		}

		/// <summary>
		/// Sets the BreakLine attached property.
		/// </summary>
		/// <param name="element">DependencyObject on which to set the property value.</param>
		/// <param name="value">Property value.</param>
		public static void SetBreakLine(DependencyObject element, BreakLine value)
		{
			if (element == null)
				throw new ArgumentNullException("element");
			element.SetValue(C1WrapPanel.BreakLineProperty, value);
		}

		private static void OnBreakLinePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			FrameworkElement element = d as FrameworkElement;
			if (element != null)
			{
				C1WrapPanel parent = VisualTreeHelper.GetParent(element) as C1WrapPanel;
				if (parent != null)
				{
					if (!object.Equals(e.OldValue, e.NewValue))
					{
						parent.InvalidateMeasure();
					}
				}
			}
		}

		#region layout

		///<summary>
		/// Provides the behavior for the Measure pass of layout. 
		///</summary>
		///<returns>
		/// The required size of elements placed in the panel
		///</returns>
		///<param name="constraint">
		/// The available size that parent can give to the child. 
		/// Infinity (a special value that represents maximum possible finite size) can be specified in the grow-oriented dimension if the parent can't constrain the child in this dimension.
		/// </param>
		protected override Size MeasureOverride(Size constraint)
		{
			// U is the direction items flow along a line and V the direction lines stack; UVSize
			// maps them to width and height per Orientation.
			UVSize lineSize = new UVSize(this.Orientation);
			UVSize panelSize = new UVSize(this.Orientation);
			UVSize uvConstraint = new UVSize(this.Orientation, constraint.Width, constraint.Height);
			double itemWidth = this.ItemWidth;
			double itemHeight = this.ItemHeight;
			bool itemWidthSet = !double.IsNaN(itemWidth);
			bool itemHeightSet = !double.IsNaN(itemHeight);
			// When ItemWidth or ItemHeight is set, every child is measured at that size and its
			// slot uses it whatever the child asks for.
			Size itemSize = new Size(itemWidthSet ? itemWidth : constraint.Width, itemHeightSet ? itemHeight : constraint.Height);
			bool forceLineBreak = false;
			foreach (UIElement child in Children)
			{
				if (child != null)
				{
					child.Measure(itemSize);
					UVSize sz = new UVSize(this.Orientation, itemWidthSet ? itemWidth : child.DesiredSize.Width, itemHeightSet ? itemHeight : child.DesiredSize.Height);

					// break line if item doesn't fit in line anymore
					if (lineSize.U + sz.U > uvConstraint.U || forceLineBreak || (BreakLine)child.GetValue(C1WrapPanel.BreakLineProperty) == BreakLine.Before || (BreakLine)child.GetValue(C1WrapPanel.BreakLineProperty) == BreakLine.AfterAndBefore)
					{
						// The finished line is folded into the panel size before the new one
						// begins.
						panelSize.U = Math.Max(lineSize.U, panelSize.U);
						panelSize.V += lineSize.V;
						lineSize = sz;

						// An item longer than the whole line takes a line of its own, so the next
						// item starts fresh.
						if (sz.U > uvConstraint.U)   // Element is wider then the constraint - give it a separate line
						{
							panelSize.U = Math.Max(sz.U, panelSize.U);
							panelSize.V += sz.V;
							lineSize = new UVSize(this.Orientation);
						}
					}

					// put item to current line
					else
					{
						lineSize.U += sz.U;
						lineSize.V = Math.Max(sz.V, lineSize.V);
					}
					// The break-after flag carries over to decide whether the next child starts a
					// new line.
					forceLineBreak = (BreakLine)child.GetValue(C1WrapPanel.BreakLineProperty) == BreakLine.After || (BreakLine)child.GetValue(C1WrapPanel.BreakLineProperty) == BreakLine.AfterAndBefore;
				}
			}
			panelSize.U = Math.Max(lineSize.U, panelSize.U);
			panelSize.V += lineSize.V;
			// The last open line is added here; with no children the result is zero by zero.
			return new Size(panelSize.Width, panelSize.Height);
		}

		///<summary>
		///Arranges and positions the content of a <see cref="Panel"/> object. This method is called by the parent <see cref="Panel"/> object.
		///</summary>
		///<returns>
		/// The actual size that is used after the element is arranged in layout.
		/// </returns>
		///<param name="finalSize">
		/// The final area within the parent that this object should use to arrange itself and its children.
		/// </param>
		protected override Size ArrangeOverride(Size finalSize)
		{
			int firstInLine = 0;
			double itemWidth = this.ItemWidth;
			double itemHeight = this.ItemHeight;
			double accumulatedV = 0.0;
			double itemU = this.Orientation == Orientation.Horizontal ? itemWidth : itemHeight;
			UVSize lineSize = new UVSize(this.Orientation);
			UVSize panelSize = new UVSize(this.Orientation, finalSize.Width, finalSize.Height);
			bool itemWidthSet = !double.IsNaN(itemWidth);
			bool itemHeightSet = !double.IsNaN(itemHeight);
			bool useItemU = this.Orientation == Orientation.Horizontal ? itemWidthSet : itemHeightSet;
			bool forceLineBreak = false;

			int counter = 0;
			foreach (UIElement child in Children)
			{
				// Collapsed children take no slot here but are still counted, so indexes match
				// Children for ArrangeLine.
				if (child != null && child.Visibility != Visibility.Collapsed)
				{
					UVSize sz = new UVSize(this.Orientation,
						itemWidthSet ? itemWidth : child.DesiredSize.Width,
						itemHeightSet ? itemHeight : child.DesiredSize.Height);

					// next line if item doesn't fit anymore
					if (lineSize.U + sz.U > panelSize.U || forceLineBreak || (BreakLine)child.GetValue(C1WrapPanel.BreakLineProperty) == BreakLine.Before || (BreakLine)child.GetValue(C1WrapPanel.BreakLineProperty) == BreakLine.AfterAndBefore)
					{
						// The line ending before this child covers indexes firstInLine up to
						// counter, exclusive.
						ArrangeLine(accumulatedV, lineSize.V, firstInLine, counter, useItemU, itemU);
						accumulatedV += lineSize.V;
						lineSize = sz;
						firstInLine = counter;
						if (sz.U > panelSize.U) // Element is wider then the constraint - give it a separate line				
						{
							// The oversized child is arranged alone, and the next line starts
							// after it; counter itself moves only with the loop.
							ArrangeLine(accumulatedV, sz.V, counter, counter + 1, useItemU, itemU);
							accumulatedV += sz.V;
							lineSize = new UVSize(this.Orientation);
							firstInLine = counter + 1;
						}
					}

					// put item to current line
					else
					{
						lineSize.U += sz.U;
						lineSize.V = Math.Max(sz.V, lineSize.V);
					}
					forceLineBreak = (BreakLine)child.GetValue(C1WrapPanel.BreakLineProperty) == BreakLine.After || (BreakLine)child.GetValue(C1WrapPanel.BreakLineProperty) == BreakLine.AfterAndBefore;
				}
				counter++;
			}

			// Arranges whatever is in the last open line.
			if (firstInLine < Children.Count)
			{
				ArrangeLine(accumulatedV, lineSize.V, firstInLine, Children.Count, useItemU, itemU);
			}

			return finalSize;
		}

		/// <summary>
		/// Places children start to end-1 one after another along U at offset v, each given the
		/// full line thickness lineV.
		/// </summary>
		private void ArrangeLine(double v, double lineV, int start, int end, bool useItemU, double itemU)
		{
			double u = 0.0;
			bool isHorizontal = (this.Orientation == Orientation.Horizontal);
			UIElementCollection children = this.Children;
			for (int i = start; i < end; i++)
			{
				UIElement child = children[i];
				if (child != null)
				{
					if (child.Visibility != Visibility.Collapsed)
					{
						UVSize sz = new UVSize(this.Orientation, child.DesiredSize.Width, child.DesiredSize.Height);
						// With a fixed item size along U each slot uses it, otherwise the child's
						// desired length.
						double layoutSlotU = (useItemU ? itemU : sz.U);
						child.Arrange(new Rect(isHorizontal ? u : v, isHorizontal ? v : u, isHorizontal ? layoutSlotU : lineV, isHorizontal ? lineV : layoutSlotU));
						u += layoutSlotU;
					}
				}
			}
		}
		#endregion layout
	}

	/// <summary>
	/// Lets one layout routine serve both orientations: for Horizontal U is width and V height, for
	/// Vertical the reverse.
	/// </summary>
	internal struct UVSize
	{
		internal UVSize(Orientation orientation)
		{
			U = V = 0d;
			_orientation = orientation;
		}

		internal UVSize(Orientation orientation, Size size)
			: this(orientation, size.Width, size.Height)
		{}

		internal UVSize(Orientation orientation, double width, double height)
		{
			// Fields are zeroed first because a struct constructor must assign all fields before
			// the property setters run.
			U = V = 0d;
			_orientation = orientation;
			Width = width;
			Height = height;
		}

		internal double Width
		{
			get { return _orientation == Orientation.Horizontal ? U : V; }
			set { if (_orientation == Orientation.Horizontal) U = value; else V = value; }
		}

		internal double Height
		{
			get { return _orientation == Orientation.Horizontal ? V : U; }
			set { if (_orientation == Orientation.Horizontal) V = value; else U = value; }
		}

		internal double U;
		internal double V;
		private Orientation _orientation;
	}

}

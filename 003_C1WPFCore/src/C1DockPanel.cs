using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using C1.Util.Licensing;

namespace C1.WPF.Core
{
	/// <summary>
	/// Represents a panel that positions its child controls along one of its sides and
	/// optionally uses the remaining space to show another control.
	/// </summary>
	public class C1DockPanel : Panel
	{
		/// <summary>
		/// Identifies the LastChildFill dependency property.
		/// </summary>
		public static readonly DependencyProperty LastChildFillProperty = DependencyPropertyEx.Register<C1DockPanel, bool>(
			nameof(LastChildFill),
			true,
			null,
			(c, o, n) => c.OnLastChildFillPropertyChanged(o, n));

		/// <summary>
		/// Identifies the Dock attached property.
		/// </summary>
		public static readonly DependencyProperty DockProperty = DependencyProperty.RegisterAttached(
			"Dock",
			typeof(Dock),
			typeof(C1DockPanel),
			new PropertyMetadata(OnDockPropertyChanged));

		/// <summary>
		/// Initializes a new instance of the <see cref="C1DockPanel"/> class.
		/// </summary>
		public C1DockPanel()
		{
			LicenseHelper.Validate(typeof(C1DockPanel), this);
		}

		private Dock GetDock(UIElement element)
		{
			// An unset attached property reads as its default, so this null check is a fallback
			// only.
			object value = element.GetValue(C1DockPanel.DockProperty);
			if (value == null)
				return Dock.Left;
			return (Dock)value;
		}

		/// <summary>
		/// Provides the behavior for the Measure pass of layout. 
		/// </summary>
		/// <param name="availableSize">
		/// The available size that was given by the parent layout system.
		/// </param>
		/// <returns>
		/// The desired size of this element in layout.
		/// </returns>
		protected override Size MeasureOverride(Size availableSize)
		{
			// Width and height are tracked separately because a side-docked child adds to used
			// width but its height only matters with what is already docked above or below it.
			double totalHeight = 0, totalWidth = 0, usedWidth = 0, usedHeight = 0;
			for (int i = 0; i < Children.Count; i++)
			{
				UIElement element = Children[i];

				if (element != null)
				{
					// Each child is measured in what earlier children left over, clamped at zero,
					// e.g. 300 wide minus 120 used by a Left child leaves 180.
					Size deflatedConstraint = new Size(Math.Max(0, availableSize.Width - usedWidth),
					   												 Math.Max(0, availableSize.Height - usedHeight));
					element.Measure(deflatedConstraint);
					Size childDesiredSize = element.DesiredSize;
					switch (GetDock(element))
					{
						case Dock.Left:
						case Dock.Right:
							// A Left or Right child sits beside the earlier Top or Bottom
							// children, so its height counts on top of usedHeight.
							totalHeight = Math.Max(totalHeight, usedHeight + childDesiredSize.Height);
							usedWidth += childDesiredSize.Width;
							break;
						case Dock.Top:
						case Dock.Bottom:
							totalWidth = Math.Max(totalWidth, usedWidth + childDesiredSize.Width);
							usedHeight += childDesiredSize.Height;
							break;
					}
				}
			}
			// Docked widths and heights may exceed any single side's total, so the larger of the
			// two sums wins.
			totalWidth = Math.Max(totalWidth, usedWidth);
			totalHeight = Math.Max(totalHeight, usedHeight);
			return new Size(totalWidth, totalHeight);
		}

		/// <summary>
		/// Provides the behavior for the Arrange pass of layout.
		/// </summary>
		/// <param name="finalSize">
		/// The final area within the parent that this object should use to arrange itself and its children.
		/// </param>
		/// <returns>
		/// The actual size that is used after the element is arranged in layout.
		/// </returns>
		protected override Size ArrangeOverride(Size finalSize)
		{
			int iChildCount = Children.Count;
			// With LastChildFill the last child is never given a docked slot and keeps the whole
			// remaining rectangle.
			int iMaxChildIndex = iChildCount - (LastChildFill ? 1 : 0);
			double lastArrangeTargetLeft = 0, lastArrangeTargetTop = 0;
			double lastTotalArrangeWidth = 0, lastTotalArrangeHeight = 0;
			for (int i = 0; i < iChildCount; i++)
			{
				UIElement element = Children[i];
				if (element != null)
				{
					Size childDesiredSize = element.DesiredSize;
					// The default rect is the space not yet taken by any side; the switch below
					// trims it for a docked child.
					Rect childRect = new Rect(lastArrangeTargetLeft, lastArrangeTargetTop,
					  														  Math.Max(0.0, finalSize.Width - (lastArrangeTargetLeft + lastTotalArrangeWidth)),
					  														  Math.Max(0.0, finalSize.Height - (lastArrangeTargetTop + lastTotalArrangeHeight)));
					// Children past iMaxChildIndex keep the full leftover rect; a null last child
					// still counts, so fill then goes to nobody.
					if (i < iMaxChildIndex)
					{
						switch (GetDock(element))
						{
							case Dock.Left:
								lastArrangeTargetLeft += childDesiredSize.Width;
								childRect.Width = childDesiredSize.Width;
								break;
							case Dock.Top:
								lastArrangeTargetTop += childDesiredSize.Height;
								childRect.Height = childDesiredSize.Height;
								break;
							case Dock.Right:
								lastTotalArrangeWidth += childDesiredSize.Width;
								// Right children stack inward from the right edge, e.g. two
								// children 50 wide land at X = width-50 and width-100, clamped at
								// zero.
								childRect.X = Math.Max(0.0, finalSize.Width - lastTotalArrangeWidth);
								childRect.Width = childDesiredSize.Width;
								break;
							case Dock.Bottom:
								lastTotalArrangeHeight += childDesiredSize.Height;
								childRect.Y = Math.Max(0.0, finalSize.Height - lastTotalArrangeHeight);
								childRect.Height = childDesiredSize.Height;
								break;
						}
					}
					element.Arrange(childRect);
				}
			}
			return finalSize;
		}

		private void OnLastChildFillPropertyChanged(bool oldValue, bool newValue)
		{
			if (newValue != oldValue)
				InvalidateMeasure();
		}

		/// <summary>
		/// Gets a value indicating whether the last child should fill the remaining space.
		/// </summary>
		public bool LastChildFill
		{
			get { return (bool)this.GetValue(LastChildFillProperty); }
			set { this.SetValue(LastChildFillProperty, value); }
		}

		/// <summary>
		/// Gets a value from the Dock attached property.
		/// </summary>
		/// <param name="element">DependencyObject from which to retrieve the property value.</param>
		/// <returns>Property value.</returns>
		public static Dock GetDock(DependencyObject element)
		{
			if (element == null)
				throw new ArgumentNullException("element");
			return (Dock)element.GetValue(C1DockPanel.DockProperty);
		}

		/// <summary>
		/// Sets the Dock attached property.
		/// </summary>
		/// <param name="element">DependencyObject on which to set the property value.</param>
		/// <param name="value">Property value.</param>
		public static void SetDock(DependencyObject element, Dock value)
		{
			if (element == null)
				throw new ArgumentNullException("element");
			element.SetValue(C1DockPanel.DockProperty, value);
		}

		/// <summary>
		/// Only a direct visual child of a C1DockPanel triggers a new layout, and only when the
		/// value really changed.
		/// </summary>
		private static void OnDockPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			FrameworkElement element = d as FrameworkElement;
			if (element != null)
			{
				C1DockPanel parent = VisualTreeHelper.GetParent(element) as C1DockPanel;
				if (parent != null)
				{
					if (!object.Equals(e.OldValue, e.NewValue))
					{
						parent.InvalidateMeasure();
					}
				}
			}
		}
	}
}

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace C1.WPF.Core
{
    /// <summary>
    /// Shows a canvas over the adorned element, sized to it; C1DragDropManager draws its drag
    /// markers on that canvas. Dispose lets the canvas go, so it can be shown by another adorner.
    /// </summary>
    internal class UIElementAdorner : Adorner, IDisposable
    {
        private Canvas _child;

        public UIElementAdorner(UIElement adornedElement, Canvas child)
            : base(adornedElement)
        {
            _child = child;
            AddVisualChild(_child);
        }

        protected override int VisualChildrenCount => _child == null ? 0 : 1;

        protected override Visual GetVisualChild(int index)
        {
            if (_child == null || index != 0)
                throw new ArgumentOutOfRangeException(nameof(index));
            return _child;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            _child?.Measure(constraint);
            return AdornedElement.RenderSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            _child?.Arrange(new Rect(finalSize));
            return finalSize;
        }

        public void Dispose()
        {
            if (_child != null)
            {
                RemoveVisualChild(_child);
                _child = null;
            }
        }
    }
}

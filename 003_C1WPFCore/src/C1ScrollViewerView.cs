using System;

namespace C1.WPF.Core
{
    /// <summary>
    /// Provides data for the <see cref="C1ScrollViewer.ViewChanging"/> event.
    /// </summary>
    public class C1ScrollViewerViewChangingEventArgs : EventArgs
    {
        internal C1ScrollViewerViewChangingEventArgs(C1ScrollViewerView nextView)
        {
            NextView = nextView;
        }

        /// <summary>
        /// The next view.
        /// </summary>
        public C1ScrollViewerView NextView { get; private set; }
    }

    /// <summary>
    /// Provides data for the <see cref="C1ScrollViewer.ViewChanged"/> event.
    /// </summary>
    public class C1ScrollViewerViewChangedEventArgs : EventArgs
    {
        internal C1ScrollViewerViewChangedEventArgs()
        {
        }
    }

    /// <summary>
    /// Provides data for the <see cref="C1ScrollViewer.SizeChanged"/> event.
    /// </summary>
    public class C1ScrollViewerSizeChangedEventArgs : EventArgs
    {
        internal C1ScrollViewerSizeChangedEventArgs()
        {
        }
    }

    /// <summary>
    /// Represents a layout of the view in the <see cref="C1ScrollViewer"/>.
    /// </summary>
    public class C1ScrollViewerView
    {
        internal C1ScrollViewerView(double horizontalOffset, double verticalOffset, double zoomFactor)
        {
            HorizontalOffset = horizontalOffset;
            VerticalOffset = verticalOffset;
            ZoomFactor = zoomFactor;
        }

        /// <summary>
        /// The horizontal scroll offset.
        /// </summary>
        public double HorizontalOffset { get; private set; }

        /// <summary>
        /// The vertical scroll offset.
        /// </summary>
        public double VerticalOffset { get; private set; }

        /// <summary>
        /// The zoom factor.
        /// </summary>
        public double ZoomFactor { get; private set; }

        /// <summary>
        /// Compares equivalence between 2 objects.
        /// </summary>
        /// <param name="view1">The first view to compare.</param>
        /// <param name="view2">The second view to compare.</param>
        public static bool operator ==(C1ScrollViewerView view1, C1ScrollViewerView view2)
        {
            // Cast to object so this null test compares references and does not call this operator
            // again.
            if ((object)view1 == null)
            {
                return (object)view2 == null;
            }

            return view1.Equals(view2);
        }

        /// <summary>
        /// Compares equivalence between 2 objects.
        /// </summary>
        /// <param name="view1">The first view to compare.</param>
        /// <param name="view2">The second view to compare.</param>
        public static bool operator !=(C1ScrollViewerView view1, C1ScrollViewerView view2)
        {
            return !(view1 == view2);
        }

        /// <see cref="M:System.Object.GetHashCode"/>
        public override int GetHashCode()
        {
            // Combines the same three fields that Equals compares, so equal views always get equal
            // hash codes.
            return HorizontalOffset.GetHashCode() ^ VerticalOffset.GetHashCode() ^ ZoomFactor.GetHashCode();
        }

        /// <see cref="M:System.Object.Equals(Object)"/>
        public override bool Equals(object obj)
        {
            var view = obj as C1ScrollViewerView;

            // This uses the overloaded ==, whose reference check on the first operand stops the
            // two operators from calling each other forever.
            if (view == null)
            {
                return false;
            }

            // Exact double comparison: a view holding NaN is never equal even to itself, and
            // offsets that differ only by rounding count as different views.
            return HorizontalOffset == view.HorizontalOffset && VerticalOffset == view.VerticalOffset && ZoomFactor == view.ZoomFactor;
        }
    }
}

using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using C1.WPF.Core;
using Anchor = C1.WPF.Core.Anchor;

namespace C1.WPF.Input
{
    /// <summary>
    /// Helper class to locate <see cref="Popup"/> related to another element. 
    /// Based on native WPF Popup <see href="https://referencesource.microsoft.com/#PresentationFramework/src/Framework/System/Windows/Controls/Primitives/Popup.cs,c23c77b6bdd8a7e8"/>
    /// </summary>
    /// <seealso cref="Popup"/> 
    public static class PopupUtil
    {
        /// <summary>
        /// Position the <see cref="Popup"/>
        /// </summary>
        /// <param name="popup">The popup</param>
        /// <param name="popupAnchor">Anchor of the popup (relative to popup)</param>
        /// <param name="element">The element which will be identified to position the popup related to it</param>
        /// <param name="elementAnchor">Anchor of the <paramref name="element"/> (relative to element)</param>
        public static void Position(Popup popup, Anchor popupAnchor, FrameworkElement element, Anchor elementAnchor)
        {
            // The computed point already includes the menu-drop-alignment and root-visual
            // adjustments, so it can be assigned to the offsets directly.
            var point = TestPosition(popup, popupAnchor, element, elementAnchor);
            Position(popup, point);
        }

        /// <summary>
        /// Position the <see cref="Popup"/>
        /// </summary>
        /// <param name="popup">The popup to be positioned</param>
        /// <param name="point">Position of the popup, <see cref="double.NaN"/> if leaves this value unchanged</param>
        public static void Position(Popup popup, Point point)
        {
            // A NaN coordinate leaves that offset as it was, so callers can move the popup along
            // one axis only.
            popup.HorizontalOffset = !double.IsNaN(point.X) ? point.X : popup.HorizontalOffset;
            popup.VerticalOffset = !double.IsNaN(point.Y) ? point.Y : popup.VerticalOffset;
        }

        /// <summary>
        /// Calculate <see cref="Popup"/> position based on anchor
        /// </summary>
        /// <param name="positionElement">The element which should be placed near another element, <c>null</c> indicates the anchor relative to popup container itself</param>
        /// <param name="positionAnchor">Position of the anchor in <paramref name="positionElement"/></param>
        /// <param name="element">The element which will be identified to position the popup related to it</param>
        /// <param name="elementAnchor">Anchor of the <paramref name="element"/></param>
        /// <param name="elementOffset">Mouse position/ custom position of the element</param>
        /// <param name="overlapHorizontal">Overlap in horizontal direction</param>
        /// <param name="overlapVertical">Overlap in vertical direction</param>
        /// <param name="flowDir">The direction that text and other user interface (UI) elements with the evaluated property set flow</param>
        public static Point TestPosition(FrameworkElement positionElement, Anchor positionAnchor, FrameworkElement element, Anchor elementAnchor,
            Point elementOffset, double overlapHorizontal, double overlapVertical, FlowDirection flowDir)
        {
            try
            {
                // Shifts the reference point by the chosen corner of the element, minus the
                // overlap. For example, a 100x20 element with BottomRight and overlap 0 moves the
                // point by (100, 20).
                AnchorOffset(element.ActualSize(), ref elementOffset, elementAnchor, overlapHorizontal, overlapVertical, flowDir);

                // With no positioning element the popup's own anchor contributes no shift, so its
                // top-left corner lands on the element anchor.
                var offsetPos = new Point();
                if (positionElement != null)
                    AnchorOffset(positionElement.ActualSize(), ref offsetPos, positionAnchor, overlapHorizontal, overlapVertical, flowDir);

                // The popup origin is the element anchor point minus the popup's own anchor
                // offset.
                var newPos = new Point(elementOffset.X - offsetPos.X, elementOffset.Y - offsetPos.Y);
                // When menus drop right-aligned, the horizontal result is mirrored around the
                // element.
                if (SystemParameters.MenuDropAlignment)
                {
                    if (elementAnchor == Anchor.BottomLeft || elementAnchor == Anchor.TopLeft)
                    {
                        // Left anchors are pushed right by the element width.
                        newPos.X += element.ActualSize().Width;
                    }
                    else if (elementAnchor == Anchor.BottomRight || elementAnchor == Anchor.TopRight)
                    {
                        // Right anchors are reflected about elementOffset.X and then pulled left
                        // by the width. For example, with elementOffset.X 100, newPos.X 60 and
                        // width 30, the result is 100 + 100 - 60 - 30 = 110.
                        newPos.X = (elementOffset.X + elementOffset.X - newPos.X) - element.ActualSize().Width;
                    }
                }

                // This is the element's own origin in root coordinates. Subtracting it turns
                // newPos into a local offset, which is then mapped back through the element's full
                // transform.
                var modifiedTargetPoint = GetPosition(element, default(Point));
                var fixedOffsets = new Point(newPos.X - modifiedTargetPoint.X, newPos.Y - modifiedTargetPoint.Y);
                return GetPosition(element, fixedOffsets);

            }
            catch (Exception)
            {
                // Any failure, such as an element with no root visual, yields the origin instead
                // of throwing to the caller.
                return default(Point);
            }
        }

        /// <summary>
        /// Get the position of the <paramref name="point"/> of <paramref name="element"/> relative to root visual
        /// </summary>
        public static Point GetPosition(UIElement element, Point point)
        {
            var relative = element.C1TransformToVisual(element.C1GetRootVisual());
            return relative.Transform(point);
        }

        /// <summary>
        /// Calculate <see cref="Popup"/> position based on anchor
        /// </summary>
        /// <param name="positionElement">The element which should be placed near another element, <c>null</c> indicates the anchor relative to popup container itself</param>
        /// <param name="positionAnchor">Position of the anchor in <paramref name="positionElement"/></param>
        /// <param name="element">The element which will be identified to position the popup related to it</param>
        /// <param name="elementAnchor">Anchor of the <paramref name="element"/></param>
        /// <param name="elementOffset">Mouse position/ custom position of the element</param>
        /// <param name="overlapHorizontal">Overlap in horizontal direction</param>
        /// <param name="overlapVertical">Overlap in vertical direction</param>
        public static Point TestPosition(FrameworkElement positionElement, Anchor positionAnchor, FrameworkElement element, Anchor elementAnchor,
            Point elementOffset, double overlapHorizontal, double overlapVertical)
        {
            // This overload ignores flow direction, so Center anchors always shift to the right.
            return TestPosition(positionElement, positionAnchor, element, elementAnchor, elementOffset, overlapHorizontal, overlapVertical, FlowDirection.LeftToRight);
        }

        /// <summary>
        /// Calculate position of the <see cref="Popup"/> relative to an element
        /// </summary>
        /// <param name="popup">The <see cref="Popup"/></param>
        /// <param name="popupAnchor">The anchor point of the popup</param>
        /// <param name="element">The element which will be identified to position the popup related to it</param>
        /// <param name="elementAnchor">The anchor point of the element</param>
        /// <param name="overlapHorizontal">Overlap in horizontal direction</param>
        /// <param name="overlapVertical">Overlap in vertical direction</param>
        public static Point TestPosition(Popup popup, Anchor popupAnchor, FrameworkElement element, Anchor elementAnchor, double overlapHorizontal, double overlapVertical)
        {
            // A popup whose child is not a FrameworkElement passes null, so the popup's own anchor
            // offset is skipped.
            return TestPosition(popup.Child as FrameworkElement, popupAnchor, element, elementAnchor, overlapHorizontal, overlapVertical);
        }

        /// <summary>
        /// Calculate position of the <see cref="Popup"/> relative to an element
        /// </summary>
        /// <param name="popup">The <see cref="Popup"/></param>
        /// <param name="popupAnchor">The anchor point of the popup</param>
        /// <param name="element">The element which will be identified to position the popup related to it</param>
        /// <param name="elementAnchor">The anchor point of the element</param>
        public static Point TestPosition(Popup popup, Anchor popupAnchor, FrameworkElement element, Anchor elementAnchor)
        {
            return TestPosition(popup, popupAnchor, element, elementAnchor, 0, 0);
        }

        /// <summary>
        /// Calculate <see cref="Popup"/> position based on anchor
        /// </summary>
        /// <param name="positionElement">The element which should be placed near another element, <c>null</c> indicates the anchor relative to popup container itself</param>
        /// <param name="positionAnchor">Position of the anchor in <paramref name="positionElement"/></param>
        /// <param name="element">The element which will be identified to position the popup related to it</param>
        /// <param name="elementAnchor">Anchor of the <paramref name="element"/></param>
        /// <param name="overlapHorizontal">Overlap in horizontal direction</param>
        /// <param name="overlapVertical">Overlap in vertical direction</param>
        public static Point TestPosition(FrameworkElement positionElement, Anchor positionAnchor, FrameworkElement element, Anchor elementAnchor, double overlapHorizontal, double overlapVertical)
        {
            try
            {
                var partRoot = element.C1GetRootVisual();

                // The element's top-left corner in root coordinates is used as the reference for
                // the element anchor.
                var touchPoint = element.C1TransformToVisual(partRoot).Transform(new Point());
                return TestPosition(positionElement, positionAnchor, element, elementAnchor, touchPoint, overlapHorizontal, overlapVertical);
            }
            catch (Exception)
            {
                // Any failure yields the origin, the same as in the full overload.
                return default(Point);
            }
        }

        /// <summary>
        /// Adds to the point in place. TopLeft adds nothing, and overlaps apply only to right and
        /// bottom edges, never to Center.
        /// </summary>
        private static void AnchorOffset(Size elementSize, ref Point p, Anchor anchor, double overlapHorizontal, double overlapVertical, FlowDirection flowDir)
        {
            // Right align
            if (anchor == Anchor.TopRight || anchor == Anchor.BottomRight)
            {
                double w = elementSize.Width - overlapHorizontal;
                p.X += w;
            }

            // Bottom
            if (anchor == Anchor.BottomLeft || anchor == Anchor.BottomRight)
            {
                p.Y += (elementSize.Height - overlapVertical);
            }

            // Center
            if (anchor == Anchor.Center)
            {
                var w = elementSize.Width / 2;
                // In right-to-left flow the half width is subtracted because the x axis runs the
                // other way.
                p.X = flowDir == FlowDirection.LeftToRight ? p.X + w : p.X - w;
                p.Y += (elementSize.Height / 2);
            }
        }
    }
}

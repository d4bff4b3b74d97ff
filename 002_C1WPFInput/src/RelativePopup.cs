/*
 * Keeps a WPF Popup placed next to a target element by trying a caller-supplied list of anchor
 * pairs in priority order and taking the first pair whose position fits inside the root window, or
 * the last pair when none fits. The constructor sets the popup to relative placement and hooks
 * Opened and Closed. While the popup is open, size changes of the root or of the popup child
 * re-run UpdateLocation, and moves of a hosting Window ask the popup to refresh. UpdateLocation
 * gets a root-space point from PopupUtil.TestPosition and mirrors it for right-to-left layout.
 * When the target's transform to the root can be inverted, it maps that point back into the
 * target's own space before setting the offsets.
 */
using C1.WPF.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using C1.WPF.Input;
using Anchor = C1.WPF.Core.Anchor;

namespace C1.WPF.Input
{
    internal class RelativePopup
    {
        /// <summary>
        /// Root visual of the target, captured once in the constructor; its size drives the border
        /// check, and when it is a Window its moves refresh the popup.
        /// </summary>
        FrameworkElement _root;
        Popup _popup;
        FrameworkElement _relativeTo;
        /// <summary>
        /// Called again on every UpdateLocation, so the list may change between calls; list order
        /// is priority, and an empty list throws InvalidOperationException.
        /// </summary>
        Func<List<AnchorMatching>> _getLocations;
        Func<Point> _getPosition;
        /// <summary>
        /// Root-space point that TestPosition anchors against, and that is later subtracted to turn
        /// the result into offsets from PlacementTarget; defaults to the target's top-left in root
        /// coordinates.
        /// </summary>
        Func<Point> _getReferencePosition;

        /// <summary>
        /// On by default, so an anchor pair that puts the popup outside the window gives way to the
        /// next one.
        /// </summary>
        private bool CheckBorders { get; set; } = true;

        /// <summary>
        /// Subtracted from the width or height for right and bottom anchors in PopupUtil, so
        /// positive values pull the popup back over the target.
        /// </summary>
        double _overlapHorizontal;
        double _overlapVertical;
        bool _ignoreFlowDirection;
        /// <summary>
        /// When set, ConstrainPopupChild clears the child's MaxWidth and MaxHeight instead of
        /// computing limits.
        /// </summary>
        internal bool _dontConstrain;

        /// <summary>
        /// True when any element returned by relativeTo.GetParents(true) has a Popup as its Parent.
        /// </summary>
        private bool _hasPopupParent;

        /// <summary>
        /// These overloads use zero overlap and pass false for autoClose, so the popup stays open
        /// when the target is hidden; the shorter ones also ignore flow direction.
        /// </summary>
        public RelativePopup(
            FrameworkElement relativeTo, Func<List<AnchorMatching>> getLocations, Func<Point> getPosition, Func<Point> getReferencePosition, Popup popup)
            : this(relativeTo, getLocations, getPosition, getReferencePosition, popup, 0, 0, false, true)
        {

        }

        public RelativePopup(
            FrameworkElement relativeTo,
            Func<List<AnchorMatching>> getLocations,
            Popup popup)
            : this(relativeTo, getLocations, null, null, popup, 0, 0, false, true)
        {
        }

        public RelativePopup(
            FrameworkElement relativeTo,
            Func<List<AnchorMatching>> getLocations,
            Popup popup,
            bool ignoreFlowDirection)
            : this(relativeTo, getLocations, null, null, popup, 0, 0, false, ignoreFlowDirection)
        {
        }

        public RelativePopup(
            FrameworkElement relativeTo,
            Func<List<AnchorMatching>> getLocations,
            Func<Point> getPosition,
            Func<Point> getReferencePosition,
            Popup popup,
            bool ignoreFlowDirection)
            : this(relativeTo, getLocations, getPosition, getReferencePosition, popup, 0, 0, false, ignoreFlowDirection)
        {
        }

        /// <summary>
        /// The constructor overwrites this initializer with its autoClose argument, so the value
        /// always comes from the overload used.
        /// </summary>
        private bool _closeWhenRelativeNotVisible = true;
        public RelativePopup(
            FrameworkElement relativeTo,
            Func<List<AnchorMatching>> getLocations,
            Func<Point> getPosition,
            Func<Point> getReferencePosition,
            Popup popup,
            double overlapHorizontal,
            double overlapVertical,
            bool autoClose,
            bool ignoreFlowDirection)
        {
            if (relativeTo == null) { throw new ArgumentNullException("relativeTo"); }
            if (popup == null) { throw new ArgumentNullException("child/popup"); }
            if (getLocations == null) { throw new ArgumentNullException("getLocations", "Should provide a function to get the locations to try."); }

            _popup = popup;
            // The cast requires the target's root visual to be a FrameworkElement; the root is not
            // looked up again if the target later moves to another tree.
            _root = (FrameworkElement)relativeTo.C1GetRootVisual();

            _hasPopupParent = relativeTo.GetParents(true).Where(p => p.Parent is Popup).Any();

            // With Relative placement the offsets are measured from PlacementTarget's top-left,
            // which is why UpdateLocation subtracts the reference position.
            _popup.Placement = PlacementMode.Relative;
            _popup.PlacementTarget = relativeTo;
            _popup.PopupAnimation = PopupAnimation.Slide;

            _relativeTo = relativeTo;
            _getLocations = getLocations;
            _getPosition = getPosition ?? GetPosition;
            _getReferencePosition = getReferencePosition ?? GetReferencePosition;

            _ignoreFlowDirection = ignoreFlowDirection;

            _overlapHorizontal = overlapHorizontal;
            _overlapVertical = overlapVertical;
            // Subscriptions exist only while the popup is open; placement runs after Opened, when
            // IsOpen is already true, so UpdateLocation does not return early.
            _popup.Opened += (s, a) =>
            {
                AttachEvents();
                UpdateLocation();
            };

            _popup.Closed += (s, a) =>
            {
                DetachEvents();
            };

            _closeWhenRelativeNotVisible = autoClose;
        }

        void OnRelativeSizeChanged(object sender, EventArgs e)
        {
            UpdateLocation();
        }

        /// <summary>
        /// Only asks the popup to reapply its current offsets; the anchor choice is not
        /// re-evaluated.
        /// </summary>
        void OnWindowLocationChanged(object sender, EventArgs e)
        {
            _popup.UpdatePosition();
        }

        /// <summary>
        /// Assumes el has at least one visual child and that the first child is a FrameworkElement.
        /// </summary>
        internal static FrameworkElement GetWindowSizeElement(FrameworkElement el)
        {
            // Get size of entire window: This is trick since the TransparentWindow is sized to its contents which wraps the popup content
            el = (FrameworkElement)VisualTreeHelper.GetChild(el, 0);
            return el;
        }

        /// <summary>
        /// Pass force to place a popup that is not open yet; otherwise a closed popup is left as it
        /// is.
        /// </summary>
        internal void UpdateLocation(bool force = false)
        {
            if (!force && !_popup.IsOpen)
            {
                return;
            }

            if (_popup.Child is FrameworkElement)
            {
                var child = _popup.Child as FrameworkElement;

                var flowDir = _popup.FlowDirection;
                var effectiveFlowDirection = _ignoreFlowDirection ? FlowDirection.LeftToRight : flowDir;

                // DesiredSize reflects the child's last measure, so the border check uses the size
                // from the most recent layout pass.
                Size childSize = child.DesiredSize;
                Size windowSize = GetWindowSizeElement(_root).ActualSize();

                // Close popup if relative control is hidden (collapsed)
                if (!IsOnScreen(_relativeTo) && _closeWhenRelativeNotVisible)
                {
                    // Closing raises Closed, which detaches the size and location handlers.
                    _popup.IsOpen = false;
                    return;
                }

                var anchors = _getLocations();

                if (anchors.Count == 0)
                {
                    throw new InvalidOperationException(string.Format("Function {0} should provide at least one preferred location", _getLocations.ToString()));
                }

                // Try each location
                Point loc = new Point();
                // Example: anchors [A, B, C]; if A is out of borders and B fits, the loop stops
                // with i at 2 and loc from B; if all three fail, loc and matching come from C.
                int i = 0;
                bool outOfBorders = false;

                AnchorMatching matching = new AnchorMatching();
                do
                {
                    matching = anchors[i];
                    loc = PopupUtil.TestPosition(child, matching.MoveableElementAnchor, _relativeTo, matching.FixedElementAnchor,
                        _getReferencePosition(), _overlapHorizontal, _overlapVertical, effectiveFlowDirection);

                    outOfBorders = CheckBorders && OutOfBorders(loc, childSize, windowSize, effectiveFlowDirection);
                    i++;
                }
                while (outOfBorders && i < anchors.Count);

                // The reference delegate is called again here, so it should return the same point
                // as the one it returned inside the loop.
                var reference = _getReferencePosition();
                // The root-space points before any mirroring, for the mapping below.
                Point rootLoc = loc, rootReference = reference;

                if (effectiveFlowDirection == FlowDirection.RightToLeft)
                {
                    reference.X *= -1;
                    loc.X *= -1;
                }

                _popup.RenderTransform = new TranslateTransform { X = -reference.X, Y = -reference.Y };
                // Example, left-to-right: loc (300, 150) and reference (100, 120) give offsets
                // (200, 30) from the target.
                _popup.HorizontalOffset = loc.X - reference.X;
                _popup.VerticalOffset = loc.Y - reference.Y;

                // When the element is transformed, the root-space result is mapped back into the
                // element's space and overrides the offsets set just above; it is mirrored after
                // the mapping, not before. A non-invertible transform keeps the root-space offsets.
                if (_relativeTo.C1TransformToVisual(_relativeTo.C1GetRootVisual()) is Transform relToRootTransform &&
                    relToRootTransform.Inverse != null &&
                    relToRootTransform.Inverse.TryTransform(rootLoc, out Point loc2) &&
                    relToRootTransform.Inverse.TryTransform(rootReference, out Point ref2))
                {
                    if (effectiveFlowDirection == FlowDirection.RightToLeft)
                    {
                        loc2.X *= -1;
                        ref2.X *= -1;
                    }

                    _popup.HorizontalOffset = loc2.X - ref2.X;
                    _popup.VerticalOffset = loc2.Y - ref2.Y;
                }

                // Makes the popup recompute its screen position even when the offsets kept their
                // old values.
                _popup.UpdatePosition();
            }
        }

        /// <summary>
        /// Sets MaxWidth and MaxHeight to the largest room available across all anchor pairs.
        /// Example: window width 800, target at x 100 and 200 wide, fixed TopRight gives x1 300; a
        /// moveable TopLeft allows 500, Center allows 2 × min(300, 500) = 600, and a right anchor
        /// allows 300; size_x ends at 600.
        /// </summary>
        private void ConstrainPopupChild()
        {
            if (!(_popup.Child is FrameworkElement child))
            {
                return;
            }

            if (_dontConstrain)
            {
                child.ClearValue(FrameworkElement.MaxWidthProperty);
                child.ClearValue(FrameworkElement.MaxHeightProperty);
                return;
            }

            var anchors = _getLocations();
            if (anchors.Count == 0)
            {
                throw new InvalidOperationException(string.Format("Function {0} should provide at least one preferred location", _getLocations.ToString()));
            }

            // Starting point of the room calculations: the target's (0, 0) transformed by
            // C1TransformToVisual(null), then compared against the window size element.
            var relative_origin = _relativeTo.C1TransformToVisual(null).Transform(new Point(0, 0));
            double size_x = 0.0;
            double size_y = 0.0;
            VerticalAlignment vAlignment = VerticalAlignment.Top;

            foreach (var matching in anchors)
            {
                double x1 = relative_origin.X;

                if (matching.FixedElementAnchor == Anchor.Center)
                {
                    x1 += _relativeTo.ActualWidth * 0.5;
                }
                else if (matching.FixedElementAnchor == Anchor.TopRight || matching.FixedElementAnchor == Anchor.BottomRight)
                {
                    x1 += _relativeTo.ActualWidth;
                }

                var x2 = x1;

                if (matching.MoveableElementAnchor == Anchor.Center)
                {
                    x2 = 2.0 * Math.Min(x1, GetWindowSizeElement(_root).ActualWidth - x1);
                }
                else if (matching.MoveableElementAnchor == Anchor.BottomLeft || matching.MoveableElementAnchor == Anchor.TopLeft)
                {
                    x2 = GetWindowSizeElement(_root).ActualWidth - x1;
                }

                size_x = Math.Max(size_x, x2);

                double y1 = relative_origin.Y;

                if (matching.FixedElementAnchor == Anchor.Center)
                {
                    y1 += _relativeTo.ActualHeight * 0.5;
                }
                else if (matching.FixedElementAnchor == Anchor.BottomLeft || matching.FixedElementAnchor == Anchor.BottomRight)
                {
                    y1 += _relativeTo.ActualHeight;
                }

                // Top anchors make the popup grow downward, so the room is below y1 and content
                // aligns to Top; bottom anchors grow upward into y1 and keep Bottom.
                var v_alignment = VerticalAlignment.Bottom;
                var y2 = y1;

                if (matching.MoveableElementAnchor == Anchor.Center)
                {
                    y2 = 2.0 * Math.Min(y1, GetWindowSizeElement(_root).ActualHeight - y1);
                }
                else if (matching.MoveableElementAnchor == Anchor.TopLeft || matching.MoveableElementAnchor == Anchor.TopRight)
                {
                    y2 = GetWindowSizeElement(_root).ActualHeight - y1;
                    v_alignment = VerticalAlignment.Top;
                }

                // The comparison is strict, so when two pairs give equal height the earlier pair's
                // alignment is kept.
                if (size_y < y2)
                {
                    size_y = y2;
                    vAlignment = v_alignment;
                }
            }

            child.MaxWidth = size_x;
            child.MaxHeight = size_y;

            // The content's VerticalAlignment follows the pair that gave the largest height.
            if (child is AutoSizeContentPresenter presenter && presenter.Content is FrameworkElement fe)
            {
                fe.VerticalAlignment = vAlignment;
            }
        }

        /// <summary>
        /// Default for the position delegate: the popup's own top-left in root coordinates.
        /// </summary>
        private Point GetPosition()
        {
            return PopupUtil.GetPosition(_popup, new Point());
        }

        private Point GetReferencePosition()
        {
            return PopupUtil.GetPosition(_relativeTo, new Point());
        }

        /// <summary>
        /// Must mirror DetachEvents; the Window LocationChanged hook is added only when the root is
        /// a Window and the app is not browser-hosted.
        /// </summary>
        private void AttachEvents()
        {
            _root.SizeChanged += OnRelativeSizeChanged;

            if (_popup.Child is FrameworkElement child)
            {
                child.SizeChanged += OnRelativeSizeChanged;
            }

            if (!BrowserInteropHelper.IsBrowserHosted && _root is Window parent)
            {
                parent.LocationChanged += this.OnWindowLocationChanged;
            }
        }

        private void DetachEvents()
        {
            _root.SizeChanged -= OnRelativeSizeChanged;

            if (_popup.Child is FrameworkElement child)
            {
                child.SizeChanged -= OnRelativeSizeChanged;
            }

            if (!BrowserInteropHelper.IsBrowserHosted && _root is Window parent)
            {
                parent.LocationChanged -= OnWindowLocationChanged;
            }
        }

        /// <summary>
        /// When the popup extends rightward from location (left-to-right without right-aligned
        /// menus, or right-to-left with them), X must stay in [0, width − size.Width]; otherwise it
        /// extends leftward and needs X − size.Width ≥ 0 and X ≤ width. Example: window 800×600,
        /// popup 200×100 at (650, 50) left-to-right gives 850 &gt; 800, so it is out.
        /// </summary>
        private bool OutOfBorders(Point location, Size size, Size borderSize, FlowDirection flowDir)
        {
            if (flowDir == FlowDirection.LeftToRight && !SystemParameters.MenuDropAlignment
                || flowDir == FlowDirection.RightToLeft && SystemParameters.MenuDropAlignment)
            {
                return location.X < 0 || location.Y < 0 || location.X + size.Width > borderSize.Width || location.Y + size.Height > borderSize.Height;
            }

            return location.X - size.Width < 0 || location.Y < 0 || location.X > borderSize.Width || location.Y + size.Height > borderSize.Height;
        }

        /// <summary>
        /// True only when the clip rectangle starts at or before (0, 0) and covers the element's
        /// full ActualWidth and ActualHeight; a partly clipped element counts as not on screen.
        /// </summary>
        private bool IsOnScreen(FrameworkElement element)
        {
            var view = element.GetAccumulatedClip(null);
            return view.Top <= 0 && view.Left <= 0 && view.Bottom >= element.ActualHeight && view.Right >= element.ActualWidth;
        }
    }
}

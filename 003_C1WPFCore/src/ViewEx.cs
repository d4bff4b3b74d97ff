/*
 * Extension methods over WPF FrameworkElement, Control and Panel that read and set hit testing,
 * opacity, visibility, clipping, brushes, fonts, margins and layout, mostly by forwarding to a
 * single WPF property or call. The render transform helpers use GetTransform to find a scale,
 * translate or rotate transform, either the RenderTransform itself or the first match inside a
 * TransformGroup. When no such transform is present, getters return identity values (scale 1,
 * offset 0, angle 0) and setters do nothing. Tree walking is built from Children, which reads a
 * panel's children, a decorator's child or the visual tree, and from GetParent, which climbs the
 * visual tree. GetChildren and GetParents build on those two and yield results lazily, one element
 * at a time.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace C1.WPF.Core
{
    public static partial class ViewEx
    {
        /// <summary>
        /// Interaction is mapped onto hit testing: an element with IsHitTestVisible false, together
        /// with its subtree, is not found by mouse hit testing.
        /// </summary>
        internal static bool IsUserInteractionEnabled(this FrameworkElement view)
        {
            return view.IsHitTestVisible;
        }

        internal static void SetUserInteractionEnabled(this FrameworkElement view, bool userInteractionEnabled)
        {
            view.IsHitTestVisible = userInteractionEnabled;
        }

        internal static double GetAlpha(this FrameworkElement view)
        {
            return view.Opacity;
        }

        internal static void SetAlpha(this FrameworkElement view, double alpha)
        {
            view.Opacity = alpha;
        }

        /// <summary>
        /// Only Visible counts as visible, so Hidden and Collapsed both give false.
        /// </summary>
        internal static bool IsVisible(this FrameworkElement view)
        {
            return view.Visibility == Visibility.Visible;
        }

        /// <summary>
        /// False maps to Collapsed rather than Hidden, so the element also gives up its layout
        /// space.
        /// </summary>
        internal static void SetVisible(this FrameworkElement view, bool visible)
        {
            view.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        internal static void SetClipToBounds(this FrameworkElement view, bool clipToBounds)
        {
            view.ClipToBounds = clipToBounds;
        }

        /// <summary>
        /// A non-null rect reuses the current RectangleGeometry clip and only changes its Rect; it
        /// creates a new geometry when there is no clip or when the clip is some other geometry.
        /// Null removes any clip.
        /// </summary>
        internal static void SetClipToRect(this FrameworkElement view, Rect? rect)
        {
            if (rect != null)
            {
                // The as cast gives null for any other geometry type, which sends it down the path
                // that replaces the clip.
                var geo = view.Clip as RectangleGeometry;
                if (geo == null)
                {
                    view.Clip = geo = new RectangleGeometry();
                }
                geo.Rect = rect.Value;
            }
            else
            {
                view.Clip = null;
            }
        }

        internal static void SetBackground(this Control view, Brush color)
        {
            view.Background = color;
        }

        /// <summary>
        /// A null brush clears the local value instead of storing null, so Foreground falls back to
        /// an inherited or styled value.
        /// </summary>
        internal static void SetForeground(this Control view, Brush color)
        {
            if (color == null)
            {
                view.ClearValue(Control.ForegroundProperty);
            }
            else
            {
                view.Foreground = color;
            }
        }

        internal static bool Focus(this Control view)
        {
            return view.Focus();
        }

        internal static void SetMargin(this FrameworkElement view, double uniformLength)
        {
            SetMargin(view, ThicknessEx.Create(uniformLength));
        }

        internal static void SetMargin(this FrameworkElement view, Thickness thickness)
        {
            view.Margin = thickness;
        }

        internal static Thickness GetMargin(this FrameworkElement view)
        {
            return view.Margin;
        }

        /// <summary>
        /// Only Control has a Padding property, so for any other FrameworkElement the call does
        /// nothing.
        /// </summary>
        internal static void SetPadding(this FrameworkElement view, Thickness thickness)
        {
            if (view is Control control)
            {
                control.Padding = thickness;
            }
        }

        internal static void SetAlignments(this FrameworkElement view, HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment)
        {
            view.HorizontalAlignment = horizontalAlignment;
            view.VerticalAlignment = verticalAlignment;
        }

        /// <summary>
        /// Only the parts of the font that carry a value are applied. A size that fails
        /// DoubleEx.IsFinite, or a family that is null, empty or whitespace, leaves the control's
        /// current value in place, while weight and style are always written.
        /// </summary>
        internal static void SetFont(this Control view, C1Font font)
        {
            if (DoubleEx.IsFinite(font.FontSize))
            {
                view.FontSize = font.FontSize;
            }
            if (!string.IsNullOrWhiteSpace(font.FontFamily))
            {
                // A new FontFamily is built from the name on every call, even when the name has
                // not changed.
                view.FontFamily = new FontFamily(font.FontFamily);
            }
            view.FontWeight = font.FontWeight;
            view.FontStyle = font.FontStyle;
        }

        internal static bool IsRTL(this Control view)
        {
            return view.FlowDirection == FlowDirection.RightToLeft;
        }

        /// <summary>
        /// Gives the transform itself when it is a T, else the first T among the children of a
        /// transform group, or null.
        /// </summary>
        internal static T GetTransform<T>(this Transform transform) where T : Transform
        {
            // For example, a group holding a RotateTransform followed by a ScaleTransform yields
            // the ScaleTransform when T is ScaleTransform. Nested groups are not searched, and a
            // null transform falls through both casts to null.
            return transform as T ?? (transform as TransformGroup)?.Children.OfType<T>().FirstOrDefault();
        }

        internal static double GetRenderScaleX(this FrameworkElement elem)
        {
            // 1 is the neutral scale, returned when RenderTransform holds no ScaleTransform.
            return elem.RenderTransform.GetTransform<ScaleTransform>()?.ScaleX ?? 1;
        }

        internal static double GetRenderScaleY(this FrameworkElement elem)
        {
            return elem.RenderTransform.GetTransform<ScaleTransform>()?.ScaleY ?? 1;
        }

        /// <summary>
        /// Only an existing ScaleTransform is updated; none is created, so without one the call has
        /// no effect. The same holds for the other scale setters.
        /// </summary>
        internal static void SetRenderScaleX(this FrameworkElement elem, double scaleX)
        {
            var tr = elem.RenderTransform.GetTransform<ScaleTransform>();
            if (tr != null)
            {
                tr.ScaleX = scaleX;
            }
        }

        internal static void SetRenderScaleY(this FrameworkElement elem, double scaleY)
        {
            var tr = elem.RenderTransform.GetTransform<ScaleTransform>();
            if (tr != null)
            {
                tr.ScaleY = scaleY;
            }
        }

        internal static void SetRenderScale(this FrameworkElement elem, double uniformScale)
        {
            SetRenderScale(elem, uniformScale, uniformScale);
        }

        /// <summary>
        /// Both axes are written to the same found transform, so a uniform call such as
        /// SetRenderScale(elem, 2) sets ScaleX and ScaleY to 2.
        /// </summary>
        internal static void SetRenderScale(this FrameworkElement elem, double scaleX, double scaleY)
        {
            var tr = elem.RenderTransform.GetTransform<ScaleTransform>();
            if (tr != null)
            {
                tr.ScaleX = scaleX;
                tr.ScaleY = scaleY;
            }
        }

        /// <summary>
        /// 0 is the neutral offset, returned when no TranslateTransform is found.
        /// </summary>
        internal static double GetRenderTranslateX(this FrameworkElement elem)
        {
            return elem.RenderTransform.GetTransform<TranslateTransform>()?.X ?? 0;
        }

        internal static double GetRenderTranslateY(this FrameworkElement elem)
        {
            return elem.RenderTransform.GetTransform<TranslateTransform>()?.Y ?? 0;
        }

        /// <summary>
        /// Has no effect unless RenderTransform already holds a TranslateTransform, as is also true
        /// for the other translate setters.
        /// </summary>
        internal static void SetRenderTranslateX(this FrameworkElement elem, double translateX)
        {
            var tr = elem.RenderTransform.GetTransform<TranslateTransform>();
            if (tr != null)
            {
                tr.X = translateX;
            }
        }

        internal static void SetRenderTranslateY(this FrameworkElement elem, double translateY)
        {
            var tr = elem.RenderTransform.GetTransform<TranslateTransform>();
            if (tr != null)
            {
                tr.Y = translateY;
            }
        }

        internal static void SetRenderTranslate(this FrameworkElement elem, double translateX, double translateY)
        {
            var tr = elem.RenderTransform.GetTransform<TranslateTransform>();
            if (tr != null)
            {
                tr.X = translateX;
                tr.Y = translateY;
            }
        }

        /// <summary>
        /// Returns the RotateTransform angle in degrees, or 0 when there is none.
        /// </summary>
        internal static double GetRenderRotation(this FrameworkElement elem)
        {
            return elem.RenderTransform.GetTransform<RotateTransform>()?.Angle ?? 0;
        }

        /// <summary>
        /// Has no effect unless a RotateTransform is already present.
        /// </summary>
        internal static void SetRenderRotation(this FrameworkElement elem, double angle)
        {
            var tr = elem.RenderTransform.GetTransform<RotateTransform>();
            if (tr != null)
            {
                tr.Angle = angle;
            }
        }

        internal static double GetActualWidth(this FrameworkElement view)
        {
            return view.ActualWidth;
        }

        internal static double GetActualHeight(this FrameworkElement view)
        {
            return view.ActualHeight;
        }

        internal static void InvalidateMeasure(this FrameworkElement view)
        {
            view.InvalidateMeasure();
        }

        internal static void InvalidateArrange(this FrameworkElement view)
        {
            view.InvalidateArrange();
        }

        internal static void UpdateLayout(this FrameworkElement view)
        {
            view.UpdateLayout();
        }

        internal static void InvalidateDrawing(this FrameworkElement view)
        {
            view.InvalidateVisual();
        }

        /// <summary>
        /// Runs a measure pass against availableSize before reading DesiredSize; GetDesiredSize, by
        /// contrast, only returns the result of the last measure.
        /// </summary>
        internal static Size GetMeasureSize(this FrameworkElement view, Size availableSize)
        {
            view.Measure(availableSize);
            return view.DesiredSize;
        }

        internal static Size GetDesiredSize(this FrameworkElement view)
        {
            return view.DesiredSize;
        }

        internal static void Arrange(this FrameworkElement view, Rect rect)
        {
            view.Arrange(rect);
        }

        /// <summary>
        /// Positions the element through fixed Width and Height plus the Canvas attached properties
        /// instead of calling Arrange, so the position only takes effect when the parent is a
        /// Canvas. Afterwards the size is a fixed local value, not a layout result.
        /// </summary>
        internal static void ArrangeInCanvas(this FrameworkElement view, Rect rect)
        {
            view.Width = rect.Width;
            view.Height = rect.Height;
            Canvas.SetLeft(view, rect.Left);
            Canvas.SetTop(view, rect.Top);
        }

        /// <summary>
        /// The int cast truncates toward zero, so 2.9 becomes 2 and -1.5 becomes -1.
        /// </summary>
        internal static void SetZIndex(this FrameworkElement view, float zIndex)
        {
            Panel.SetZIndex(view, (int)zIndex);
        }

        /// <summary>
        /// Depth-first pre-order traversal: each child is yielded before its own descendants. A
        /// null view yields nothing.
        /// </summary>
        internal static IEnumerable<FrameworkElement> GetChildren(this FrameworkElement view, bool includeSelf = true, bool recursive = true)
        {
            if (view == null)
                yield break;
            if (includeSelf)
                yield return view;
            foreach (var child in view.Children())
            {
                // Entries from Children can be null and are yielded as they are; the recursive
                // call on a null child then yields nothing.
                yield return child;
                if (!recursive)
                    continue; // not recursive
                // includeSelf is false here because the child itself has already been yielded just
                // above.
                foreach (var c in GetChildren(child, false))
                {
                    yield return c;
                }
            }
        }

        /// <summary>
        /// Yields only the ancestors, nearest first, without elem itself.
        /// </summary>
        public static IEnumerable<FrameworkElement> GetAllParents(this FrameworkElement elem)
        {
            return elem.GetParents(false);
        }

        internal static IEnumerable<FrameworkElement> GetParents(this FrameworkElement elem, bool includeSelf = true)
        {
            if (elem == null)
                yield break;

            if (includeSelf)
            {
                yield return elem;
            }

            var current = elem; 
            // The walk ends at the root, and also at the first visual ancestor that is not a
            // FrameworkElement, because GetParent returns null in both cases.
            while ((current = current.GetParent()) != null)
            {
                yield return current;
            }
        }

        /// <summary>
        /// Follows the visual parent, not the logical parent. A visual parent that is not a
        /// FrameworkElement gives null.
        /// </summary>
        internal static FrameworkElement GetParent(this FrameworkElement current)
        {
            return VisualTreeHelper.GetParent(current) as FrameworkElement;
        }

        /// <summary>
        /// Visuals that are not FrameworkElements are yielded as null rather than skipped, so the
        /// number of items still matches the number of children.
        /// </summary>
        internal static IEnumerable<FrameworkElement> Children(this FrameworkElement view)
        {
            if (view is Panel panel)
            {
                foreach (var child in panel.Children)
                {
                    yield return child as FrameworkElement;
                }
                yield break;
            }
            // A decorator with a null Child skips this branch and falls through to the visual-tree
            // loop.
            if (view is Decorator decorator && decorator.Child != null)
            {
                yield return decorator.Child as FrameworkElement;
                yield break;
            }
            // For other elements, such as templated controls, the children come from the visual
            // tree, which usually means the template root.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(view); i++)
            {
                var child = VisualTreeHelper.GetChild(view, i);
                yield return child as FrameworkElement;
            }
        }

        internal static void AddChild(this Panel view, FrameworkElement child)
        {
            view.Children.Add(child);
        }

        internal static void InsertChild(this Panel view, int index, FrameworkElement child)
        {
            view.Children.Insert(index, child);
        }

        internal static void RemoveChild(this Panel view, FrameworkElement child)
        {
            view.Children.Remove(child);
        }

        /// <summary>
        /// Returns -1 when child is not in the panel, as IList.IndexOf does.
        /// </summary>
        internal static int GetChildIndex<T>(this Panel view, T child) where T : FrameworkElement
        {
            return view.Children.IndexOf(child);
        }

        internal static void ClearChildren(this Panel view)
        {
            view.Children.Clear();
        }

        /// <summary>
        /// Returns the element's top-left corner in the coordinates of the application's main
        /// window. It assumes a current Application with a MainWindow in the same visual tree;
        /// otherwise TransformToVisual cannot relate the two.
        /// </summary>
        internal static Point GetPosition(this FrameworkElement view)
        {
            return view.TransformToVisual(Application.Current.MainWindow).Transform(new Point(0,0));
        }

        /// <summary>
        /// The point is in this element's coordinates. The result is null when nothing is hit or
        /// the visual hit is not a FrameworkElement.
        /// </summary>
        internal static FrameworkElement HitTest(this FrameworkElement view, Point point, double zoomScale = 1)
        {
            return VisualTreeHelper.HitTest(view, point)?.VisualHit as FrameworkElement;
        }

        /// <summary>
        /// True when WPF reports design mode for this element, as happens while it is hosted in a
        /// visual designer.
        /// </summary>
        internal static bool IsDesignTime(this FrameworkElement view)
        {
            return DesignerProperties.GetIsInDesignMode(view);
        }
    }
}

/*
 * Extension helpers for FrameworkElement covering focus lookup, IME binding, tree walks, clipping,
 * detaching, invalidation, direct style application and deferred tooltips. GetParentsPopup builds
 * the parent chain, stepping across open popups into the tree that hosts them. GetAccumulatedClip
 * walks that chain and intersects each element's clips, using C1TransformToVisual and
 * C1GetRootVisual from UIElementEx to put them in one coordinate space. The other helpers stand
 * alone and hold no shared state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using SmartAssembly.Attributes;

namespace C1.WPF.Core
{
    [DoNotObfuscateType]
    internal static class FrameworkElementEx
    {
        /// <summary>
        /// Finds the focus scope containing relativeToElement and returns its focused element;
        /// returns null for a null argument, for no scope, or when the focused element is not a
        /// FrameworkElement.
        /// </summary>
        internal static FrameworkElement C1GetLogicalFocusedElement(this FrameworkElement relativeToElement)
        {
            if (relativeToElement == null)
                return null;
            DependencyObject focusScope = FocusManager.GetFocusScope(relativeToElement);
            if (focusScope == null)
                return null;

            return FocusManager.GetFocusedElement(focusScope) as FrameworkElement;
        }

        internal static void BindInputMethodProperties(this FrameworkElement element, FrameworkElement source)
        {
            // Binds element's IME enabled flag and preferred IME state to the same properties on
            // source, so element follows source's input-method settings.
            Binding binding = new Binding();
            binding.Source = source;
            binding.Path = new PropertyPath(InputMethod.IsInputMethodEnabledProperty);
            element.SetBinding(InputMethod.IsInputMethodEnabledProperty, binding);

            binding = new Binding();
            binding.Source = source;
            binding.Path = new PropertyPath(InputMethod.PreferredImeStateProperty);
            element.SetBinding(InputMethod.PreferredImeStateProperty, binding);
        }

        // Return this element and all parent elements within a popup.
        internal static List<FrameworkElement> GetParentsPopup(this FrameworkElement current)
        {
            // The chain starts with the element itself and ends with the topmost element reached.
            var parentChain = new List<FrameworkElement>();
            while (current != null)
            {
                parentChain.Add(current);
                FrameworkElement parent = VisualTreeHelper.GetParent(current) as FrameworkElement;
                if (parent != null)
                    current = parent;
                else
                {
                    // When the visual chain ends at a popup's root, the walk goes on from the
                    // popup's logical parent, but only while the popup is open; a closed popup
                    // ends the chain. A null popup parent ends the loop through the while
                    // condition.
                    Popup popup = current.Parent as Popup;
                    if (popup != null && popup.IsOpen)
                        current = (FrameworkElement)popup.Parent;
                    else
                        break;
                }
            }

            return parentChain;
        }

        internal static Size ActualSize(this FrameworkElement element)
        {
            return new Size(element.ActualWidth, element.ActualHeight);
        }

        // Not VisualTreeHelper specific as it works with logical pareants as well
        internal static Rect GetAccumulatedClip(this FrameworkElement element, Point location, Predicate<FrameworkElement> clipParentRenderSize = null)
        {
            // The clip starts as the root visual's full bounds and only shrinks as each clip found
            // up the chain is intersected into it.
            FrameworkElement rootVisual = element.C1GetRootVisual() as FrameworkElement;
            Rect accumClip = new Rect(0, 0, rootVisual.ActualWidth, rootVisual.ActualHeight);

            // Shifts clip into root space by local, then intersects it with accumClip. Right and
            // bottom are computed before X and Y change, and size is clamped at 0 so disjoint
            // rects give an empty size. Example: accum (0,0,100,100), clip (0,0,50,50) at local
            // (80,10) gives (80,10,20,50).
            Action<Rect, Point> accumulateClip = (Rect clip, Point local) =>
            {
                clip.X += local.X;
                clip.Y += local.Y;
                var right = Math.Min(accumClip.Right, clip.Right);
                var bottom = Math.Min(accumClip.Bottom, clip.Bottom);
                accumClip.X = Math.Max(accumClip.X, clip.X);
                accumClip.Y = Math.Max(accumClip.Y, clip.Y);
                accumClip.Width = Math.Max(right - accumClip.X, 0);
                accumClip.Height = Math.Max(bottom - accumClip.Y, 0);
            }; 

             List<FrameworkElement> parentChain = element.GetParentsPopup();
             foreach (FrameworkElement el in parentChain)
            {
                // Position of el's origin relative to the last element in the chain, which serves
                // as the common coordinate space for all clips.
                Point local = el.C1TransformToVisual(parentChain.Last()).Transform(new Point(0, 0));
                // Each element can narrow the result three ways: its explicit Clip, the layout
                // clip its parent set during arrange, and its own render size.
                if (el.Clip != null)
                    accumulateClip(el.Clip.Bounds, local);

                Geometry layoutClip = LayoutInformation.GetLayoutClip(el);
                if (layoutClip != null)
                    accumulateClip(layoutClip.Bounds, local);

                // A null predicate clips to every element's render size; otherwise only elements
                // the predicate accepts are clipped this way.
                if (clipParentRenderSize == null || clipParentRenderSize(el))
                    accumulateClip(new Rect(0, 0, el.RenderSize.Width, el.RenderSize.Height), local);
            }

             // Moves the origin into the element's coordinates by subtracting location; the width
             // and height terms reduce to accumClip.Width and accumClip.Height.
             return new Rect(
                 accumClip.X - location.X,
                 accumClip.Y - location.Y,
                 accumClip.Width + accumClip.X - location.X - (accumClip.X - location.X),
                 accumClip.Height + accumClip.Y - location.Y - (accumClip.Y - location.Y)
             );
        }

        internal static Rect GetAccumulatedClip(this FrameworkElement element, Predicate<FrameworkElement> clipParentRenderSize = null)
        {
            Point location = new Point();

            try
            {
                // The element's origin in root coordinates, which the overload above subtracts so
                // that the returned clip is relative to the element.
                location = element.C1TransformToVisual(element.C1GetRootVisual()).Transform(new Point(0, 0));
            }
            catch (ArgumentException)
            {
                // If computing the location throws ArgumentException, an empty Rect at (0,0) is
                // returned instead.
                return new Rect();
            }

            return element.GetAccumulatedClip(location, clipParentRenderSize);
        }

        internal static bool IsInVisualTree(this FrameworkElement elem)
        {
            // Climbs to the topmost FrameworkElement, using the logical parent when one exists and
            // the visual parent otherwise. The climb stops when the next parent is null or is not
            // a FrameworkElement.
            FrameworkElement parent = elem, prev = null;

            while ((prev = (parent.Parent ?? VisualTreeHelper.GetParent(parent)) as FrameworkElement) != null)
            {
                parent = prev;
            }

            // True only when that top element is a Window or a Windows Forms interop host.
            return parent is Window || IsWinFormsHost(parent);
        }

        private static bool IsWinFormsHost(FrameworkElement elem)
        {
            UIElement child = elem;
            AdornerDecorator adorned = elem as AdornerDecorator;
            if (adorned != null)
            {
                child = adorned.Child;
            }
            // Compares by type name, so no reference to the Windows Forms integration assembly is
            // needed; an AdornerDecorator root is checked through its child.
            return child.GetType().FullName == "System.Windows.Forms.Integration.AvalonAdapter";
        }

        internal static void RemoveFromParent(this FrameworkElement elem)
        {
            // A null element, or one with no visual parent, is left as it is.
            if (elem == null) return;

            DependencyObject parent = VisualTreeHelper.GetParent(elem);
            if (parent == null) return;

            // Each supported parent type uses its own way to detach the child: Panels and
            // ItemsControls remove it, content holders and Popup clear it, and a Border gets a new
            // empty Border as its child. Any other parent type throws.
            if (parent is Panel)
            {
                (parent as Panel).Children.Remove(elem);
            }
            else if (parent is ContentControl)
            {
                (parent as ContentControl).Content = null;
            }
            else if (parent is ContentPresenter)
            {
                (parent as ContentPresenter).Content = null;
            }
            else if (parent is ItemsControl)
            {
                (parent as ItemsControl).Items.Remove(elem);
            }
            else if (parent is Border)
            {
                (parent as Border).Child = new Border();
            }
            else if (parent is Popup)
            {
                (parent as Popup).Child = null;
            }
            else
            {
                // Unsupported parent types throw; the message names the visual parent.
                throw new ArgumentException(string.Format("Cannot remove an element from a {0}", parent.GetType().Name));
            }
        }

        internal static void InvalidateVisualTree(this FrameworkElement target)
        {
            // Marks target for a new measure pass, then recurses into every visual child; children
            // that are not FrameworkElements are skipped along with their subtrees.
            target.InvalidateMeasure();

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(target); ++i)
            {
                var child = VisualTreeHelper.GetChild(target, i) as FrameworkElement;
                if (child != null)
                    child.InvalidateVisualTree();
            }
        }

        // invalidates children starting from 'from' and up to the specified target element
        internal static void InvalidateVisualTree(this FrameworkElement target, FrameworkElement from)
        {
            // Invalidates measure on each element ViewEx.GetParents yields for 'from' and stops
            // right after target; if target never appears, every yielded element is invalidated.
            foreach (FrameworkElement p in ViewEx.GetParents(from, true))
            {
                UIElement element = p;
                element.InvalidateMeasure();

                if (element == target)
                    return;
            }
        }

        internal static void ApplyStyle(this FrameworkElement element, Style style)
        {
            // Copies each plain Setter as a local value on element; triggers, BasedOn setters and
            // non-Setter entries such as EventSetter are not applied.
            foreach (Setter s in style.Setters.OfType<Setter>())
            {
                object value = s.Value;
                // A DoubleCollection is copied into a new instance, so element does not get the
                // same collection object the style holds.
                if (s.Value is DoubleCollection)
                {
                    DoubleCollection collection = new DoubleCollection();
                    foreach (var v in s.Value as DoubleCollection)
                        collection.Add(v);
                    value = collection;
                }

                element.SetValue(s.Property, value);
            }
        }


        internal static void SetToolTip(this FrameworkElement fe, object tooltip)
        {
            // Runs on every Loaded event and sets the tooltip only outside design time and only if
            // none is set, so a tooltip assigned another way is kept.
            fe.Loaded += (s, e) =>
            {
                if (!ViewEx.IsDesignTime(fe) && ToolTipService.GetToolTip(fe) == null)
                    ToolTipService.SetToolTip(fe, tooltip);
            };
        }
    }
}

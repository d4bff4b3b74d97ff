using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using SmartAssembly.Attributes;

namespace C1.WPF.Core
{
    [DoNotObfuscateType]
    internal static class UIElementEx
    {
        public static GeneralTransform C1TransformToVisual(this UIElement element, UIElement visual)
        {
            try
            {
                if (visual == null)
                {
                    // With no target, the topmost UIElement of the element's own visual tree is
                    // used, without crossing popups.
                    visual = GetParents(element, true, false).Where((DependencyObject e) => { return e is UIElement; }).LastOrDefault() as UIElement;
                }

                if (visual == null)
                {
                    // Any failure, including no target, gives an identity transform rather than an
                    // exception.
                    return new MatrixTransform { Matrix = Matrix.Identity };
                }

                IList<Visual> parentChainOfTransformSource;
                IList<Transform> nonStandardTransforms;
                bool visualIsAncestor = GetTransformChain(element, new[] { visual }, out parentChainOfTransformSource, out nonStandardTransforms);

                IList<Visual> parentChainOfTransformTarget = null;
                IList<Transform> opposingNonStandardTransforms = null;
                int parentChainLength;
                if (visualIsAncestor)
                {
                    parentChainLength = parentChainOfTransformSource.Count;
                }
                else
                {
                    // When the target is not an ancestor, its own chain is walked until it meets
                    // the source chain; with no common ancestor the transform is identity.
                    if (!GetTransformChain(visual, parentChainOfTransformSource, out parentChainOfTransformTarget, out opposingNonStandardTransforms))
                    {
                        return Transform.Identity;
                    }

                    // Source chain is cut at the common ancestor, the last element of the target
                    // chain.
                    parentChainLength = parentChainOfTransformSource.IndexOf(parentChainOfTransformTarget[parentChainOfTransformTarget.Count - 1]) + 1;
                }


                // Process first ancestor chain
                TransformGroup transformGroup = new TransformGroup();
                ProcessTransformChain(transformGroup, parentChainOfTransformSource, nonStandardTransforms, parentChainLength);

                // If transformation target was not an ancestor of transformation source, the above transformation tells
                // us how to get to the common ancestor. We still need to find out how to get to the transformation target.
                // To do this, we invert the transformation of the (discovered) second ancestor chain and include it in 
                // our transformation group. This works, because (AB)^-1 = B^-1 x A^-1.
                if (!visualIsAncestor)
                {
                    TransformCollection firstParentGroupChildren = transformGroup.Children;
                    var childrenCount = firstParentGroupChildren.Count;

                    ProcessTransformChain(transformGroup, parentChainOfTransformTarget, opposingNonStandardTransforms, parentChainOfTransformTarget.Count);

                    // Only the transforms added for the target chain are inverted; the earlier
                    // entries stay as they are.
                    for (int childIndex = childrenCount; childIndex < firstParentGroupChildren.Count; ++childIndex)
                    {
                        firstParentGroupChildren[childIndex] = (Transform)firstParentGroupChildren[childIndex].Inverse;
                    }
                }

                // A single transform is returned bare to avoid a one-child group.
                if (transformGroup.Children.Count == 1)
                {
                    return transformGroup.Children[0];
                }

                return transformGroup;
            }
            catch
            {
                return new MatrixTransform { Matrix = Matrix.Identity };
            }
        }

        /// <summary>
        /// Returns whether this element is an ancestor of the descendant element.
        /// In contrast to MSSL implementation this one is popup aware, e.g. 
        /// welement is direct child of visual, visual is ancestor of welement, originating
        /// from a popup, and vice versa.
        /// </summary>
        internal static bool IsAncestorOfPopupAware(this UIElement ancestor, DependencyObject descendant)
        {
            while (true)
            {
                if (descendant == null)
                {
                    return false;
                }

                // Crossing a popup from its root to the popup itself lets elements in a popup
                // count as descendants of the popup's owner.
                if (ancestor == descendant)
                {
                    return true;
                }

                FrameworkElement fe = descendant as FrameworkElement;
                if (fe != null)
                {
                    Popup popup = fe.Parent as Popup;
                    if (popup != null)
                    {
                        descendant = popup;
                        continue;
                    }
                }

                descendant = VisualTreeHelper.GetParent(descendant);
            }
        }

        /// <summary>
        /// Iterates over the path from the transform source to the root of the visual tree,
        /// checking if the transform target element is found along the way, and keeping a chain of visuals in the process.
        /// Popups are taken into account by using their logical parents and placement targets.
        /// Popups themselves are added to the chain of visuals, however their transforms are stored in a separate collection
        /// that is index aligned with the visual chain - each element is the transform relative to its XAML parent, 
        /// or null, if the transform is standard (pure translation)
        /// </summary>
        /// <param name="transformSource">Transformation source.</param>
        /// <param name="transformTargets">Transformation target.</param>
        /// <param name="parentChain">The parent chain without popups</param>
        /// <param name="nonStandardTransforms">Contains all transforms along the route from sourec to target of the transform, including popup transforms</param>
        /// <returns>True if the transform target is an ancestor of the transform source. In this case parentChain and nonStandardTransforms are valid. Otherwise False.</returns>
        private static bool GetTransformChain(Visual transformSource, IList<Visual> transformTargets, out IList<Visual> parentChain, out IList<Transform> nonStandardTransforms)
        {
            parentChain = new List<Visual>();
            nonStandardTransforms = new List<Transform>();

            parentChain.Add(transformSource);
            // Source equal to a target ends the walk at once with an identity transform.
            if (transformTargets.IndexOf(transformSource) >= 0)
            {
                nonStandardTransforms.Add(Transform.Identity);
                return true;
            }

            // Index 0 is null so the transform list stays aligned with the chain.
            nonStandardTransforms.Add(null);

            Visual parent = transformSource;
            // this used to be a do-while, but as we need to intialize the parent chain with the transformSource first
            // we have to do an initial retrieval of the parent visual.
            Visual next = (Visual)VisualTreeHelper.GetParent(parent);
            while (next != null)
            {
                Transform nonStandardTransform = null;
                Visual nextInternal = null;
                Popup popup = next as Popup;
                Popup parentAsPopup = parent as Popup;
                if (parentAsPopup != null)
                {
                    // The popup's offsets are its transform relative to its XAML parent; zero
                    // offsets use the shared identity.
                    nonStandardTransform = parentAsPopup.HorizontalOffset == 0 && parentAsPopup.VerticalOffset == 0
                        ? Transform.Identity
                        : new TranslateTransform(parentAsPopup.HorizontalOffset, parentAsPopup.VerticalOffset);
                }
                else if (popup != null)
                {
                    nonStandardTransform = Transform.Identity;
                    // Climbs from a popup to its placement target instead of its visual parent.
                    nextInternal = popup.PlacementTarget;
                }

                if (nextInternal == null)
                {
                    nextInternal = (Visual)VisualTreeHelper.GetParent(next);
                }
                
                if (nextInternal == null && popup == null)
                {
                    // if we are here, it indicates the next visual in the chain is not the actual parent
                    // which can happen with popups, as we are in the visual tree of the popup, but the XAML parent
                    // is located in the logical tree, which VisualTreeHelper.GetParent does not take into account
                    Popup logicalParentAsPopup = ((FrameworkElement)next).Parent as Popup;
                    if (logicalParentAsPopup != null)
                    {
                        nextInternal = logicalParentAsPopup;
                    }
                }               

                parentChain.Add(next);
                nonStandardTransforms.Add(nonStandardTransform);

                // Stops at the first target reached, so the last chain entry is the common
                // element.
                if (transformTargets.IndexOf(next) >= 0)
                {
                    return true;
                }

                parent = next;

                // do not do next <= nextInternal, as this will eliminate any elements that are null in both
                // thus leading to an infinite loop
                // basically nextInternal should take precedence, "next" only comes into play, if nextInternal does not return results,
                // in which case nextInternal will be null, thus getting us out of the loop
                next = nextInternal;
            }

            return false;
        }

        private static void ProcessTransformChain(TransformGroup transformGroup, IList<Visual> elementChain, IList<Transform> nonStandardTransforms, int chainLength)
        {
            // Runs of standard transforms are merged into one TransformToAncestor matrix spanning
            // the run.
            Visual lastNonStandardTransformElement = elementChain[0];
            Visual lastParentElement = lastNonStandardTransformElement;
            TransformCollection transformCollection = transformGroup.Children;

            var lastChainElementIndex = chainLength - 1;
            // Starts at 1 because index 0 is the source, which has no step of its own.
            for (int chainIndex = 1; chainIndex <= lastChainElementIndex; ++chainIndex)
            {
                Transform nonStandardTransform = nonStandardTransforms[chainIndex];
                Visual parentChainElement = elementChain[chainIndex];

                if (nonStandardTransform != null)
                {
                    // If lastParentElement != lastNonStandardTransformElement, that means 
                    // that there was a sequence of standard transforms before the current
                    // chain element. Because we don't care whether they were standard transforms 
                    // in the coordinate system of the visualtree/popuptree defined by
                    // lastParentElement and lastNonStandardTransformElement, we can use a single matrix
                    // obtained from lastNonStandardTransformElement.TransformToAncestor(lastParentElement)
                    // to describe their effect on the overall point we're transforming (it's a linear sequence, after all).
                    if (lastNonStandardTransformElement != lastParentElement)
                    {
                        AddToTransformCollection(transformCollection, lastNonStandardTransformElement.TransformToAncestor(lastParentElement));
                    }

                    lastNonStandardTransformElement = parentChainElement;
                    transformCollection.Add(nonStandardTransform);
                }
                else if (chainIndex == lastChainElementIndex)
                {
                    // If we reached the end of the chain without encountering a nonstandard transform,
                    // we add a final matrix to represent that fact, unless there was just one
                    // element in the chain, in which case we don't add anything at all. 
                    // This is based on the following assumption:
                    // transform collection already contains something, if, and only if
                    // there was at least one non-standard transform or element chain length is more than 1.
                    AddToTransformCollection(transformCollection, lastNonStandardTransformElement.TransformToAncestor(parentChainElement));
                }

                lastParentElement = parentChainElement;
            }
        }

        private static void AddToTransformCollection(TransformCollection transformCollection, GeneralTransform transform)
        {
            // Group members are added one by one so the later inversion acts on each step.
            TransformGroup transformToAdd = transform as TransformGroup;
            if (transformToAdd != null)
            {
                foreach (var subTransform in transformToAdd.Children)
                {
                    transformCollection.Add(subTransform);
                }
            }
            else
            {
                transformCollection.Add((Transform)transform);
            }
        }

        internal static bool TryCaptureMouse(this UIElement element)
        {
            // An existing capture is not stolen; success only if this element already holds it.
            if (Mouse.Captured != null)
            {
                return Mouse.Captured == element;
            }

            // Capture is attempted only while the left or right button is down.
            if (Mouse.LeftButton != MouseButtonState.Pressed && Mouse.RightButton != MouseButtonState.Pressed)
                return false;

            return element.CaptureMouse();
        }

        internal static UIElement GetMainWindow()
        {
            return Application.Current?.MainWindow;
        }

        internal static UIElement C1GetRootVisual(this UIElement element)
        {
            // Crosses popups, so the root may lie outside the popup's own tree.
            return GetParents(element, true, true).LastOrDefault() as UIElement;
        }

        internal static IEnumerable<DependencyObject> GetParents(DependencyObject element, bool includeSelf = true, bool walkPopupParent = true)
        {
            if (element == null)
            {
                yield break;
            }

            if (includeSelf)
            {
                yield return element;
            }

            var current = element;

            while (true)
            {
                // Visual parent wins; the popup logical parent is used only where the visual tree
                // ends.
                var result = VisualTreeHelper.GetParent(current);
                if (result != null)
                {
                    current = result;
                    yield return result;
                    continue;
                }

                if (walkPopupParent && current is FrameworkElement &&
                    (current as FrameworkElement).Parent is Popup)
                {
                    current = (current as FrameworkElement).Parent;
                    yield return current;
                    continue;
                }

                break;
            }
        }

        internal static IEnumerable<UIElement> HitTestProjectionWorkaround(this UIElement element, Point intersectingPoint)
        {
            return HitTest(element, intersectingPoint);
        }

        internal static IEnumerable<UIElement> HitTest(this UIElement element, Point intersectingPoint)
        {
            var result = new List<UIElement>();

            if (element == null)
                return result;

            var parent = GetParents(element, true, false)
                .Where((DependencyObject e) => { return e is UIElement; }).LastOrDefault() as UIElement;

            if (parent == null)
                return result;

            // Point is given relative to the top of the tree and moved into element coordinates
            // before hit testing.
            var hit = element.InputHitTest(parent.TranslatePoint(intersectingPoint, element)) as DependencyObject;

            if (hit == null)
                return result;

            UIElement realHit;
            do
            {
                realHit = hit as UIElement;

                if (realHit != null)
                    result.Add(realHit);

                // Content elements have no visual parent, so their logical parent is used.
                if (hit is FrameworkContentElement)
                    hit = (hit as FrameworkContentElement).Parent;
                else
                {
                    try
                    {
                        hit = VisualTreeHelper.GetParent(hit);
                    }
                    catch
                    {
                        hit = null;
                    }
                }
            } while (realHit != element && hit != null);

            return result;
        }

        internal static DependencyObject GetVisualOrLogicalParent(this DependencyObject obj)
        {
            // Visual and 3D are parents first
            var parent = VisualTreeHelper.GetParent(obj);
            if (parent != null)
                return parent;

            var fe = obj as FrameworkElement;

            if (fe == null)
                return null;

            return fe.Parent;
        }

        internal static bool IsVisualOrLogicalParentOf(this DependencyObject parent, DependencyObject descendant)
        {
            while (true)
            {
                if (descendant == null)
                {
                    return false;
                }

                if (descendant == parent)
                {
                    return true;
                }

                // Never null-checks an object before walking; a cycle in parents would loop
                // forever.
                descendant = descendant.GetVisualOrLogicalParent();
            }
        }
    }
}

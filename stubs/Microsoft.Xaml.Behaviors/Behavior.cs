// Stand-in for the XAML behaviors package (not served here): the generic behaviour base that
// C1Behavior<T> derives from. Attach hands the object to the behaviour and calls OnAttached;
// Detach calls OnDetaching and lets the object go.
using System;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// A piece of behaviour that is attached to one object of type <typeparamref name="T"/>.
    /// </summary>
    public abstract class Behavior<T> : DependencyObject
        where T : DependencyObject
    {
        /// <summary>
        /// Gets the object the behaviour is attached to, or null.
        /// </summary>
        protected T AssociatedObject { get; private set; }

        /// <summary>
        /// Attaches the behaviour to an object.
        /// </summary>
        public void Attach(DependencyObject dependencyObject)
        {
            if (ReferenceEquals(dependencyObject, AssociatedObject))
                return;
            if (AssociatedObject != null)
                throw new InvalidOperationException("The behavior is already attached to another object.");
            if (dependencyObject != null && !(dependencyObject is T))
                throw new InvalidOperationException("The behavior cannot be attached to an object of type " + dependencyObject.GetType() + ".");
            AssociatedObject = (T)dependencyObject;
            if (AssociatedObject != null)
                OnAttached();
        }

        /// <summary>
        /// Detaches the behaviour from its object.
        /// </summary>
        public void Detach()
        {
            if (AssociatedObject == null)
                return;
            OnDetaching();
            AssociatedObject = null;
        }

        /// <summary>
        /// Called after the behaviour is attached to its object.
        /// </summary>
        protected virtual void OnAttached()
        {
        }

        /// <summary>
        /// Called when the behaviour is being detached from its object.
        /// </summary>
        protected virtual void OnDetaching()
        {
        }
    }
}

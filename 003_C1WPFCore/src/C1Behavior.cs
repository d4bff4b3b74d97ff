namespace C1.WPF.Core
{
    using Microsoft.Xaml.Behaviors;
    using System.Windows;

    /// <summary>
    /// A generic behavior based on XAMLBehavior.
    /// </summary>
    /// <typeparam name="T">A view type.</typeparam>
    public abstract class C1Behavior<T> : Behavior<T>
        where T : FrameworkElement
    {
        /// <summary>
        /// The method is called when the behavior is attached.
        /// </summary>
        protected override void OnAttached()
        {
            // Attach and detach are routed to overridable methods that receive the typed
            // AssociatedObject.
            OnAttachedTo(AssociatedObject);
        }

        /// <summary>
        /// The method is called when the behavior is detached.
        /// </summary>
        protected override void OnDetaching()
        {
            OnDetachingFrom(AssociatedObject);
        }

        /// <summary>
        /// The method should be called instead of the event OnAttached.
        /// </summary>
        /// <param name="view">An object in the behavior attached to.</param>
        protected virtual void OnAttachedTo(T view)
        {
        }

        /// <summary>
        /// The method should be called instead of the event OnDetaching.
        /// </summary>
        /// <param name="view">An object in the behavior detached from.</param>
        protected virtual void OnDetachingFrom(T view)
        {
        }
    }
}

using System;
using System.Windows;
using System.Windows.Controls;

namespace C1.WPF.Core
{
  /// <summary>
  /// Represents the method that will handle the <see cref="C1DragDropManager.DragStart"/> 
  /// or <see cref="C1DragDropManager.DragDrop"/> event.
  /// </summary>
  /// <param name="sender">The source of the event.</param>
  /// <param name="e">A <see cref="DragDropEventArgs"/> that contains the event data.</param>
  public delegate void DragDropEventHandler(object sender, DragDropEventArgs e);

  /// <summary>
  /// Provides access to the event args passed to DragDropManager events.
  /// </summary>
  public class DragDropEventArgs : EventArgs
  {
    /// <summary>
    /// Kept so handlers can ask for the cursor position relative to any element.
    /// </summary>
    RoutedEventArgs _mouseArgs; // so we can convert relative positions

    /// <summary>
    /// Gets the object being dragged.
    /// </summary>
    public UIElement DragSource { get; internal set; }
    /// <summary>
    /// Gets the object being dropped on.
    /// </summary>
    public UIElement DropTarget { get; internal set; }
    /// <summary>
    /// Gets or sets the requested <see cref="DragDropEffect"/>.
    /// </summary>
    public DragDropEffect Effect { get; set; }
    /// <summary>
    /// Gets or sets the scrollable parent being auto-scrolled.
    /// </summary>
    public ScrollViewer ScrollViewer { get; set; }

    // ctor
    /// <summary>
    /// Initializes a new instance of the <see cref="DragDropEventArgs"/> class.
    /// </summary>
    /// <param name="e">Mouse arguments that triggered the event.</param>
    /// <param name="source">Drag source element.</param>
    /// <param name="target">Drop target element.</param>
    /// <param name="effect">The requested <see cref="DragDropEffect"/>.</param>
    /// <param name="scrollViewer">The scrollable parent being auto-scrolled.</param>
    public DragDropEventArgs(RoutedEventArgs e, UIElement source, UIElement target, DragDropEffect effect, ScrollViewer scrollViewer)
    {
      // Handlers may set Effect and ScrollViewer; the manager copies them back after the event, so
      // a change affects the rest of the drag.
      DragSource = source;
      DropTarget = target;
      Effect = effect;
      ScrollViewer = scrollViewer;
      _mouseArgs = e;
    }
    /// <summary>
    /// Gets the position of the mouse cursor, relative to a specified element.
    /// </summary>
    /// <param name="relativeTo">Element used to calculate the cursor position.</param>
    /// <returns>Position of the mouse cursor.</returns>
    public Point GetPosition(UIElement relativeTo)
    {
      // The mouse arguments may be null for drags started without a mouse event.
      return C1InputEventArgs.GetPosition(_mouseArgs, relativeTo as FrameworkElement);
    }
  }
}

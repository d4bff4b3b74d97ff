using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;


namespace C1.WPF.Core
{
  /// <summary>
  /// Manages drag and drop operations.
  /// </summary>
  public class C1DragDropManager
  {
    #region fields and helpers

    class DragSourceInfo
    {
      public DragDropEffect Effect;
      public readonly ModifierKeys Keys;

      internal C1DragHelper DragHelper;

      public DragSourceInfo(ModifierKeys keys, DragDropEffect effect)
      {
        Keys = keys;
        Effect = effect;
      }
    }

    class DragSourceDictionary : Dictionary<UIElement, DragSourceInfo>
    {
    }

    DragSourceDictionary _sources = new DragSourceDictionary();
    private List<UIElement> _targets = new List<UIElement>();

    UIElement _source;
    UIElement _target;
    DragDropEffect _effect;
    Point _ptOffset;
    int _dragThreshold = 8;
    Canvas _canvas;
    UIElementAdorner _adorner;
    AdornerLayer _adornerLayer;
    Control _keyMonitor;
    Control _saveFocus;
    Border _sourceMarker;
    Border _targetMarker;
    Border _sourceMarkerParent;
    Border _targetMarkerParent;
    MouseEventArgs _lastMouseEvent;

    int _scrollEdge = 5;
    int _scrollStep = 10;
    int _scrollDelay = 120;
    bool _autoScroll = true;
    ScrollViewer _userScroller;
    Storyboard _sbScroll;

    #endregion

    #region public interface

    /// <summary>
    /// Gets or sets the style to be applied to the dragged object
    /// to create a drag visual.
    /// </summary>
    public Style DragSourceStyle { get; set; }

    /// <summary>
    /// Gets or sets the style to be applied to the drop target
    /// to indicate a potential drop operation.
    /// </summary>
    public Style DragTargetStyle { get; set; }


    /// <summary>
    /// Gets or sets the minimum distance the mouse needs to move
    /// before a drag operation is recognized.
    /// </summary>
    [DefaultValue(8)]
    public int DragThreshold
    {
      get { return _dragThreshold; }
      set { _dragThreshold = value; }
    }

    /// <summary>
    /// Gets or sets whether the drag manager should auto-scroll scrollable
    /// panels when the mouse is close to their edges.
    /// </summary>
    [DefaultValue(true)]
    public bool AutoScroll
    {
      get { return _autoScroll; }
      set { _autoScroll = value; }
    }

    /// <summary>
    /// Gets or sets the distance from the edge of a window that will
    /// trigger auto-scrolling.
    /// </summary>
    [DefaultValue(5)]
    public int AutoScrollEdge
    {
      get { return _scrollEdge; }
      set { _scrollEdge = value; }
    }

    /// <summary>
    /// Gets or sets the scroll step to use when auto-scrolling.
    /// </summary>
    [DefaultValue(10)]
    public int AutoScrollStep
    {
      get { return _scrollStep; }
      set { _scrollStep = value; }
    }

    /// <summary>
    /// Gets or sets the delay between repeated scroll actions.
    /// </summary>
    [DefaultValue(120)]
    public int AutoScrollDelay
    {
      get { return _scrollDelay; }
      set
      {
        _scrollDelay = value;
        // update duration of the storyboard that causes the repeated calls to PerformAutoScroll
        if (_sbScroll != null) _sbScroll.Duration = new Duration(TimeSpan.FromMilliseconds(Math.Max(0, value)));
      }
    }

    /// <summary>
    /// Gets the canvas used for drawing markers and capturing the mouse
    /// during drag operations.
    /// </summary>
    public Canvas Canvas
    {
      get 
      {
        CreatePopup();
        return _canvas;
      }
    }

    /// <summary>
    /// Gets the border used to indicate the dragged object's position.
    /// </summary>
    public Border SourceMarker
    {
      get
      {
        CreatePopup();
        return _sourceMarker;
      }
    }

    /// <summary>
    /// Gets the border used to indicate the drop target.
    /// </summary>
    public Border TargetMarker
    {
      get
      {
        CreatePopup();
        return _targetMarker;
      }
    }

    /// <summary>
    /// Occurs when a drag operation is starting.
    /// </summary>
    public event DragDropEventHandler DragStart;

    /// <summary>
    /// Occurs when the mouse enters a drop target.
    /// </summary>
    public event DragDropEventHandler DragEnter;

    /// <summary>
    /// Occurs repeatedly while the mouse is over a drop target.
    /// </summary>
    public event DragDropEventHandler DragOver;

    /// <summary>
    /// Occurs when the mouse leaves a drop target without dropping.
    /// </summary>
    public event DragDropEventHandler DragLeave;

    /// <summary>
    /// Occurs when the user drops the dragged object on a drop target.
    /// </summary>
    public event DragDropEventHandler DragDrop;

    /// <summary>
    /// Occurs when the drag/drop library wants to auto-scroll a panel.
    /// </summary>
    public event DragDropEventHandler DragAutoScroll;

    /// <summary>
    /// Clears all registered targets.
    /// </summary>
    public void ClearTargets()
    {
      foreach (var t in new List<UIElement>(_targets))
      {
        RegisterDropTarget(t, false);
      }
    }

    /// <summary>
    /// Clears all registered sources.
    /// </summary>
    public void ClearSources()
    {
      foreach (var t in new List<UIElement>(_sources.Keys))
      {
        RegisterDragSource(t, DragDropEffect.None, 0);
      }
    }

    /// <summary>
    /// Registers or unregisters a drop target.
    /// </summary>
    /// <param name="target">UIElement that will be registered.</param>
    /// <param name="register">Indicates whether to register or unregister the target.</param>
    public void RegisterDropTarget(UIElement target, bool register)
    {
      var index = _targets.IndexOf(target);

      // register
      if (register)
      {
        if (index < 0)
        {
          _targets.Add(target);
        }
        return;
      }

      // unregister
      if (index > -1)
      {
        _targets.RemoveAt(index);
      }
    }

    /// <summary>
    /// Registers or unregisters a drag source.
    /// </summary>
    /// <param name="source">UIElement that will be registered.</param>
    /// <param name="effect">DragDropEffect to use. Specify DragDropEffect.None to unregister the source.</param>
    /// <param name="keys">Required keyboard state to initiate drag operation.</param>
    /// <param name="handledEventsToo">Whether to handle drag operations, even when they're marked as handled.</param>
    public void RegisterDragSource(UIElement source, DragDropEffect effect, ModifierKeys keys, bool handledEventsToo = false)
    {
      // check if old source already existed
      if (_sources.ContainsKey(source))
      {
        DragSourceInfo oldInfo = _sources[source];
        _sources.Remove(source);
        oldInfo.DragHelper.FinalizeHelper();
      }

      // register new source (skip None to unregister)
      if (effect != DragDropEffect.None)
      {
        DragSourceInfo info = new DragSourceInfo(keys, effect);
        _sources[source] = info;
        info.DragHelper = new C1DragHelper(source as FrameworkElement, C1DragHelperMode.DoAny, threshold: null, stop: false, handledEventsToo: handledEventsToo);
        info.DragHelper.DragDelta += OnSourceDragDelta;
      }
    }

    /// <summary>
    /// Unregisters a drag source.
    /// </summary>
    /// <param name="source"><see cref="UIElement"/> the source to be unregistered.</param>
    public void UnregisterDragSource(UIElement source)
    {
      RegisterDragSource(source, DragDropEffect.None, 0);
    }

    #endregion

    #region implementation

    private bool CanDragDrop()
    {
      // Dragging needs both a canvas and mouse capture on it; if capture fails the caller tears
      // the drag down, so no move, up or key handlers ever run.
      return _canvas != null && UIElementEx.TryCaptureMouse(_canvas);
    }

    /// <summary>
    /// Shows the drag adorner and enters a loop that tracks mouse movement until the mouse
    /// is released or the Esc key is pressed.
    /// </summary>
    /// <param name="source">Source element being dragged.</param>
    /// <param name="e">Last mouse event arguments.</param>
    /// <param name="effect"><see cref="DragDropEffect"/> for the drag operation.</param>
    public void DoDragDrop(UIElement source, MouseEventArgs e, DragDropEffect effect)
    {
      // validate that we have a drag source
      if (source == null) return;
      _effect = effect;
      _source = source;

      // create popup and prepare for DragDrop
      CreatePopup();

      // calculate size for marker display
      var borderThickness = _targetMarker.BorderThickness;
      var sz = GetElementSize(source);
      // The target marker is sized to the source plus its own border, so its inside matches the
      // dragged element.
      _targetMarker.Width = sz.Width + borderThickness.Left + borderThickness.Right;
      _targetMarker.Height = sz.Height + borderThickness.Top + borderThickness.Bottom;

      // whoever wants to know args can still cancel DragOver
      OnDragStart(e);

      // check whether DragStart cancelled the whole thing
      if (_effect == DragDropEffect.None || _source == null) return;

      if (e != null)
      {
        // capture marker positions if event arguments available (mouse drag/drop)
        UpdateSourceMarkerPosition();
        // The grab point inside the source; the drop marker is later offset by it so it stays
        // under the cursor where the element was grabbed.
        _ptOffset = C1InputEventArgs.GetPosition(e, source as FrameworkElement);
        UpdateDropMarkerPosition(e);
        _sourceMarkerParent.Visibility = _targetMarkerParent.Visibility = Visibility.Visible;
      }
      else
      {
        _sourceMarkerParent.Visibility = _targetMarkerParent.Visibility = Visibility.Collapsed;
        _ptOffset = new Point();
      }

      // create drag adorner
      _adornerLayer = TopMostAdornerLayer(_source);
      if (_adornerLayer != null)
      {
        _adorner = new UIElementAdorner(_adornerLayer, _canvas);
        _adornerLayer.Add(_adorner);
      }

      // successfully capture mouse
      if (!CanDragDrop())
      {
        Finish();
        return;
      }

      // prepare to process keyboard events
      _saveFocus = Keyboard.FocusedElement as Control;
      _keyMonitor.KeyDown += _canvas_KeyUpDown;
      _keyMonitor.KeyUp += _canvas_KeyUpDown;
      _keyMonitor.Focus();

      // simulate initial mouse movement
      _canvas_MouseMove(_canvas, e);
    }

    /// <summary>
    /// Walks up through each adorner layer's parent and returns the highest layer found, or null
    /// when the visual has none.
    /// </summary>
    static AdornerLayer TopMostAdornerLayer(Visual v)
    {
      // find first parent that has an adorner layer
      var layer = AdornerLayer.GetAdornerLayer(v);

      // in case one's not found, just bail
      if (layer == null) return null;

      // look for one above that one
      while (true)
      {
        var visual = VisualTreeHelper.GetParent(layer) as Visual;
        if (visual == null) return layer; // none

        // if there is one, use that instead
        var hiLayer = AdornerLayer.GetAdornerLayer(visual);
        if (hiLayer == null) return layer; // none
        layer = hiLayer;
      }
    }

    #region ** event handlers

    private void OnSourceDragDelta(object sender, C1DragDeltaEventArgs e)
    {
      DragSourceInfo info;
      // The drag starts only while the modifier keys the source was registered with are held.
      if (_sources.TryGetValue(sender as UIElement, out info) && (Keyboard.Modifiers & info.Keys) == info.Keys)
      {
        // The threshold is a Manhattan distance: a move of 5 right and 4 down sums to 9 and starts
        // a drag with the default of 8, while 4 and 4 sums to 8 and does not.
        if (Math.Abs(e.CumulativeTranslation.X) + Math.Abs(e.CumulativeTranslation.Y) > DragThreshold)
        {
          // The helper gets no more deltas once the drag starts; from here on the capturing canvas
          // tracks the mouse.
          e.Complete();
          // OriginalEventArgs may not be a MouseEventArgs, and then e is null here; DoDragDrop
          // then hides the markers and uses a zero offset.
          DoDragDrop((UIElement)sender, e.OriginalEventArgs as MouseEventArgs, info.Effect);
        }
      }
    }

    void _canvas_MouseMove(object sender, MouseEventArgs e)
    {
      // Kept so Esc, modifier keys and repeated auto-scroll can replay the last position without a
      // new mouse event.
      _lastMouseEvent = e;

      UIElement target = null;
      var roots = GetRoots();

      foreach (var root in roots)
      {
        // Hit-tests each root and climbs from the hit element through its parents, so a registered
        // ancestor of the hit element becomes the target.
        target = ViewEx.GetParents(root.InputHitTest(C1InputEventArgs.GetPosition(e, root as FrameworkElement)) as FrameworkElement, true).FirstOrDefault(
          element => _targets.Contains(element));
        if (target != null)
        {
          break;
        }
      }

      // Leave is raised while _target still holds the old element, and enter only after it is set
      // to the new one, so each handler sees the element it is about to leave or enter.
      if (_target != target)
      {
        if (_target != null)
        {
          OnDragLeave(e);
        }
        _target = target;
        if (_target != null)
        {
          OnDragEnter(e);
        }
      }
      if (_target != null)
      {
        OnDragOver(e);
      }

      // perform auto-scroll
      PerformAutoScroll(e, roots);

      // update markers
      switch (_target != null ? _effect : DragDropEffect.None)
      {
        case DragDropEffect.Copy:
        case DragDropEffect.Move:
          _targetMarker.Opacity = 1.0;
          _canvas.Cursor = Cursors.Hand;
          break;
        case DragDropEffect.None:
          _targetMarker.Opacity = 0.25;
          _canvas.Cursor = null;
          break;
      }
      UpdateDropMarkerPosition(e);
      _targetMarkerParent.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Climbs the visual tree and, when it reaches the root of a Popup's content, carries on
    /// through the Popup, caching every parent lookup in the dictionary.
    /// </summary>
    private static UIElement GetTopMostParent(UIElement element, Dictionary<DependencyObject, DependencyObject> parentsCache)
    {
      var parent = element as DependencyObject;
      while (true)
      {
        DependencyObject newParent;
        if (!parentsCache.TryGetValue(parent, out newParent))
        {
          newParent = VisualTreeHelper.GetParent(parent);
          parentsCache.Add(parent, newParent);
        }
        if (newParent is UIElement)
        {
          parent = (UIElement)newParent;
          continue;
        }
        if (newParent != null)
        {
          parent = newParent;
          continue;
        }
        var fe = (parent as FrameworkElement);
        if (fe == null || !(fe.Parent is Popup))
        {
          break;
        }
        parent = fe.Parent;
      }

      return parent as UIElement;
    }

    /// <summary>
    /// Returns one root, the last element in the canvas's parent chain.
    /// </summary>
    private UIElement[] GetRoots()
    {
      // only the main window seems to work well for DragDrop application-wide.
      return new UIElement[] { ViewEx.GetParents(_canvas, true).Last() };
    }

    /// <summary>
    /// On a drop, releasing capture raises LostMouseCapture, and that handler does the cleanup.
    /// </summary>
    void _canvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      if (_target != null)
      {
        OnDragDrop(e);
      }
      _canvas.ReleaseMouseCapture();
    }

    /// <summary>
    /// Every end path leads here or to the Esc handler: a target still set gets DragLeave, and a
    /// drop cleared by a DragDrop handler also gets one.
    /// </summary>
    void _canvas_LostMouseCapture(object sender, MouseEventArgs e)
    {
      if (_target != null)
      {
        OnDragLeave(e);
      }
      Finish();
    }

    void _canvas_LayoutUpdated(object sender, EventArgs e)
    {
      // Skipped while the canvas is detached, since transforming to it would fail.
      if (!_canvas.IsInVisualTree()) return;
      UpdateSourceMarkerPosition();
    }

    void _canvas_KeyUpDown(object sender, KeyEventArgs e)
    {
      switch (e.Key)
      {
        case Key.Escape:
          if (_target != null)
          {
            OnDragLeave(_lastMouseEvent);
          }
          Finish();
          break;
        // Shift and Ctrl replay the last move so handlers can recompute the effect for the new
        // modifier state without the mouse moving.
        case Key.LeftShift:
        case Key.RightShift:
        case Key.LeftCtrl:
        case Key.RightCtrl:
          if (_lastMouseEvent != null)
          {
            _canvas_MouseMove(_canvas, _lastMouseEvent);
          }
          break;
      }
    }

    #endregion ** event handlers

    #region ** Auto-scroll code

    private void PerformAutoScroll(MouseEventArgs e, UIElement[] roots)
    {
      if (!_autoScroll) return;

      // we already have a scroller
      if (_userScroller != null)
      {
        PerformAutoScroll(e, _userScroller);
        return;
      }

      // look for scrollers under the cursor, up the visual tree
      foreach (var root in roots) foreach (var element in root.HitTestProjectionWorkaround(C1InputEventArgs.GetPosition(e, null as FrameworkElement)))
        {
          var scroller = element as ScrollViewer;
          if (scroller != null)
          {
            // found a scroller, perform adjustmens
            if (scroller.ScrollableHeight > 0 || scroller.ScrollableWidth > 0)
            {
              if (PerformAutoScroll(e, scroller))
              {
                break;
              }
            }
          }
        }
    }

    private bool PerformAutoScroll(MouseEventArgs e, ScrollViewer scroller)
    {
      var pos = C1InputEventArgs.GetPosition(e, scroller);
      var scrollEdge = AutoScrollEdge;
      // A negative step counts as 0, so nothing scrolls and no timer starts.
      var scrollStep = Math.Max(0, AutoScrollStep);

      // get scroll deltas
      var delta = new Point();
      // Near an edge the delta is one step toward it: with edge 5 and width 200, x=3 gives -step,
      // x=197 gives +step, and x=100 gives 0.
      delta.X = pos.X < scrollEdge ? -scrollStep
              : pos.X > scroller.ActualWidth - scrollEdge ? +scrollStep
              : 0;
      delta.Y = pos.Y < scrollEdge ? -scrollStep
              : pos.Y > scroller.ActualHeight - scrollEdge ? +scrollStep
              : 0;

      // perform scroll if going in the right direction
      if (delta.X != 0 || delta.Y != 0)
      {
        // Scrolling repeats only while the offset really changes, so scrolling stops by itself at
        // either end.
        if (ApplyOffset(e, delta, scroller))
        {
          // schedule next scroll
          if (_sbScroll == null)
          {
            var duration = Math.Max(0, AutoScrollDelay);
            _sbScroll = new Storyboard();
            _sbScroll.Duration = new Duration(TimeSpan.FromMilliseconds(duration));
            _sbScroll.Completed += _sbScroll_Completed;
          }
          // Each completion of this empty storyboard scrolls again using the last mouse event,
          // giving a repeat every AutoScrollDelay milliseconds.
          _sbScroll.Begin();

          return true;
        }
      }

      return false;
    }

    bool ApplyOffset(MouseEventArgs e, Point delta, ScrollViewer scroller)
    {
      var pt = new Point(scroller.HorizontalOffset, scroller.VerticalOffset);

      pt.X += delta.X;
      pt.Y += delta.Y;

      // The offsets are clamped to the scroll range: offset 95 plus step 10 with ScrollableHeight
      // 100 gives 100, not 105.
      pt.X = Math.Max(0f, Math.Min(scroller.ScrollableWidth, pt.X));
      pt.Y = Math.Max(0f, Math.Min(scroller.ScrollableHeight, pt.Y));

      if (scroller.VerticalOffset != pt.Y || scroller.HorizontalOffset != pt.X)
      {
        scroller.ScrollToHorizontalOffset(pt.X);
        scroller.ScrollToVerticalOffset(pt.Y);

        var ea = new DragDropEventArgs(e, _source, _target, _effect, scroller);
        OnDragAutoScroll(ea);

        return true;
      }

      return false;
    }

    void _sbScroll_Completed(object sender, EventArgs e)
    {
      // After Finish clears the last mouse event, a pending completion does nothing, so scrolling
      // stops when the drag ends.
      if (_lastMouseEvent != null)
      {
        PerformAutoScroll(_lastMouseEvent, GetRoots());
      }
    }

    #endregion ** Auto-scroll code

    #region ** helpers

    Size GetElementSize(UIElement e)
    {
      var sz = e.RenderSize;
      // RenderSize can be zero before layout; the actual size is tried next.
      if (sz.Width == 0 && sz.Height == 0 && e is FrameworkElement)
      {
        var fe = e as FrameworkElement;
        sz = new Size(fe.ActualWidth, fe.ActualHeight);
      }
      return sz;
    }

    // creates the popup that holds the drag rectangle
    void CreatePopup()
    {
      // make host canvas
      if (_canvas == null)
      {
        _canvas = new Canvas();
        // 30000 makes the canvas large enough to hold the markers anywhere in a window.
        _canvas.Width = _canvas.Height = 30000;
        _canvas.MouseMove += _canvas_MouseMove;
        _canvas.MouseLeftButtonUp += _canvas_MouseLeftButtonUp;
        _canvas.LostMouseCapture += _canvas_LostMouseCapture;
        _canvas.LayoutUpdated += _canvas_LayoutUpdated;

        // add key monitor
        _keyMonitor = new Control { Opacity = 0.0 };
        // The invisible control is a focus target that collects key events during the drag.
        _canvas.Children.Add(_keyMonitor);

        // create markers
        if (DragSourceStyle == null)
        {
          _sourceMarker = new Border()
          {
            SnapsToDevicePixels = true,
            BorderThickness = new Thickness(1),
            Background = new SolidColorBrush(Color.FromArgb(0xE0, 0x6E, 0xA0, 0xD7)) { Opacity = 0.5 }
          };
        }
        else
        {
          _sourceMarker = new Border() { Style = DragSourceStyle };
        }
        _sourceMarkerParent = new Border() { Child = _sourceMarker, SnapsToDevicePixels = true };
        _canvas.Children.Add(_sourceMarkerParent);

        if (DragTargetStyle == null)
        {
          _targetMarker = new Border()
          {
            SnapsToDevicePixels = true,
            BorderThickness = new Thickness(1),
            Background = new SolidColorBrush(Color.FromArgb(0xFF, 0xFE, 0xB4, 0x56)) { Opacity = 0.5 }
          };
        }
        else
        {
          _targetMarker = new Border() { Style = DragTargetStyle };
        }
        _targetMarkerParent = new Border() { Child = _targetMarker, SnapsToDevicePixels = true };
        _canvas.Children.Add(_targetMarkerParent);

        // don't hit-test markers
        _sourceMarkerParent.IsHitTestVisible = _targetMarkerParent.IsHitTestVisible = false;
      }
    }

    // updates the position of the source marker
    void UpdateSourceMarkerPosition()
    {
      if (_source == null) return;

      // use visual tree to find position of object
      var point = UIElementEx.C1TransformToVisual(_source, _canvas).Transform(new Point(0, 0));
      var borderThickness = _sourceMarker.BorderThickness;
      _sourceMarkerParent.SetValue(Canvas.LeftProperty, point.X - borderThickness.Left);
      _sourceMarkerParent.SetValue(Canvas.TopProperty, point.Y - borderThickness.Top);

      // calculate size
      var sz = GetElementSize(_source);
      _sourceMarker.Width = sz.Width + borderThickness.Left + borderThickness.Right;
      _sourceMarker.Height = sz.Height + borderThickness.Top + borderThickness.Bottom;

      // use clip rectangle to cut-off parts of the marker that are out-of-sight
      // consider thickness of ScrollViewers
      Rect clip = FrameworkElementEx.GetAccumulatedClip((FrameworkElement)_source, fe => fe is ScrollViewer);
      // The clip is shifted by the border because the marker sits one border width up and left of
      // the source.
      clip.X += borderThickness.Left;
      clip.Y += borderThickness.Top;
      _sourceMarker.Clip = new RectangleGeometry() { Rect = clip };
      // A source scrolled fully out of view gets an empty clip and its marker is hidden.
      _sourceMarkerParent.Visibility = clip.Width == 0 || clip.Height == 0
        ? Visibility.Collapsed
        : Visibility.Visible;
    }

    // updates the position of the drop marker
    void UpdateDropMarkerPosition(MouseEventArgs e)
    {
      if (e != null)
      {
        // move target marker
        var pt = C1InputEventArgs.GetPosition(e, _canvas);
        _targetMarkerParent.SetValue(Canvas.LeftProperty, pt.X - _ptOffset.X);
        _targetMarkerParent.SetValue(Canvas.TopProperty, pt.Y - _ptOffset.Y);
      }
    }

    // cleanup on drop/cancel
    void Finish()
    {
      // remove drag adorner
      if (_adorner != null)
      {
        _adorner.Dispose();
        if (_adornerLayer != null)
        {
          _adornerLayer.Remove(_adorner);
        }
        _adorner = null;
      }

      // clear markers, and the scroller a handler picked for this drag
      _source = _target = null;
      _userScroller = null;
      _lastMouseEvent = null;
      _canvas.Cursor = null;

      // clear key monitor
      _keyMonitor.KeyDown -= _canvas_KeyUpDown;
      _keyMonitor.KeyUp -= _canvas_KeyUpDown;

      // restore focus (so shortcuts don't stop working)
      if (_saveFocus != null)
      {
        _saveFocus.Focus();
      }
    }

    #endregion

    #endregion

    #region ** event helpers

    protected virtual void OnDragStart(RoutedEventArgs e)
    {
      if (DragStart != null)
      {
        var a = new DragDropEventArgs(e, _source, _target, _effect, _userScroller);
        DragStart(this, a);
        ApplyEventParameterValues(a);
      }
    }
    protected virtual void OnDragEnter(RoutedEventArgs e)
    {
      if (DragEnter != null)
      {
        var a = new DragDropEventArgs(e, _source, _target, _effect, _userScroller);
        DragEnter(this, a);
        ApplyEventParameterValues(a);
      }
    }
    protected virtual void OnDragOver(RoutedEventArgs e)
    {
      if (DragOver != null)
      {
        var a = new DragDropEventArgs(e, _source, _target, _effect, _userScroller);
        DragOver(this, a);
        ApplyEventParameterValues(a);
      }
    }
    protected virtual void OnDragLeave(RoutedEventArgs e)
    {
      if (DragLeave != null)
      {
        var a = new DragDropEventArgs(e, _source, _target, _effect, _userScroller);
        DragLeave(this, a);
        ApplyEventParameterValues(a);
      }
    }
    protected virtual void OnDragDrop(RoutedEventArgs e)
    {
      if (DragDrop != null)
      {
        var a = new DragDropEventArgs(e, _source, _target, _effect, _userScroller);
        DragDrop(this, a);
        ApplyEventParameterValues(a);
      }
    }
    protected virtual void OnDragAutoScroll(DragDropEventArgs e)
    {
      if (DragAutoScroll != null)
      {
        DragAutoScroll(this, e);
      }
    }

    private void ApplyEventParameterValues(DragDropEventArgs ea)
    {
      // Copies back what handlers changed, so one handler can change the effect, retarget, cancel
      // by clearing the source, or pick the scroller for auto-scroll.
      _effect = ea.Effect;
      _source = ea.DragSource;
      _target = ea.DropTarget;
      _userScroller = ea.ScrollViewer;
    }

    #endregion
  }
}

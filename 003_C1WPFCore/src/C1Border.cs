/*
 * Draws a border with per-corner radii around a single FrameworkElement and lays that element out
 * inside the border and the Padding. How much of the border thickness falls inside the layout
 * bounds depends on BorderAlignment. GetBorderMargin gives the part that eats into the content
 * area, and GetBorderArea gives the rectangle whose outer edge is drawn. OnRender fills a
 * ring-shaped border geometry, then paints the background inside it, clipped to the rounded inner
 * edge when corners are rounded. While CornerRadius is non-default after a change, the content is
 * hosted in a ContentPresenter that gets a rounded Clip; otherwise the content is the direct
 * visual child. The property-change callbacks route to instance handlers that call
 * ViewEx.InvalidateDrawing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Markup;
using System.Windows.Media;

namespace C1.WPF.Core
{
  /// <summary>
  /// Child elements written in XAML are assigned to Content, so the border wraps them without an
  /// explicit property element.
  /// </summary>
  [ContentProperty(nameof(Content))]
  public class C1Border : Control, IDependencyObject, INotifyPropertyChanged
  {
    /// <summary>
    /// Registered in the static constructor with default Inner; a change triggers a redraw.
    /// </summary>
    public static readonly DependencyProperty BorderAlignmentProperty;
    /// <summary>
    /// Registered with a default of all-zero radii; a change can switch how the content is hosted,
    /// see OnCornerRadiusChanged.
    /// </summary>
    public static readonly DependencyProperty CornerRadiusProperty;

    /// <summary>
    /// The single hosted element, always a logical child; it is either the direct visual child or
    /// the Content of _contentPresenter, never both.
    /// </summary>
    FrameworkElement _content;
    /// <summary>
    /// Non-null only after CornerRadius was changed to a non-default value; it then sits between
    /// the control and _content so the content can be clipped.
    /// </summary>
    ContentPresenter _contentPresenter;
    /// <summary>
    /// Set after the first OnApplyTemplate so a later re-application runs FinalizeUI before
    /// InitializeUI again.
    /// </summary>
    bool _isTemplateApplied;

    /// <summary>
    /// Backing field for ComputedMargin; the setter raises PropertyChanged only when the value
    /// really changes.
    /// </summary>
    Thickness _computedMargin;

    public C1Border()
    {
      Initialize();
    }

    static C1Border()
    {
      // The lambdas forward each change to the instance handler; the old and new values are not
      // used.
      BorderAlignmentProperty = DependencyPropertyEx.Register<C1Border, BorderAlignment>(nameof(BorderAlignment), BorderAlignment.Inner, null, (border, o, n) => border.OnBorderAligmentChanged());
      CornerRadiusProperty = DependencyPropertyEx.Register<C1Border, CornerRadius>(nameof(CornerRadius), new CornerRadius(0), null, (b, o, n) => b.OnCornerRadiusChanged());

      // Makes WPF look up the default style keyed by C1Border instead of Control's.
      DefaultStyleKeyProperty.OverrideMetadata(typeof(C1Border), new FrameworkPropertyMetadata(typeof(C1Border)));
      // Control's own Background, BorderThickness, BorderBrush and Padding are given
      // C1Border-specific callbacks here so that changing any of them redraws this control.
      BackgroundProperty.OverrideMetadata(typeof(C1Border), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnBackgroundChanged)));
      BorderThicknessProperty.OverrideMetadata(typeof(C1Border), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnBorderThicknessChanged)));
      BorderBrushProperty.OverrideMetadata(typeof(C1Border), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnBorderBrushChanged)));
      PaddingProperty.OverrideMetadata(typeof(C1Border), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnPaddingChanged)));
    }

    private void Initialize()
    {
      // The border is a layout wrapper, so it is left out of keyboard tab navigation.
      IsTabStop = false;
    }

    public override void OnApplyTemplate()
    {
      // On a second template application, FinalizeUI runs first so it can undo what InitializeUI
      // set up the previous time.
      if (_isTemplateApplied)
      {
        FinalizeUI();
      }

      base.OnApplyTemplate();

      _isTemplateApplied = true;

      InitializeUI();
    }

    private void InitializeUI()
    {
      UpdateBorder();
    }

    private void FinalizeUI()
    {
    }

    public CornerRadius CornerRadius
    {
      get { return (CornerRadius)GetValue(CornerRadiusProperty); }
      set { SetValue(CornerRadiusProperty, value); }
    }

    /// <summary>
    /// Content is a plain CLR property, not a dependency property, so it cannot be the target of a
    /// binding or a style setter.
    /// </summary>
    public FrameworkElement Content
    {
      get
      {
        return _content;
      }
      set
      {
        // Assigning the same instance again is a no-op, so it is not removed and re-added.
        if (_content != value)
        {
          // The old element is detached from whichever host currently holds it before the new one
          // is attached the same way, since a visual can have only one parent.
          if (_contentPresenter != null)
          {
            _contentPresenter.Content = null;
          }
          else
          {
            RemoveVisualChild(_content);
          }

          RemoveLogicalChild(_content);
          _content = value;
          if (_contentPresenter != null)
          {
            _contentPresenter.Content = _content;
          }
          else
          {
            AddVisualChild(_content);
          }
          AddLogicalChild(_content);
          // Only measure is invalidated; the new content size then flows through MeasureOverride
          // and ArrangeOverride.
          InvalidateMeasure();
        }
      }
    }

    public BorderAlignment BorderAlignment
    {
      get { return (BorderAlignment)GetValue(BorderAlignmentProperty); }
      set { SetValue(BorderAlignmentProperty, value); }
    }

    public Thickness ComputedMargin
    {
      get
      {
        return _computedMargin;
      }
      private set
      {
        if (_computedMargin != value)
        {
          _computedMargin = value;
          OnPropertyChanged(nameof(ComputedMargin));
        }
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// CornerRadius's default has all four radii at zero, so any non-zero corner counts as rounded.
    /// </summary>
    private bool NeedsClippingContent => CornerRadius != default;

    /// <summary>
    /// At most one visual child exists: the presenter when it is present, otherwise the content.
    /// </summary>
    protected override int VisualChildrenCount
    {
      get
      {
        if (_contentPresenter == null && _content == null)
          return 0;

        return 1;
      }
    }

    protected override Visual GetVisualChild(int index)
    {
      // The index is not checked, because VisualChildrenCount never reports more than one child.
      return _contentPresenter ?? (Visual)_content;
    }

    protected override IEnumerator LogicalChildren
    {
      get { return GetLogicalChildren().GetEnumerator(); }
    }

    /// <summary>
    /// Only _content is enumerated.
    /// </summary>
    private IEnumerable GetLogicalChildren()
    {
      if (_content != null)
        yield return _content;
    }

    /// <summary>
    /// The child gets the available size minus border margin and Padding. For example, Inner
    /// alignment with BorderThickness 2 and Padding 3 gives 5 per side; 100x50 available becomes
    /// 90x40, and a child desiring 30x20 makes the border desire 40x30.
    /// </summary>
    protected override Size MeasureOverride(Size availableSize)
    {
      var totalMargin = ThicknessEx.Sum(GetBorderMargin(), Padding);

      // An infinite width passes through unchanged, so the child can size to its content; finite
      // results are clamped at 0 so a thick border never yields a negative constraint.
      double width = DoubleEx.IsFinite(availableSize.Width)
        ? Math.Max(0, availableSize.Width - totalMargin.Left - totalMargin.Right)
        : availableSize.Width;

      double height = DoubleEx.IsFinite(availableSize.Height)
        ? Math.Max(0, availableSize.Height - totalMargin.Top - totalMargin.Bottom)
        : availableSize.Height;

      var c = _contentPresenter ?? _content;
      if (c == null)
        return new Size(totalMargin.Left + totalMargin.Right, totalMargin.Top + totalMargin.Bottom);

      c.Measure(new Size(width, height));
      return new Size(c.DesiredSize.Width + totalMargin.Left + totalMargin.Right, c.DesiredSize.Height + totalMargin.Top + totalMargin.Bottom);
    }

    /// <summary>
    /// The child is placed at the top-left of the margin and padding offsets, and its size shrinks
    /// by the same totals and is clamped at zero. The whole finalSize is always claimed.
    /// </summary>
    protected override Size ArrangeOverride(Size finalSize)
    {
      var totalMargin = ThicknessEx.Sum(GetBorderMargin(), Padding);

      var c = _contentPresenter ?? _content;

      c?.Arrange(new Rect(new Point(totalMargin.Left, totalMargin.Top), new Size(
        Math.Max(0, finalSize.Width - totalMargin.Left - totalMargin.Right),
        Math.Max(0, finalSize.Height - totalMargin.Top - totalMargin.Bottom))));


      return finalSize;
    }

    /// <summary>
    /// The border is drawn first, over the unshrunk border area. The background is then drawn
    /// inside it, and the content clip is updated last.
    /// </summary>
    protected override void OnRender(DrawingContext drawingContext)
    {
      var borderArea = GetBorderArea();
      OnRenderBorder(drawingContext, borderArea, BorderThickness, CornerRadius);

      // The clip is built from the outer border area because GetClipGeometry subtracts the border
      // thickness itself.
      StreamGeometry clipGeometry = NeedsClippingContent ? GetClipGeometry(borderArea, BorderThickness, CornerRadius) : null;
      // From here on borderArea is adjusted by ThicknessEx.Opposite(BorderThickness) and serves as
      // the background rectangle.
      RectEx.Inflate(ref borderArea, ThicknessEx.Opposite(BorderThickness));

      if (clipGeometry != null)
      {
        // Push and Pop are paired so that only the background is clipped.
        drawingContext.PushClip(clipGeometry);
      }

      OnRenderBackground(drawingContext, borderArea);

      if (clipGeometry != null)
      {
        drawingContext.Pop();
      }

      // The presenter's Clip is rebuilt on every render so it follows the current size, padding,
      // thickness and radii.
      if (_contentPresenter != null)
      {
        if (CornerRadius != default)
        {
          // The presenter is arranged inside the Padding, so points are shifted by minus Padding
          // to express the clip in the presenter's own coordinates. This lets the rounded shape
          // reach out into the padding area.
          Func<Point, Point> Correct = p => new Point(p.X - Padding.Left, p.Y - Padding.Top);

          var width = _contentPresenter.ActualWidth + Padding.Left + Padding.Right;
          var height = _contentPresenter.ActualHeight + Padding.Top + Padding.Bottom;

          var geometry = new StreamGeometry();

          using (var geometryContext = geometry.Open())
          {
            geometryContext.BeginFigure(Correct(new Point(CornerRadius.TopLeft - BorderThickness.Left / 2, 0)), true, true);

            // Each arc uses the corner radius minus half of an adjacent side's thickness, clamped
            // at 0. For example, TopRight 10 with top and right thickness 4 gives radii 8 and 8.
            double R = Math.Max(0, CornerRadius.TopRight - BorderThickness.Right / 2);
            double r = Math.Max(0, CornerRadius.TopRight - BorderThickness.Top / 2);

            // Top side
            geometryContext.LineTo(Correct(new Point(width - R, 0)), false, true);
            geometryContext.ArcTo(Correct(new Point(width, CornerRadius.TopRight - BorderThickness.Top / 2)), new Size(r, R), 90, false, SweepDirection.Clockwise, false, true);

            R = Math.Max(0, CornerRadius.BottomRight - BorderThickness.Right / 2);
            r = Math.Max(0, CornerRadius.BottomRight - BorderThickness.Bottom / 2);

            // Right side
            geometryContext.LineTo(Correct(new Point(width, height - r)), false, true);
            geometryContext.ArcTo(Correct(new Point(width - (CornerRadius.BottomRight - BorderThickness.Right / 2), height)), new Size(r, R), 90, false, SweepDirection.Clockwise, false, true);

            R = Math.Max(0, CornerRadius.BottomLeft - BorderThickness.Left / 2);
            r = Math.Max(0, CornerRadius.BottomLeft - BorderThickness.Bottom / 2);

            // Bottom side
            geometryContext.LineTo(Correct(new Point(R, height)), false, true);
            geometryContext.ArcTo(Correct(new Point(0, height - (CornerRadius.BottomLeft - BorderThickness.Bottom / 2))), new Size(r, R), 90, false, SweepDirection.Clockwise, false, true);

            R = Math.Max(0, CornerRadius.TopLeft - BorderThickness.Left / 2);
            r = Math.Max(0, CornerRadius.TopLeft - BorderThickness.Top / 2);

            // Left side
            geometryContext.LineTo(Correct(new Point(0, r)), false, true);
            geometryContext.ArcTo(Correct(new Point(CornerRadius.TopLeft - BorderThickness.Left / 2, 0)), new Size(r, R), 90, false, SweepDirection.Clockwise, false, true);
          }
          // Freezing makes the geometry unmodifiable, which WPF requires before a Freezable is
          // shared across threads and which lets it skip change tracking.
          geometry.Freeze();

          _contentPresenter.Clip = geometry;
        }
        else
        {
          _contentPresenter.Clip = null;
        }
      }


    }

    /// <summary>
    /// Returns the rectangle in local coordinates whose outer edge the border is drawn on; Center
    /// and Outer let it extend past the layout bounds.
    /// </summary>
    private Rect GetBorderArea()
    {
      Rect result = default;
      switch (BorderAlignment)
      {
        case BorderAlignment.Inner:
          result = new Rect(0, 0, ActualWidth, ActualHeight);
          break;
        case BorderAlignment.Center:
          double leftThickness = BorderThickness.Left / 2;
          double topThickness = BorderThickness.Top / 2;
          double rightThickness = BorderThickness.Right / 2;
          double bottomThickness = BorderThickness.Bottom / 2;
          // With layout rounding, an odd thickness is split unevenly to stay on whole pixels:
          // thickness 3 gives Ceiling(1.5)=2 outside on the left and top and Floor(1.5)=1 on the
          // right and bottom.
          if (UseLayoutRounding)
          {
            leftThickness = Math.Ceiling(leftThickness);
            topThickness = Math.Ceiling(topThickness);
            rightThickness = Math.Floor(rightThickness);
            bottomThickness = Math.Floor(bottomThickness);
          }
          result = new Rect(-leftThickness, -topThickness, ActualWidth + leftThickness + rightThickness, ActualHeight + topThickness + bottomThickness);
          break;
        case BorderAlignment.Outer:
          // Outer puts the entire border outside ActualWidth and ActualHeight, so it can overlap
          // neighbouring elements.
          result = new Rect(-BorderThickness.Left, -BorderThickness.Top, ActualWidth + BorderThickness.Left + BorderThickness.Right, ActualHeight + BorderThickness.Top + BorderThickness.Bottom);
          break;
      }

      return result;
    }

    /// <summary>
    /// Returns how much of the border lies inside the layout bounds. Per side this is the thickness
    /// minus the outward extent used by GetBorderArea, so the two always add up to BorderThickness.
    /// </summary>
    private Thickness GetBorderMargin()
    {
      Thickness result = default;
      switch (BorderAlignment)
      {
        case BorderAlignment.Inner:
          result = BorderThickness;
          break;
        case BorderAlignment.Center:
          double leftThickness = BorderThickness.Left / 2;
          double topThickness = BorderThickness.Top / 2;
          double rightThickness = BorderThickness.Right / 2;
          double bottomThickness = BorderThickness.Bottom / 2;
          if (UseLayoutRounding)
          {
            leftThickness = Math.Ceiling(leftThickness);
            topThickness = Math.Ceiling(topThickness);
            rightThickness = Math.Floor(rightThickness);
            bottomThickness = Math.Floor(bottomThickness);
          }
          // Continuing the rounding example with thickness 3, the inner part is 3-2=1 on the left
          // and top and 3-1=2 on the right and bottom.
          result = new Thickness(BorderThickness.Left - leftThickness, BorderThickness.Top - topThickness, BorderThickness.Right - rightThickness, BorderThickness.Bottom - bottomThickness);
          break;
        case BorderAlignment.Outer:
          result = new Thickness();
          break;
      }

      return result;
    }

    /// <summary>
    /// Traces the inner edge of the border clockwise from the top-left. Straight sides run along
    /// the inside of the border, and each corner arc's radii are reduced by half the adjacent
    /// thickness so the curve follows the rounded border.
    /// </summary>
    private static StreamGeometry GetClipGeometry(Rect borderArea, Thickness borderThickness, CornerRadius cornerRadius)
    {
      var clipGeometry = new StreamGeometry();
      using (StreamGeometryContext streamGeometryContext = clipGeometry.Open())
      {
        double R, r;
        // The figure starts after the top-left corner's arc, and the final ArcTo returns to this
        // same point, closing the shape.
        streamGeometryContext.BeginFigure(new Point(borderArea.Left + cornerRadius.TopLeft + borderThickness.Left / 2, borderArea.Top + borderThickness.Top), true, true);
        R = Math.Max(0, cornerRadius.TopRight - borderThickness.Right / 2);
        r = Math.Max(0, cornerRadius.TopRight - borderThickness.Top / 2);
        streamGeometryContext.LineTo(new Point(borderArea.Right - borderThickness.Right - R, borderArea.Top + borderThickness.Top), false, true);
        streamGeometryContext.ArcTo(new Point(borderArea.Right - borderThickness.Right, borderArea.Top + cornerRadius.TopRight + borderThickness.Top / 2), new Size(r, R), 90, false, SweepDirection.Clockwise, false, true);
        R = Math.Max(0, cornerRadius.BottomRight - borderThickness.Right / 2);
        r = Math.Max(0, cornerRadius.BottomRight - borderThickness.Bottom / 2);
        streamGeometryContext.LineTo(new Point(borderArea.Right - borderThickness.Right, borderArea.Bottom - borderThickness.Bottom - r), false, true);
        streamGeometryContext.ArcTo(new Point(borderArea.Right - cornerRadius.BottomRight - borderThickness.Right / 2, borderArea.Bottom - borderThickness.Bottom), new Size(r, R), 90, false, SweepDirection.Clockwise, false, true);
        R = Math.Max(0, cornerRadius.BottomLeft - borderThickness.Left / 2);
        r = Math.Max(0, cornerRadius.BottomLeft - borderThickness.Bottom / 2);
        streamGeometryContext.LineTo(new Point(borderArea.Left + borderThickness.Left + R, borderArea.Bottom - borderThickness.Bottom), false, true);
        streamGeometryContext.ArcTo(new Point(borderArea.Left + borderThickness.Left, borderArea.Bottom - cornerRadius.BottomLeft - borderThickness.Bottom / 2), new Size(r, R), 90, false, SweepDirection.Clockwise, false, true);
        R = Math.Max(0, cornerRadius.TopLeft - borderThickness.Left / 2);
        r = Math.Max(0, cornerRadius.TopLeft - borderThickness.Top / 2);
        streamGeometryContext.LineTo(new Point(borderArea.Left + borderThickness.Left, borderArea.Top + borderThickness.Top + r), false, true);
        streamGeometryContext.ArcTo(new Point(borderArea.Left + cornerRadius.TopLeft + borderThickness.Left / 2, borderArea.Top + borderThickness.Top), new Size(r, R), 90, false, SweepDirection.Clockwise, false, true);
      }
      clipGeometry.Freeze();
      return clipGeometry;
    }

    /// <summary>
    /// Two closed figures go into one geometry: the outer rounded rectangle with the full radii,
    /// and an inner one inset by BorderThickness. StreamGeometry's default EvenOdd fill rule leaves
    /// their overlap unfilled, so BorderBrush paints only the ring, and the null pen adds no
    /// stroke.
    /// </summary>
    private void OnRenderBorder(DrawingContext drawingContext, Rect borderArea, Thickness borderThickness, CornerRadius cornerRadius)
    {
      var streamGeometry = new StreamGeometry();

      using (StreamGeometryContext streamGeometryContext = streamGeometry.Open())
      {
        double R, r;
        // The outer figure uses the unreduced corner radii; a zero radius makes the arcs
        // degenerate into sharp corners.
        streamGeometryContext.BeginFigure(new Point(borderArea.Left + cornerRadius.TopLeft, borderArea.Top), true, true);
        streamGeometryContext.LineTo(new Point(borderArea.Right - cornerRadius.TopRight, borderArea.Top), false, true);
        streamGeometryContext.ArcTo(new Point(borderArea.Right, borderArea.Top + cornerRadius.TopRight), new Size(cornerRadius.TopRight, cornerRadius.TopRight), 90, false, SweepDirection.Clockwise, false, true);
        streamGeometryContext.LineTo(new Point(borderArea.Right, borderArea.Bottom - cornerRadius.BottomRight), false, true);
        streamGeometryContext.ArcTo(new Point(borderArea.Right - cornerRadius.BottomRight, borderArea.Bottom), new Size(cornerRadius.BottomRight, cornerRadius.BottomRight), 90, false, SweepDirection.Clockwise, false, true);
        streamGeometryContext.LineTo(new Point(borderArea.Left + cornerRadius.BottomLeft, borderArea.Bottom), false, true);
        streamGeometryContext.ArcTo(new Point(borderArea.Left, borderArea.Bottom - cornerRadius.BottomLeft), new Size(cornerRadius.BottomLeft, cornerRadius.BottomLeft), 90, false, SweepDirection.Clockwise, false, true);
        streamGeometryContext.LineTo(new Point(borderArea.Left, borderArea.Top + cornerRadius.TopLeft), false, true);
        streamGeometryContext.ArcTo(new Point(borderArea.Left + cornerRadius.TopLeft, borderArea.Top), new Size(cornerRadius.TopLeft, cornerRadius.TopLeft), 90, false, SweepDirection.Clockwise, false, true);

        // Math.Max keeps the inner start point from falling outside the inner edge when the radius
        // is small. For example, radius 0 and left thickness 4 give max(2, 4)=4, which is exactly
        // the inner edge.
        streamGeometryContext.BeginFigure(new Point(borderArea.Left + Math.Max(cornerRadius.TopLeft + borderThickness.Left / 2, borderThickness.Left), borderArea.Top + borderThickness.Top), true, true);
        R = Math.Max(0, cornerRadius.TopRight - borderThickness.Right / 2);
        r = Math.Max(0, cornerRadius.TopRight - borderThickness.Top / 2);
        streamGeometryContext.LineTo(new Point(borderArea.Right - borderThickness.Right - R, borderArea.Top + borderThickness.Top), false, true);
        streamGeometryContext.ArcTo(new Point(borderArea.Right - borderThickness.Right, borderArea.Top + Math.Max(cornerRadius.TopRight + borderThickness.Top / 2, borderThickness.Top)), new Size(r, R), 90, false, SweepDirection.Clockwise, false, true);
        R = Math.Max(0, cornerRadius.BottomRight - borderThickness.Right / 2);
        r = Math.Max(0, cornerRadius.BottomRight - borderThickness.Bottom / 2);
        streamGeometryContext.LineTo(new Point(borderArea.Right - borderThickness.Right, borderArea.Bottom - borderThickness.Bottom - r), false, true);
        streamGeometryContext.ArcTo(new Point(borderArea.Right - Math.Max(cornerRadius.BottomRight + borderThickness.Right / 2, borderThickness.Right), borderArea.Bottom - borderThickness.Bottom), new Size(r, R), 90, false, SweepDirection.Clockwise, false, true);
        R = Math.Max(0, cornerRadius.BottomLeft - borderThickness.Left / 2);
        r = Math.Max(0, cornerRadius.BottomLeft - borderThickness.Bottom / 2);
        streamGeometryContext.LineTo(new Point(borderArea.Left + borderThickness.Left + R, borderArea.Bottom - borderThickness.Bottom), false, true);
        streamGeometryContext.ArcTo(new Point(borderArea.Left + borderThickness.Left, borderArea.Bottom - Math.Max(cornerRadius.BottomLeft + borderThickness.Bottom / 2, borderThickness.Bottom)), new Size(r, R), 90, false, SweepDirection.Clockwise, false, true);
        R = Math.Max(0, cornerRadius.TopLeft - borderThickness.Left / 2);
        r = Math.Max(0, cornerRadius.TopLeft - borderThickness.Top / 2);
        streamGeometryContext.LineTo(new Point(borderArea.Left + borderThickness.Left, borderArea.Top + borderThickness.Top + r), false, true);
        streamGeometryContext.ArcTo(new Point(borderArea.Left + Math.Max(cornerRadius.TopLeft + borderThickness.Left / 2, borderThickness.Left), borderArea.Top + borderThickness.Top), new Size(r, R), 90, false, SweepDirection.Clockwise, false, true);
      }
      streamGeometry.Freeze();

      drawingContext.DrawGeometry(BorderBrush, null, streamGeometry);
    }

    /// <summary>
    /// backgroundArea is the area inside the border, and any clip is already pushed by OnRender. A
    /// derived class can override this to paint something other than a plain rectangle.
    /// </summary>
    protected virtual void OnRenderBackground(DrawingContext drawingContext, Rect backgroundArea)
    {
      drawingContext.DrawRectangle(Background, null, backgroundArea);
    }

    /// <summary>
    /// The static callbacks only forward to the instance handlers so that derived classes in this
    /// assembly can override the reaction.
    /// </summary>
    private static void OnBackgroundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      (d as C1Border).OnBackgroundChanged();
    }

    private static void OnBorderThicknessChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      (d as C1Border).OnBorderThicknessChanged();
    }

    private static void OnBorderBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      (d as C1Border).OnBorderColorChanged();
    }

    private static void OnPaddingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      (d as C1Border).OnPaddingChanged();
    }

    /// <summary>
    /// Switches the content between direct hosting and hosting inside a ContentPresenter, so that a
    /// clip can be applied only while corners are rounded.
    /// </summary>
    private void OnCornerRadiusChanged()
    {
      if (!NeedsClippingContent)
      {
        if (_contentPresenter != null)
        {
          // The presenter is taken out of the tree and its Content cleared before _content is
          // added back as a direct visual child, because a visual cannot have two parents.
          RemoveVisualChild(_contentPresenter);
          RemoveLogicalChild(_contentPresenter);
          _contentPresenter.Content = null;
          _contentPresenter = null;
          AddVisualChild(_content);
        }
      }
      else
      {
        if (_contentPresenter == null)
        {
          // _content must leave the control's visual children before the presenter can take it as
          // its Content.
          RemoveVisualChild(_content);
          _contentPresenter = new ContentPresenter();
          AddLogicalChild(_contentPresenter);
          AddVisualChild(_contentPresenter);
          _contentPresenter.Content = _content;
        }
      }

      // Needed in both branches, since the border and clip geometries depend on the radii even
      // when hosting does not change.
      ViewEx.InvalidateDrawing(this);
    }

    private void UpdateBorder()
    {
    }

    /// <summary>
    /// Each of these handlers only requests a redraw; derived classes can add work by overriding
    /// them.
    /// </summary>
    internal virtual void OnBackgroundChanged()
    {
      ViewEx.InvalidateDrawing(this);
    }

    internal virtual void OnPaddingChanged()
    {
      ViewEx.InvalidateDrawing(this);
    }

    internal virtual void OnBorderThicknessChanged()
    {
      ViewEx.InvalidateDrawing(this);
    }

    internal virtual void OnBorderAligmentChanged()
    {
      ViewEx.InvalidateDrawing(this);
    }

    internal virtual void OnBorderColorChanged()
    {
      ViewEx.InvalidateDrawing(this);
    }
  }
}

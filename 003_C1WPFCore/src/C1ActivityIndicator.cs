namespace C1.WPF.Core
{
    using global::System.ComponentModel;
    using global::System.Windows;
    using global::System.Windows.Controls;

    /// <summary>
    /// Represents activity indicator.
    /// </summary>
    public class C1ActivityIndicator : Control, INotifyPropertyChanged
    {
        /// <summary>
        /// Gets Diameter of the ellipse in the indicator.
        /// </summary>
        public double EllipseDiameter { get; private set; } = 8;
        /// <summary>
        /// Gets offset of the ellipse in the indicator.
        /// </summary>
        public Thickness EllipseOffset { get; private set; } = new Thickness(0, 0, 0, 0);

        /// <summary>
        /// Initializes a new instance of the <see cref="C1ActivityIndicator"/> class.
        /// </summary>
        public C1ActivityIndicator()
        {
            DefaultStyleKey = typeof(C1ActivityIndicator);
        }

        /// <summary>
        /// The on property changed event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Method invoked when property value is changed.
        /// </summary>
        /// <param name="propertyName"></param>
        protected void OnPropertyChanged(string propertyName)
        {
            // The size values are plain properties with private setters, so changes are reported
            // through this event rather than through dependency properties.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Invoked whenever application code or internal processes (such
        /// as a rebuilding layout pass) call
        /// <see cref="M:System.Windows.Controls.Control.ApplyTemplate" />.  In
        /// simplest terms, this means the method is called just before a UI
        /// element displays in an application.  For more information, see
        /// Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The control enters the "Active" state each time a template is applied; nothing in
            // this class leaves it.
            VisualStateManager.GoToState(this, "Active", true);
        }

        /// <summary>
        /// When the render size is changed, recalculate the diameter.
        /// </summary>
        /// <param name="sizeInfo">The size info.</param>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // Sizes come from the smaller side. Example: 80x40 gives min 40 and diameter 5. The
            // offset is left (80-40)/2 = 20 and top 40/2 = 20, so a min-sized square is centred
            // horizontally.
            var min = global::System.Math.Min(sizeInfo.NewSize.Width, sizeInfo.NewSize.Height);
            EllipseDiameter = min / 8;
            EllipseOffset = new Thickness((sizeInfo.NewSize.Width - min) / 2, sizeInfo.NewSize.Height / 2, 0, 0);
            OnPropertyChanged(nameof(EllipseDiameter));
            OnPropertyChanged(nameof(EllipseOffset));
        }
    }
}

/*
 * Computes a corner radius for a scroll bar part from two source radii and four per-corner flags.
 * All six dependency properties share one change callback, which raises PropertyChanged for
 * Output. Output is not stored; it is rebuilt from the current values on every read, so a binding
 * to Output refreshes whenever any input changes.
 */
using System;
using System.Windows;
using System.ComponentModel;

#nullable enable

namespace C1.WPF.Core
{
    public class ScrollBarCornerRadiusBuilder : FrameworkElement, INotifyPropertyChanged
    {
        /// <summary>
        /// When true, this corner takes the larger of the two radii for that corner; when false, it
        /// keeps the button radius unchanged.
        /// </summary>
        public bool TopLeft
        {
            get { return (bool)GetValue(TopLeftProperty); }
            set { SetValue(TopLeftProperty, value); }
        }
        public static readonly DependencyProperty TopLeftProperty =
            DependencyProperty.Register("TopLeft", typeof(bool), typeof(ScrollBarCornerRadiusBuilder),
            new PropertyMetadata(false, OnDependencyPropertyChanged));

        public bool TopRight
        {
            get { return (bool)GetValue(TopRightProperty); }
            set { SetValue(TopRightProperty, value); }
        }
        public static readonly DependencyProperty TopRightProperty =
            DependencyProperty.Register("TopRight", typeof(bool), typeof(ScrollBarCornerRadiusBuilder),
            new PropertyMetadata(false, OnDependencyPropertyChanged));

        public bool BottomLeft
        {
            get { return (bool)GetValue(BottomLeftProperty); }
            set { SetValue(BottomLeftProperty, value); }
        }
        public static readonly DependencyProperty BottomLeftProperty =
            DependencyProperty.Register("BottomLeft", typeof(bool), typeof(ScrollBarCornerRadiusBuilder),
            new PropertyMetadata(false, OnDependencyPropertyChanged));

        public bool BottomRight
        {
            get { return (bool)GetValue(BottomRightProperty); }
            set { SetValue(BottomRightProperty, value); }
        }
        public static readonly DependencyProperty BottomRightProperty =
            DependencyProperty.Register("BottomRight", typeof(bool), typeof(ScrollBarCornerRadiusBuilder),
            new PropertyMetadata(false, OnDependencyPropertyChanged));

        /// <summary>
        /// Only consulted for corners whose flag is set; otherwise its value has no effect on
        /// Output.
        /// </summary>
        public CornerRadius ScrollBarCornerRadius
        {
            get { return (CornerRadius)GetValue(ScrollBarCornerRadiusProperty); }
            set { SetValue(ScrollBarCornerRadiusProperty, value); }
        }
        public static readonly DependencyProperty ScrollBarCornerRadiusProperty =
            DependencyProperty.Register("ScrollBarCornerRadius", typeof(CornerRadius), typeof(ScrollBarCornerRadiusBuilder),
            new PropertyMetadata(default(CornerRadius), OnDependencyPropertyChanged));

        public CornerRadius ButtonCornerRadius
        {
            get { return (CornerRadius)GetValue(ButtonCornerRadiusProperty); }
            set { SetValue(ButtonCornerRadiusProperty, value); }
        }
        public static readonly DependencyProperty ButtonCornerRadiusProperty =
            DependencyProperty.Register("ButtonCornerRadius", typeof(CornerRadius), typeof(ScrollBarCornerRadiusBuilder),
            new PropertyMetadata(default(CornerRadius), OnDependencyPropertyChanged));

        /// <summary>
        /// For each corner, a set flag picks Math.Max of the scroll bar radius and the button
        /// radius; otherwise the button radius is used alone. Example: ScrollBarCornerRadius 8,
        /// ButtonCornerRadius 2 and only TopLeft set gives (8,2,2,2), listed in CornerRadius order
        /// top-left, top-right, bottom-right, bottom-left.
        /// </summary>
        public CornerRadius Output
        {
            get
            {
                return new CornerRadius(
                    TopLeft ? Math.Max(ScrollBarCornerRadius.TopLeft, ButtonCornerRadius.TopLeft) : ButtonCornerRadius.TopLeft,
                    TopRight ? Math.Max(ScrollBarCornerRadius.TopRight, ButtonCornerRadius.TopRight) : ButtonCornerRadius.TopRight,
                    BottomRight ? Math.Max(ScrollBarCornerRadius.BottomRight, ButtonCornerRadius.BottomRight) : ButtonCornerRadius.BottomRight,
                    BottomLeft ? Math.Max(ScrollBarCornerRadius.BottomLeft, ButtonCornerRadius.BottomLeft) : ButtonCornerRadius.BottomLeft);
            }
        }

        /// <summary>
        /// Needed because Output is a computed CLR property, which the dependency property system
        /// cannot notify about on its own.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;
        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Every input property routes here. It only signals that Output must be read again,
        /// because Output has no backing field to invalidate.
        /// </summary>
        private static void OnDependencyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs a)
        {
            (d as ScrollBarCornerRadiusBuilder)!.RaisePropertyChanged("Output");
        }
    }
}

using System;
using System.Windows;
using System.Windows.Controls;

namespace C1.WPF.Core
{
    /// <summary>
    /// Represents the base class of icons.
    /// </summary>
    public abstract class C1Icon : Control, IDependencyObject, ICloneable
    {
        #region ** Fields

        /// <summary>
        /// The default width of an icon.
        /// </summary>
        protected static double DEFAULT_WIDTH = 40.0;

        /// <summary>
        /// The default height of an icon.
        /// </summary>
        protected static double DEFAULT_HEIGHT = 40.0;

        #endregion

        #region ** Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="C1Icon"/> class.
        /// </summary>
        public C1Icon()
        {
            InitializeModel();
        }

        private void InitializeModel()
        {
            // Icons are not tab stops, so keyboard focus passes over them.
            IsTabStop = false;
        }

        #endregion

        #region ** Overrides

        /// <summary>
        /// Builds the visual tree for the control when a new template is applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            InitializeUI();
        }

        /// <summary>
        /// Initializes the elements of the applied template.
        /// </summary>
        protected virtual void InitializeUI()
        {
        }

        /// <summary>
        /// Releases the elements of the applied template.
        /// </summary>
        protected virtual void FinalizeUI()
        {
        }

        /// <summary>
        /// Measures the icon, fitting its default size into the available size.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            // Scales the 40x40 default down uniformly and never up. Example: an available size of
            // 100x20 gives scaleX 1 and scaleY 0.5, so the result is 20x20. An infinite available
            // size gives 40x40.
            double scaleX = Math.Min(1.0, availableSize.Width / DEFAULT_WIDTH);
            double scaleY = Math.Min(1.0, availableSize.Height / DEFAULT_HEIGHT);
            double scale = Math.Min(scaleX, scaleY);
            var size = new Size(DEFAULT_WIDTH * scale, DEFAULT_HEIGHT * scale);
            // Template content is measured within the fitted size. Its own desired size is
            // ignored.
            base.MeasureOverride(size);
            return size;
        }

        #endregion

        #region ** Public Methods

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        public C1Icon Clone()
        {
            // Each derived icon returns a copy of its own concrete type from CloneOverride.
            return CloneOverride();
        }

        #endregion

        #region ** Internal Methods

        internal void SetRenderSize(double width, double height)
        {
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Creates a copy of the current instance.
        /// </summary>
        protected abstract C1Icon CloneOverride();

        /// <summary>
        /// The explicit ICloneable member routes to the same typed copy.
        /// </summary>
        object ICloneable.Clone()
        {
            return Clone();
        }

        #endregion
    }
}

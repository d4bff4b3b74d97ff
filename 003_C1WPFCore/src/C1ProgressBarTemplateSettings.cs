/*
 * Supplies size-dependent layout numbers from a C1ProgressBar to its template through bindings.
 * Every property is computed on read from the bar's current ActualWidth, padding, border and
 * value; nothing is cached. The constructor hooks SizeChanged and ValueChanged and raises
 * PropertyChanged for the names that depend on each, so bindings read the values again. Several
 * values switch between three width bands: up to 180, above 280, and in between.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;

namespace C1.WPF.Core
{
    using MyClass = C1ProgressBarTemplateSettings;

    public class C1ProgressBarTemplateSettings : INotifyPropertyChanged
    {
        private C1ProgressBar _progressBar;

        internal C1ProgressBarTemplateSettings(C1ProgressBar progressBar)
        {
            _progressBar = progressBar;
            // The anonymous handlers are never detached, so they stay attached for the bar's
            // lifetime.
            _progressBar.SizeChanged += delegate
            {
                RaisePropertyChanged("EllipseDiameter");
                RaisePropertyChanged("EllipseOffset");
                RaisePropertyChanged("ContainerAnimationStartPosition");
                RaisePropertyChanged("ContainerAnimationEndPosition");
                RaisePropertyChanged("EllipseAnimationWellPosition");
                RaisePropertyChanged("EllipseAnimationEndPosition");
                RaisePropertyChanged("IndicatorLengthDelta");
                RaisePropertyChanged("IndicatorWidth");
 
                // Clipping to the bar's own bounds hides content positioned outside it, such as
                // the negative container start positions below.
                _progressBar.Clip = new RectangleGeometry() 
                { 
                    Rect = new Rect(0, 0, _progressBar.ActualWidth, _progressBar.ActualHeight) 
                };
            };

            // Only IndicatorWidth depends on Value, so it is the only name raised here.
            _progressBar.ValueChanged += delegate
            {
                RaisePropertyChanged("IndicatorWidth");
            };
        }

        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// The inner width (never below zero) is scaled by the value's fraction of the range. For
        /// example, width 200 with 1-unit borders gives 198, and Value 25 in 0..100 gives 49.5.
        /// When Maximum equals Minimum the double division yields NaN or an infinity rather than
        /// throwing.
        /// </summary>
        public double IndicatorWidth
        {
            get
            {
                var padding = _progressBar.Padding;
                var borderThickness = _progressBar.BorderThickness;

                return Math.Max(0, _progressBar.ActualWidth - padding.Left - padding.Right - borderThickness.Left - borderThickness.Right) *
                    (_progressBar.Value - _progressBar.Minimum) / (_progressBar.Maximum - _progressBar.Minimum);
            }
        }

        public double EllipseDiameter
        {
            get
            {
                // Width exactly 180 falls in the smallest band and exactly 280 in the middle band.
                if (_progressBar.ActualWidth <= 180)
                {
                    return 4;
                }
                else if (_progressBar.ActualWidth > 280)
                {
                    return 6;
                }
                else
                {
                    return 5;
                }
            }
        }

        public double EllipseOffset
        {
            get
            {
                if (_progressBar.ActualWidth <= 180)
                {
                    return 4;
                }
                else if (_progressBar.ActualWidth > 280)
                {
                    return 9;
                }
                else
                {
                    return 7;
                }
            }
        }

        public double ContainerAnimationStartPosition
        {
            get
            {
                if (_progressBar.ActualWidth <= 180)
                {
                    return -34;
                }
                else if (_progressBar.ActualWidth > 280)
                {
                    return -63;
                }
                else
                {
                    return -50.5;
                }
            }
        }

        /// <summary>
        /// Shifted by the band's start position, e.g. width 200 gives 200 / 2.297677 - 50.5, about
        /// 36.55.
        /// </summary>
        public double ContainerAnimationEndPosition
        {
            get
            {
                return _progressBar.ActualWidth / 2.297677 + ContainerAnimationStartPosition;
            }
        }

        public double EllipseAnimationWellPosition
        {
            get
            {
                // Width 300 gives 100 here and 200 for EllipseAnimationEndPosition.
                return _progressBar.ActualWidth / 3;
            }
        }

        public double EllipseAnimationEndPosition
        {
            get
            {
                return EllipseAnimationWellPosition * 2;
            }
        }

        public double IndicatorLengthDelta
        {
            get
            {
                // Evaluates to zero for any finite width.
                return _progressBar.ActualWidth * 0.0;
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}

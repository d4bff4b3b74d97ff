/*
 * Answers device questions for the WPF platform: the platform name, device type and orientation
 * are fixed values, and display density comes from the DPI of the application's main window.
 */
using System.Windows;
using System.Windows.Media;

namespace C1.WPF.Core
{
    internal static class DeviceEx
    {
        // platform
        public const string iOS = "iOS";
        public const string Android = "Android";
        public const string UWP = "UWP";
        public const string WinUI = "WinUI";
        public const string WPF = "WPF";
        public const string BLAZOR = "BLAZOR";

        public static string RuntimePlatform
        {
            get
            {
                return WPF;
            }
        }

        public static DeviceType DeviceType
        {
            get
            {
                return DeviceType.Desktop;
            }
        }

        public static DeviceOrientation DeviceOrientation
        {
            get
            {
                return DeviceOrientation.Landscape;
            }
        }

        /// <summary>
        /// PixelsPerDip is 1 at 96 DPI and 1.5 at 150% scaling; 1 is returned while there is no
        /// main window.
        /// </summary>
        public static double ScreenDensity
        {
            get
            {
                if (Application.Current.MainWindow == null)
                    return 1;
                return VisualTreeHelper.GetDpi(Application.Current.MainWindow).PixelsPerDip;
            }
        }

        /// <summary>
        /// Horizontal pixels per inch of the main window's display, 144 at 150% scaling, or 96
        /// while there is no main window.
        /// </summary>
        public static float ScreenPPI
        {
            get
            {
                if (Application.Current.MainWindow == null)
                    return 96;
                return (float)VisualTreeHelper.GetDpi(Application.Current.MainWindow).PixelsPerInchX;
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using GrapeCity.Common;
using GrapeCity.Common.Resources;

namespace C1.Util.Licensing
{
    /// <summary>
    /// The licence check that every control runs in its constructor.
    /// </summary>
    internal static class LicenseHelper
    {
        private static readonly HashSet<Type> _notifiedProducts = new HashSet<Type>();

        /// <summary>
        /// Reads the runtime licence of the product that type belongs to and, the first time in a
        /// run that a control of that product is made, posts its licence dialog to the current
        /// dispatcher, so that it opens when the dispatcher next runs and never inside a layout
        /// pass. No state of a licence read here counts as licensed (see LicenseData.State), so
        /// the dialog always shows once; the program goes on when it is closed.
        /// </summary>
        internal static void Validate(Type type, object instance)
        {
            if (type.Assembly.GetName().Name == "C1.WPF.Input")
                Validate<InputProduct>(type, instance);
            else
                Validate<CoreProduct>(type, instance);
        }

        private static void Validate<T>(Type type, object instance)
            where T : Product, new()
        {
            var license = GcLicenseManager<T>.RunTimeLicense;
            lock (_notifiedProducts)
            {
                if (!_notifiedProducts.Add(typeof(T)))
                    return;
            }
            var provider = new LicenseProvider<T>(type.Assembly);
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => provider.ShowLicenseDialog(license, instance)));
        }
    }

    /// <summary>
    /// The core controls (C1.WPF.Core).
    /// </summary>
    internal sealed class CoreProduct : Product
    {
        public override Guid Guid { get; } = new Guid("6d1f3c58-2b7e-4a9d-9c41-0e85b7f2a310");
    }

    /// <summary>
    /// The input controls (C1.WPF.Input).
    /// </summary>
    internal sealed class InputProduct : Product
    {
        public override Guid Guid { get; } = new Guid("b48e0a27-95c3-4f16-8d2a-73c9e6154fd8");
    }

    /// <summary>
    /// Shows the WPF licence dialog; its About button names the control's assembly and version.
    /// </summary>
    internal sealed class LicenseProvider<T> : WPFLicenseProvider<T>
        where T : Product, new()
    {
        private readonly Assembly _assembly;

        public LicenseProvider(Assembly assembly)
        {
            _assembly = assembly;
        }

        protected override void ShowAboutBox()
        {
            var name = _assembly.GetName();
            MessageBox.Show(name.Name + " " + name.Version, LicenseResource.GetDialogTitle(), MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}

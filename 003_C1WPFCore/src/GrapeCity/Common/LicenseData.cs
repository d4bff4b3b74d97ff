using System;

namespace GrapeCity.Common
{
    internal interface ILicenseData<T>
        where T : Product, new()
    {
        bool IsRuntime { get; }

        ActivationState State { get; }

        int GetLeftDays();

        DateTime BaseDate { get; }

        string MachineName { get; }

        string SerialKey { get; }
    }

    /// <summary>
    /// A licence as read from a licence file, or the empty one GcLicenseManager makes when there
    /// is none.
    /// </summary>
    internal class LicenseData<T> : ILicenseData<T>
        where T : Product, new()
    {
        public LicenseData(string serialKey, bool isRuntime, DateTime baseDate)
        {
            SerialKey = serialKey;
            IsRuntime = isRuntime;
            BaseDate = baseDate;
        }

        public string SerialKey { get; }

        public bool IsRuntime { get; }

        public DateTime BaseDate { get; }

        public string MachineName => Environment.MachineName;

        /// <summary>
        /// The features a verified serial key grants. No key is verified in this library, so none.
        /// </summary>
        public string Features => null;

        /// <summary>
        /// Without a serial key the product is unlicensed. The check that would verify a key is not
        /// part of this library, so a key that is present counts as invalid.
        /// </summary>
        public ActivationState State => string.IsNullOrEmpty(SerialKey) ? ActivationState.UnlicensedVersion : ActivationState.InvalidLicense;

        /// <summary>
        /// No state here has a trial period running, so no days are left.
        /// </summary>
        public int GetLeftDays() => 0;
    }
}

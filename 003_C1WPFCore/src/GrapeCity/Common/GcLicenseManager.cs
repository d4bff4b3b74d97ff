/*
 * Finds a runtime license for product type T by scanning embedded resources whose names end in
 * ".gclicx" in loaded assemblies, and caches the result per thread. RunTimeLicense calls
 * GetRunTimeLicenseNative, which searches the entry assembly first, then license targets prefixed
 * with the entry assembly's name, then any assembly. Each candidate passes through
 * GetRunTimeLicenseNativeCore, GetRunTimeLicenseNativeFromStream and ParseNativeLicenseData.
 * VerifyTargetName then checks the license's target name against the assembly. When nothing
 * matches, a LicenseData with no serial key is cached, so later reads on that thread skip the
 * search.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.IO;

namespace GrapeCity.Common
{
    internal static class GcLicenseManager<T>
        where T : Product, new()
    {
        /// <summary>
        /// Because of ThreadStatic, each thread starts with null here and runs the full assembly
        /// search on its first read.
        /// </summary>
        [ThreadStatic]
        static LicenseData<T> _runTimeLicense;

        [global::System.Reflection.Obfuscation(Exclude = true)]
        public static LicenseData<T> RunTimeLicense
        {
            get
            {
                if (_runTimeLicense == null)
                {
                    LicenseData<T> rlicense = null;
                    if (rlicense == null)
                    {
                        rlicense = GetRunTimeLicenseNative(new T());
                    }
                    if (rlicense == null)
                    {
                        // The fallback has a null serial key, the runtime flag set and
                        // DateTime.MinValue as base date; being non-null, it stops the search from
                        // repeating on this thread.
                        rlicense = new LicenseData<T>(null, true, DateTime.MinValue);
                    }

                    _runTimeLicense = rlicense;
                }
                return _runTimeLicense;
            }
        }

        private static DateTime ParseProductData(Guid guid, string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return DateTime.MinValue;
            }

            DateTime ret = DateTime.MinValue;
            try
            {
                Guid g1 = guid;
                Guid g2 = Guid.Parse(data);

                byte[] gb1 = g1.ToByteArray();
                byte[] gb2 = g2.ToByteArray();

                long rndata = 0;
                for (var index = 0; index < 8; index++)
                {
                    long rndb = 0xff;
                    if ((gb1[index * 2 + 0] ^ gb2[index * 2 + 0]) == (gb1[index * 2 + 1] ^ gb2[index * 2 + 1]))
                    {
                        rndb = (byte)(gb1[index * 2 + 0] ^ gb2[index * 2 + 0]);
                    }
                    rndata |= ((rndb) & 0xff) << (8 * index);
                }

                ret = DateTime.FromBinary(rndata);
            }
            catch
            {
                // nothing to do.
            }
            return ret;
        }

        private static LicenseData<T> GetRunTimeLicenseNative(T product)
        {
            // GetEntryAssembly can return null, and then only the domain-wide search without a
            // prefix or plugin check is done.
            Assembly ea = Assembly.GetEntryAssembly();
            if (ea != null)
            {
                // enum self.
                LicenseData<T> lic = GetRunTimeLicenseNativeCore(product, ea, null);
                if (lic != null)
                {
                    return lic;
                }

                // enum same name prefix.
                lic = GetRunTimeLicenseNativeFromDomain(product, ea.GetName().Name + ".");
                if (lic != null)
                {
                    return lic;
                }


                // enum no name prefix.
                lic = GetRunTimeLicenseNativeFromDomain(product, null);
                if (lic != null)
                {
                    if (!product.AllowLicenseInLibrary)
                    {
                        string features = lic.Features;
                        if (string.IsNullOrEmpty(features) || !features.Contains("[plugin-lic]"))
                        {
                            return null;
                        }
                    }
                }
                return lic;
            }
            else
            {
                return GetRunTimeLicenseNativeFromDomain(product, null);
            }
        }

        private static LicenseData<T> GetRunTimeLicenseNativeFromDomain(T product, string targetPrefix)
        {
            // Assemblies are tried in the order the domain returns them, and the first match wins.
            foreach (var target in AppDomain.CurrentDomain.GetAssemblies())
            {
                LicenseData<T> license = GetRunTimeLicenseNativeCore(product, target, targetPrefix);
                if (license != null)
                {
                    return license;
                }
            }

            return null;
        }

        private static LicenseData<T> GetRunTimeLicenseNativeCore(T product, Assembly target, string targetPrefix)
        {
            LicenseData<T> lic = null;
            // Dynamic assemblies are skipped before their manifest resources are listed.
            if (target.IsDynamic)
            {
                return lic;
            }
            foreach (var licfilePath in target.GetManifestResourceNames())
            {
                // The ".gclicx" ending is matched regardless of case.
                if (licfilePath.EndsWith(".gclicx", StringComparison.OrdinalIgnoreCase))
                {
                    // Any exception from opening or parsing a resource, such as a malformed number
                    // or Base64 field, is swallowed, and the loop moves on to the next license
                    // resource.
                    try
                    {
                        Stream strm = target.GetManifestResourceStream(licfilePath);
                        lic = GetRunTimeLicenseNativeFromStream(product, target, targetPrefix, strm);
                    }
                    catch
                    {
                    }
                    if (lic != null)
                    {
                        break;
                    }
                }
            }
            return lic;
        }

        private static LicenseData<T> GetRunTimeLicenseNativeFromStream(T product, Assembly target, string targetPrefix, Stream stream)
        {
            var licenseLines = new List<string>();
            // Disposing the reader also disposes the resource stream.
            using (var liccontent = new StreamReader(stream))
            {
                while (!liccontent.EndOfStream)
                {
                    licenseLines.Add(liccontent.ReadLine());
                }
            }

            // Guid.ToString gives the hyphenated 36-character form, which is matched
            // case-insensitively at the start of each line; only the first matching line is
            // parsed.
            string gsearch = product.Guid.ToString(); // a team license file always contains all products. so search quickly by guid at first.

            string targetLicenseLine = null;
            foreach (var licenseLine in licenseLines)
            {
                if (!string.IsNullOrEmpty(licenseLine) && licenseLine.StartsWith(gsearch, StringComparison.OrdinalIgnoreCase))
                {
                    targetLicenseLine = licenseLine;
                    break;
                }
            }

            if (!string.IsNullOrEmpty(targetLicenseLine))
            {
                return ParseNativeLicenseData(target, targetPrefix, targetLicenseLine);
            }

            return null;
        }

        private static LicenseData<T> ParseNativeLicenseData(Assembly target, string targetPrefix, string licenseLine)
        {
            // A line needs exactly five ';'-separated fields: the product guid, the base date as a
            // DateTime.ToBinary value, the Base64 UTF-8 target name and two serial key parts;
            // fields "AB" and "CD" give the serial key "AB;CD".
            var licelems = licenseLine.Split(new char[] { ';' });
            if (licelems.Length != 5)
            {
                return null;
            }
            
            // long.Parse and Convert.FromBase64String throw on bad input, and the caller's catch
            // turns that into no license for this resource.
            DateTime basedate = DateTime.FromBinary(long.Parse(licelems[1]));
            string target2 = Encoding.UTF8.GetString(Convert.FromBase64String(licelems[2]));
            string serialkey = licelems[3] + ";" + licelems[4];

            // A target name lacking the required prefix rejects the line outright.
            if (!string.IsNullOrEmpty(targetPrefix))
            {
                if (target2.StartsWith(targetPrefix, StringComparison.OrdinalIgnoreCase))
                {
                    target2 = target2.Substring(targetPrefix.Length);
                }
                else
                {
                    return null;
                }
            }

            if (!VerifyTargetName(target, target2))
            {
                return null;
            }

            return new LicenseData<T>(serialkey, true, basedate);
        }

        private static bool VerifyTargetName(Assembly target, string targetName)
        {
            targetName = RemoveFileSuffix(targetName);
            // With an empty CodeBase, only the entry assembly can match, by comparing the target
            // name with the file name of the first command-line argument, suffix removed.
            if (string.IsNullOrEmpty(target.GetName().CodeBase))
            {
                if (target == Assembly.GetEntryAssembly()
                    && string.Compare(RemoveFileSuffix(new FileInfo(Environment.GetCommandLineArgs()[0]).Name), targetName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return true;
                }
            }
            else
            {
                // Otherwise, any loaded module whose name minus .exe or .dll equals the target
                // name, ignoring case, counts as a match.
                foreach (var module in target.GetLoadedModules())
                {
                    if (string.Compare(RemoveFileSuffix(module.Name), targetName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private static string RemoveFileSuffix(string filename)
        {
            // Only a trailing .exe or .dll is removed, in any case: "App.DLL" becomes "App", while
            // "App.config" is unchanged.
            if (filename.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) || filename.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
            {
                filename = filename.Substring(0, filename.Length - 4);
            }
            return filename;
        }
    }
}

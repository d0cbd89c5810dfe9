using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;

namespace Keysight.Ccl.Licensing
{
    internal static partial class ValidateSignatureMCXX
    {
        /// <summary>
        /// Verify the Digital signature of an assembly.
        /// Ensures the signers to be Agilent/Symantec.
        /// </summary> 
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", Justification = "For future expansion, and to avoid affecting existing code.")]
        internal static void ValidateAssembly(Assembly assembly, ValidationType v)
        {
            // cert2 may be unused due to exceptions. Avoid compiler 'never used' warning
#pragma warning disable 219
            X509Certificate2 cert2 = null;
#pragma warning restore 219


            // The cache is keyed by the assembly's hash code rather than the assembly itself, so
            // two assemblies with the same hash code share one cache entry.
            int assemblyHash = assembly.GetHashCode();

            // An assembly that has passed once is not checked again. Failed assemblies are never
            // added, so they are checked again on every call.
            if (assemblyVerified.Contains(assemblyHash))
            {
                return;
            }

            try
            {
                // The WinTrust check runs before the certificate is read, so a file whose
                // signature fails verification never reaches the issuer and subject checks.
                var embeddedSignatureIsValid = WinTrust.EmbeddedSignatureIsValid(assembly.Location);

                if (embeddedSignatureIsValid)
                {
                    cert2 = new X509Certificate2(assembly.Location);
                }
            }
#pragma warning disable 168
            catch (CryptographicException ex)
#pragma warning restore 168
            {
                // A certificate that cannot be read is handled like an unsigned file, and the
                // exception below reports both cases.
                cert2 = null;
            }

            if (cert2 == null)
            {
                throw new System.Security.SecurityException("Assembly " + assembly.GetName().Name + " does not appear to be signed with a valid digital certificate");
            }
            // check for issuer and subject
            var name = assembly.GetName().ToString();

            // Both the issuer and the subject must match, and either check throws before the
            // assembly is added to the cache.
            CheckMatchesForDN(name, "issuer", RexToCheckIssuer, cert2.Issuer);
            CheckMatchesForDN(name, "subject", RexToCheckSubject, cert2.Subject);

            // The assembly is recorded only after every check has passed.
            assemblyVerified.Add(assemblyHash);
        }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "Shared source file, used in some projects but not others.")]
        internal static void ValidateBinary(string path)
        {
            // Path lookups ignore case, so the same file spelled with different casing is
            // validated only once.
            if (verifiedFiles.ContainsKey(path) == false)
            {
                ValidateFile(path);
                // ValidateFile throws on failure, so only files that pass are recorded. The
                // dictionary is used as a set and its values are always null.
                verifiedFiles.Add(path, null);
            }
        }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "Shared source file, used in some projects but not others.")]
        internal static void ValidateFile(string path)
        {
            // cert2 may be unused due to exceptions. Avoid compiler 'never used' warning
#pragma warning disable 219
            X509Certificate2 cert2 = null;
#pragma warning restore 219

            // This becomes the inner exception of the SecurityException, so the cause of the
            // failure reaches the caller.
            Exception exception = null;

            var embeddedSignatureIsValid = WinTrust.EmbeddedSignatureIsValid(path);

            if (embeddedSignatureIsValid)
            {
                try
                {
                    cert2 = new X509Certificate2(path);
                }
                catch (CryptographicException ex)
                {
                    exception = ex;
                    cert2 = null;
                }
            }
            else
            {
                // Created straight after the WinTrust call, so it captures the last Win32 error
                // that call set.
                exception = new Win32Exception();
            }

            // Only the file name goes into the messages, not the full path.
            var fileName = Path.GetFileName(path);
            if (cert2 == null)
            {
                throw new System.Security.SecurityException("File " + fileName + " does not appear to be signed with a valid digital certificate", exception);
            }
            // check for issuer
            CheckMatchesForDN(fileName, "issuer", RexToCheckIssuer, cert2.Issuer);
            // Unlike ValidateBinary, this method caches nothing, so every call checks the file
            // again.
            CheckMatchesForDN(fileName, "subject", RexToCheckSubject, cert2.Subject);
        }

        /// <summary>
        ///  Determine if the given DN matches the name given by the regular expression.
        /// </summary>
        /// <param name="name">Binary file that is getting checked.</param>
        /// <param name="type">subject/issuer</param>
        /// <param name="rex">Regular expression for comparison to the DN</param>
        /// <param name="dn">DN from the certificate</param>
        static void CheckMatchesForDN(string name, string type, Regex rex, string dn)
        {
            // Match the regular expression with the string.
            var match = rex.Match(dn);

            // Regular expression does not match the string.
            if (!match.Success || match.Length < 18)
            {
                // The message says "assembly" even when a plain file is being checked.
                throw new System.Security.SecurityException(String.Format(CultureInfo.InvariantCulture, "Cannot validate {0} for assembly: {1}.", type, name));
            }
        }

        // Issuer: 
        // CN=VeriSign Class 3 Code Signing 2010 CA, OU=Terms of use at https://www.verisign.com/rpa (c)10, OU=VeriSign Trust Network, O="VeriSign, Inc.", C=US
        static Regex RexToCheckIssuer = new Regex("O=\"?(VeriSign, Inc[.]|Symantec Corporation)[,\"]", RegexOptions.CultureInvariant);

        /// <summary>
        /// The optional quote and the trailing [,"] stop at the end of the organization value, so a
        /// longer name that merely begins with an accepted vendor name does not match.
        /// </summary>
        static Regex RexToCheckSubject = new Regex("O=\"?(Keysight Technologies, Inc[.]|Agilent Technologies, Incorporated)[,\"]", RegexOptions.CultureInvariant);

        /// <summary>
        /// This store List of assemblies that got verified for the siganture shortly before.
        /// </summary>
        static List<int> assemblyVerified = new List<int>();


        /// <summary>
        /// This store the Dictionary of the path of binaries that got verified for the siganture shortly before.
        /// </summary>
        static Dictionary<string, Object> verifiedFiles = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        [Flags]
        internal enum ValidationType
        {
            /// <summary>
            /// The values are bit flags and may be combined, for example self | caller = 5.
            /// </summary>
            self = 1,
            callee = 2,
            caller = 4
        }

        private static partial class WinTrust
        {
            private static class NativeMethods
            {
                [DllImport(@"wintrust.dll", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
                internal static extern unsafe int WinVerifyTrust(
                [In] void* hwnd,
                [In] _GUID* pgActionID,
                [In] _WINTRUST_DATA* pWVTData);
            }
        }
    }
}

/*
 * Tests that signature validation refuses an unsigned temporary file and the unsigned test
 * assembly. It also reaches the private distinguished-name check through reflection, showing that
 * it accepts matching issuer and subject names and rejects other organizations.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Security;
using System.Text.RegularExpressions;
using Keysight.Ccl.Licensing;
using Xunit;

namespace Security.Tests
{
    public class ValidateSignatureMCXXTests
    {
        [Fact]
        public void ValidateBinaryRefusesAnUnsignedFileOnEveryCall()
        {
            var path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, "not signed");
                // Runs twice to show the refusal is repeated, not given only on the first call.
                for (var call = 0; call < 2; call++)
                {
                    var ex = Assert.Throws<SecurityException>(() => ValidateSignatureMCXX.ValidateBinary(path));
                    // The message names only the file name, not the full temporary path.
                    Assert.Equal("File " + Path.GetFileName(path) + " does not appear to be signed with a valid digital certificate", ex.Message);
                    // The inner Win32Exception carries the error WinVerifyTrust set for the
                    // refused file.
                    Assert.IsType<Win32Exception>(ex.InnerException);
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ValidateAssemblyRefusesAnUnsignedAssembly()
        {
            var assembly = typeof(ValidateSignatureMCXXTests).Assembly;
            var ex = Assert.Throws<SecurityException>(() => ValidateSignatureMCXX.ValidateAssembly(assembly, ValidateSignatureMCXX.ValidationType.self));
            // The assembly is named by its simple name in the message.
            Assert.Equal("Assembly Security.Tests does not appear to be signed with a valid digital certificate", ex.Message);
        }

        [Fact]
        public void CheckMatchesForDNAcceptsOnlyTheAcceptedOrganizations()
        {
            var type = typeof(ValidateSignatureMCXX);
            var check = type.GetMethod("CheckMatchesForDN", BindingFlags.Static | BindingFlags.NonPublic);
            var issuer = (Regex)type.GetField("RexToCheckIssuer", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            var subject = (Regex)type.GetField("RexToCheckSubject", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            // Each call passes a.dll as the file name; a refused name surfaces wrapped in
            // TargetInvocationException by reflection.
            Action<string, Regex, string> checkDN = (kind, rex, dn) => check.Invoke(null, new object[] { "a.dll", kind, rex, dn });

            checkDN("issuer", issuer, "CN=VeriSign Class 3 Code Signing 2010 CA, OU=VeriSign Trust Network, O=\"VeriSign, Inc.\", C=US");
            checkDN("subject", subject, "CN=\"Keysight Technologies, Inc.\", O=\"Keysight Technologies, Inc.\", L=Santa Rosa, C=US");

            // The first name adds words after the accepted organization, so it checks that a close
            // match is still refused; the second is wholly different.
            foreach (var dn in new[] { "CN=Other, O=\"Keysight Technologies, Inc. Labs\", C=US", "CN=Other, O=Other Corporation, C=US" })
            {
                var ex = Assert.Throws<TargetInvocationException>(() => checkDN("subject", subject, dn));
                Assert.IsType<SecurityException>(ex.InnerException);
                Assert.Equal("Cannot validate subject for assembly: a.dll.", ex.InnerException.Message);
            }
        }
    }
}

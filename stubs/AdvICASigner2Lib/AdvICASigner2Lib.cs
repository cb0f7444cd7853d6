// Stand-in for the signer library AdvICASigner2Lib (registered as COM on Windows): the enums, the
// options, the licence file and the signer interfaces that VelmeVik calls, and nothing more.
using System;
using System.Runtime.InteropServices;

namespace AdvICASigner2Lib
{
    public enum asgSignatureStatuses
    {
        asgSignatureUnknownStatus,
        asgSignatureFailureValidation,
        asgSignatureInvalid,
        asgSignatureIncompleteValidation,
        asgSignatureValid
    }

    public enum asgPadesProfiles
    {
        // 0 is left for a signature whose /SubFilter is not known.
        asgPadesBasic = 1,
        asgPadesBES,
        asgPadesBESWithTimeStamp,
        asgPadesEPES,
        asgPadesDocTimeStamp,
        asgPadesLTV
    }

    public enum asgCryptFlags
    {
        asgCryptDefault
    }

    public enum asgLanguages
    {
        asgLangCZ,
        asgLangSK,
        asgLangEN
    }

    public enum asgEnvironment
    {
        asgEnvironmentDevelopment,
        asgEnvironmentTesting,
        asgEnvironmentProduction
    }

    public class Options
    {
        public asgCryptFlags CryptFlags { get; set; }
        public asgLanguages Language { get; set; }
    }

    public class LicenseFile
    {
        public asgEnvironment Environment { get; set; }

        public void Import(string base64License)
        {
            Convert.FromBase64String(base64License);
        }

        /// <summary>
        /// There is no licence authority here, so every licence is refused.
        /// </summary>
        public void Verify(string[] successfulCerts)
        {
            throw new COMException("The licence cannot be verified: no licence authority is available.", unchecked((int)0x80004005));
        }
    }

    public interface IPdfSigner
    {
        asgPadesProfiles PdfSignatureProfile { get; }
    }

    public interface ISigner
    {
        Certificate Certificate { get; }
        DateTime? SigningTimeLocal { get; }
        int SignatureTimeStampCount { get; }
        int SignatureTimeStampIndex { get; set; }
        TimeStamp SignatureTimeStamp { get; }
        asgSignatureStatuses SignatureStatus { get; }
        string SignatureErrorStatusStr { get; }
    }
}

using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace VelmeVik
{
    [ComVisible(true)]
    public enum Lang
    {
        Czech,
        Slovak,
        English
    }

    internal enum Msg
    {
        DocTS,
        Unknown,
        FailureValidation,
        IncompleteValidation,
        Invalid,
        Valid,
        SignatureProfile,
        SignerCertificate,
        Subject,
        SerialNumber,
        Issuer,
        SigningTime,
        OriginsFromSignerComputer,
        OriginsFromTimestamp,
        TimestampCertificate,
        SignatureValidity,
        Status,
        Reason,
        VerifyError,
        Error,
        Viewer,
        DocumentStatus,
        Signature,
        Confirm,
        Decline,
        Close
    }

    /// <summary>
    /// The user-facing texts in the language chosen through SetLanguage.
    /// </summary>
    internal static class Txt
    {
        #region Texts
        // Czech, Slovak and English, in the order of Lang.
        private static readonly Dictionary<Msg, string[]> Texts = new Dictionary<Msg, string[]>
        {
            [Msg.DocTS] = new[] { "Časové razítko dokumentu", "Časová pečiatka dokumentu", "Document timestamp" },
            [Msg.Unknown] = new[] { "Neznámý", "Neznámy", "Unknown" },
            [Msg.FailureValidation] = new[] { "Ověření selhalo", "Overenie zlyhalo", "Validation failed" },
            [Msg.IncompleteValidation] = new[] { "Neúplné ověření", "Neúplné overenie", "Incomplete validation" },
            [Msg.Invalid] = new[] { "Neplatný", "Neplatný", "Invalid" },
            [Msg.Valid] = new[] { "Platný", "Platný", "Valid" },
            [Msg.SignatureProfile] = new[] { "Profil podpisu", "Profil podpisu", "Signature profile" },
            [Msg.SignerCertificate] = new[] { "Certifikát podepisujícího", "Certifikát podpisovateľa", "Signer certificate" },
            [Msg.Subject] = new[] { "Subjekt", "Subjekt", "Subject" },
            [Msg.SerialNumber] = new[] { "Sériové číslo", "Sériové číslo", "Serial number" },
            [Msg.Issuer] = new[] { "Vydavatel", "Vydavateľ", "Issuer" },
            [Msg.SigningTime] = new[] { "Čas podpisu", "Čas podpisu", "Signing time" },
            [Msg.OriginsFromSignerComputer] = new[] { "Pochází z počítače podepisujícího", "Pochádza z počítača podpisovateľa", "Taken from the signer's computer" },
            [Msg.OriginsFromTimestamp] = new[] { "Pochází z časového razítka", "Pochádza z časovej pečiatky", "Taken from the timestamp" },
            [Msg.TimestampCertificate] = new[] { "Certifikát časového razítka", "Certifikát časovej pečiatky", "Timestamp certificate" },
            [Msg.SignatureValidity] = new[] { "Platnost podpisu", "Platnosť podpisu", "Signature validity" },
            [Msg.Status] = new[] { "Stav", "Stav", "Status" },
            [Msg.Reason] = new[] { "Důvod", "Dôvod", "Reason" },
            [Msg.VerifyError] = new[] { "Chyba při ověřování podpisů:", "Chyba pri overovaní podpisov:", "Signature verification failed:" },
            [Msg.Error] = new[] { "Chyba", "Chyba", "Error" },
            [Msg.Viewer] = new[] { "Prohlížeč dokumentu", "Prehliadač dokumentu", "Document viewer" },
            [Msg.DocumentStatus] = new[] { "Stav dokumentu", "Stav dokumentu", "Document status" },
            [Msg.Signature] = new[] { "Podpis", "Podpis", "Signature" },
            [Msg.Confirm] = new[] { "Potvrdit", "Potvrdiť", "Confirm" },
            [Msg.Decline] = new[] { "Odmítnout", "Odmietnuť", "Decline" },
            [Msg.Close] = new[] { "Zavřít", "Zavrieť", "Close" }
        };
        #endregion Texts

        public static Lang Language { get; set; } = Lang.Czech;

        public static string Get(Msg msg)
        {
            return Texts[msg][(int)Language];
        }
    }
}

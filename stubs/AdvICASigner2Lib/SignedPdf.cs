// Stand-in for the signer library AdvICASigner2Lib (registered as COM on Windows): verifies the
// PAdES signatures of a PDF with BouncyCastle and the machine's certificate store.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.Utilities.Encoders;
using Org.BouncyCastle.X509;
using X509Certificate2 = System.Security.Cryptography.X509Certificates.X509Certificate2;
using X509Chain = System.Security.Cryptography.X509Certificates.X509Chain;
using X509RevocationMode = System.Security.Cryptography.X509Certificates.X509RevocationMode;

namespace AdvICASigner2Lib
{
    public class SignedPdf
    {
        // From the worst status to the best; the document gets the worst of its signatures.
        private static readonly asgSignatureStatuses[] Ranking =
        {
            asgSignatureStatuses.asgSignatureInvalid,
            asgSignatureStatuses.asgSignatureFailureValidation,
            asgSignatureStatuses.asgSignatureIncompleteValidation,
            asgSignatureStatuses.asgSignatureValid
        };

        private readonly List<PdfSigner> _signers = new List<PdfSigner>();

        public int SignerCount => _signers.Count;
        public int SignerIndex { get; set; }
        public IPdfSigner Signer => _signers[SignerIndex];

        public asgSignatureStatuses VerifyPades(string base64Pdf)
        {
            byte[] pdf = Convert.FromBase64String(base64Pdf);
            string text = Encoding.GetEncoding(28591).GetString(pdf);
            bool ltv = text.Contains("/DSS");
            _signers.Clear();
            foreach (Match m in Regex.Matches(text, @"/ByteRange\s*\[\s*(\d+)\s+(\d+)\s+(\d+)\s+(\d+)\s*\]"))
            {
                int[] r = Enumerable.Range(1, 4).Select(i => int.Parse(m.Groups[i].Value)).ToArray();
                byte[] signedBytes = pdf.Skip(r[0]).Take(r[1]).Concat(pdf.Skip(r[2]).Take(r[3])).ToArray();
                // The hex string between the two ranges, without its angle brackets, is the CMS.
                string contents = text.Substring(r[0] + r[1] + 1, r[2] - r[0] - r[1] - 2);
                int start = Math.Max(0, text.LastIndexOf("obj", m.Index, StringComparison.Ordinal));
                int end = text.IndexOf("endobj", m.Index, StringComparison.Ordinal);
                string dictionary = text.Substring(start, (end < 0 ? text.Length : end) - start);
                string subFilter = Regex.Match(dictionary, @"/SubFilter\s*/([\w.]+)").Groups[1].Value;
                _signers.Add(new PdfSigner(signedBytes, contents, subFilter, ltv));
            }
            if (_signers.Count == 0)
            {
                throw new COMException("The document has no signature.", -2147209116);
            }
            SignerIndex = 0;
            return _signers.Select(s => s.SignatureStatus).OrderBy(s => Array.IndexOf(Ranking, s)).First();
        }
    }

    public class PdfSigner : IPdfSigner, ISigner
    {
        public asgPadesProfiles PdfSignatureProfile { get; }
        public Certificate Certificate { get; }
        public DateTime? SigningTimeLocal { get; }
        public int SignatureTimeStampCount => SignatureTimeStamp == null ? 0 : 1;
        public int SignatureTimeStampIndex { get; set; }
        public TimeStamp SignatureTimeStamp { get; }
        public asgSignatureStatuses SignatureStatus { get; }
        public string SignatureErrorStatusStr { get; } = "";

        internal PdfSigner(byte[] signedBytes, string contents, string subFilter, bool ltv)
        {
            // A document timestamp and an adbe.pkcs7.sha1 signature carry their content inside the CMS.
            bool docTimeStamp = subFilter == "ETSI.RFC3161";
            bool encapsulated = docTimeStamp || subFilter == "adbe.pkcs7.sha1";
            CmsSignedData cms;
            SignerInformation signerInfo;
            X509Certificate cert;
            try
            {
                byte[] cmsBytes = Hex.Decode(contents);
                cms = encapsulated ? new CmsSignedData(cmsBytes) : new CmsSignedData(new CmsProcessableByteArray(signedBytes), cmsBytes);
                signerInfo = cms.GetSignerInfos().GetSigners().First();
                cert = cms.GetCertificates().EnumerateMatches(signerInfo.SignerID).First();
                Certificate = new Certificate(cert);
                Org.BouncyCastle.Asn1.Cms.Attribute signingTime = signerInfo.SignedAttributes?[CmsAttributes.SigningTime];
                if (signingTime != null)
                {
                    SigningTimeLocal = Time.GetInstance(signingTime.AttrValues[0]).ToDateTime().ToLocalTime();
                }
                Org.BouncyCastle.Asn1.Cms.Attribute timeStamp = signerInfo.UnsignedAttributes?[PkcsObjectIdentifiers.IdAASignatureTimeStampToken];
                if (timeStamp != null)
                {
                    SignatureTimeStamp = new TimeStamp(new TimeStampToken(new CmsSignedData(Org.BouncyCastle.Asn1.Cms.ContentInfo.GetInstance(timeStamp.AttrValues[0]))));
                }
            }
            catch (Exception ex)
            {
                SignatureStatus = asgSignatureStatuses.asgSignatureFailureValidation;
                SignatureErrorStatusStr = ex.Message;
                return;
            }

            switch (subFilter)
            {
                case "adbe.pkcs7.detached":
                case "adbe.pkcs7.sha1":
                    PdfSignatureProfile = asgPadesProfiles.asgPadesBasic;
                    break;
                case "ETSI.CAdES.detached":
                    if (signerInfo.SignedAttributes?[PkcsObjectIdentifiers.IdAAEtsSigPolicyID] != null)
                    {
                        PdfSignatureProfile = asgPadesProfiles.asgPadesEPES;
                    }
                    else
                    {
                        PdfSignatureProfile = SignatureTimeStamp == null ? asgPadesProfiles.asgPadesBES : asgPadesProfiles.asgPadesBESWithTimeStamp;
                    }
                    break;
                case "ETSI.RFC3161":
                    PdfSignatureProfile = asgPadesProfiles.asgPadesDocTimeStamp;
                    break;
                default:
                    break;
            }
            if (ltv)
            {
                PdfSignatureProfile = asgPadesProfiles.asgPadesLTV;
            }

            try
            {
                if (!signerInfo.Verify(cert))
                {
                    SignatureErrorStatusStr = "The signature value does not match the signer certificate.";
                }
                else if (encapsulated && !ContentMatches(cms, docTimeStamp, signedBytes))
                {
                    SignatureErrorStatusStr = "The digest in the signature does not match the document.";
                }
            }
            catch (Exception ex)
            {
                SignatureErrorStatusStr = ex.Message;
            }
            if (SignatureErrorStatusStr != "")
            {
                SignatureStatus = asgSignatureStatuses.asgSignatureInvalid;
                return;
            }

            using (X509Chain chain = new X509Chain())
            {
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                foreach (X509Certificate extra in cms.GetCertificates().EnumerateMatches(null))
                {
                    chain.ChainPolicy.ExtraStore.Add(new X509Certificate2(extra.GetEncoded()));
                }
                bool trusted = chain.Build(new X509Certificate2(cert.GetEncoded()));
                SignatureStatus = trusted ? asgSignatureStatuses.asgSignatureValid : asgSignatureStatuses.asgSignatureIncompleteValidation;
                SignatureErrorStatusStr = trusted ? "" : string.Join("; ", chain.ChainStatus.Select(s => s.StatusInformation.Trim()));
            }
        }

        /// <summary>
        /// An encapsulated content must match the signed ranges: a document timestamp by its
        /// message imprint, an adbe.pkcs7.sha1 signature as their SHA-1 digest.
        /// </summary>
        private static bool ContentMatches(CmsSignedData cms, bool docTimeStamp, byte[] signedBytes)
        {
            if (docTimeStamp)
            {
                TimeStampToken token = new TimeStampToken(cms);
                byte[] imprint = DigestUtilities.CalculateDigest(token.TimeStampInfo.MessageImprintAlgOid, signedBytes);
                return Arrays.AreEqual(imprint, token.TimeStampInfo.GetMessageImprintDigest());
            }
            MemoryStream content = new MemoryStream();
            cms.SignedContent.Write(content);
            return Arrays.AreEqual(content.ToArray(), DigestUtilities.CalculateDigest("SHA1", signedBytes));
        }
    }

    public class Certificate
    {
        internal Certificate(X509Certificate cert)
        {
            X509Certificate2 certificate = new X509Certificate2(cert.GetEncoded());
            SerialNumberDec = cert.SerialNumber.ToString();
            SubjectStringX500 = certificate.Subject;
            IssuerStringX500 = certificate.Issuer;
        }

        public string SerialNumberDec { get; }
        public string SubjectStringX500 { get; }
        public string IssuerStringX500 { get; }
    }

    public class TimeStamp
    {
        internal TimeStamp(TimeStampToken token)
        {
            TimeLocal = token.TimeStampInfo.GenTime.ToLocalTime();
            TsaCertificate = new Certificate(token.GetCertificates().EnumerateMatches(token.SignerID).First());
        }

        public Certificate TsaCertificate { get; }
        public DateTime TimeLocal { get; }
    }
}

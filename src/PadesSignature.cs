/*
 * Turns one signature read from the signer library into plain properties and renders them as a
 * Windows Forms tree. The constructor copies certificate fields, times, the first signature
 * timestamp, the verification status and the PAdES profile out of the library object once, so
 * afterwards the object holds only strings, dates and local enums. The static mappers turn library
 * enums into local ones and local values into display text through Txt.Get, so most labels follow
 * the language currently set in Txt. ToTreeNode reads the stored properties and builds child nodes
 * in a fixed order.
 */
using System;
using System.Windows.Forms;

namespace VelmeVik
{
    public class PadesSignature
    {
        #region Public members
        /// <summary>
        /// Local profile set; Unknown is both the property default and the result for any library
        /// profile the constructor does not map.
        /// </summary>
        public enum SignatureProfileEnum
        {
            Unknown,
            PAdES_BES,
            PAdES_EPES,
            PAdES_BASIC,
            PAdES_DOCTS,
            PAdES_LTV
        }

        /// <summary>
        /// Local verification outcome, filled from the library status enum by
        /// AdvICaSignerSignatureStatusToLocal, where UnknownStatus also absorbs any unmapped value.
        /// </summary>
        public enum VerifyResult
        {
            UnknownStatus,
            FailureValidation,
            Invalid,
            IncompleteValidation,
            Valid
        }

        public SignatureProfileEnum SignatureProfile { get; set; } = SignatureProfileEnum.Unknown;
        /// <summary>
        /// Decimal serial number and X.500 subject and issuer of the signer certificate; any of
        /// them stays null if its read in the constructor throws.
        /// </summary>
        public string SignerSNDecStr { get; set; }
        public string SignerSubjectStr { get; set; }
        public string SignerIssuerStr { get; set; }
        /// <summary>
        /// Signer-supplied local time, shown in the tree only when the signature has no timestamp.
        /// </summary>
        public DateTime? SigningTime { get; set; }
        
        /// <summary>
        /// Set from the signature's timestamp count; when true, the TSS fields and TimeStampTime
        /// describe the first timestamp only.
        /// </summary>
        public bool IsTimestamped { get; set; }
        public string TSSSNDecStr { get; set; }
        public string TSSSubjectStr { get; set; }
        public string TSSIssuerStr { get; set; }
        public DateTime? TimeStampTime { get; set; }
        
        /// <summary>
        /// Status and library error text for this single signature, kept apart from the whole-file
        /// result held by the caller.
        /// </summary>
        public VerifyResult SignatureStatus { get; set; }
        public string SignatureStatusInfo { get; set; }
        #endregion Public members

        #region Public methods


        /// <summary>
        /// The passed object is cast to ISigner for certificates, times and status, while the
        /// IPdfSigner view supplies the profile. Only the certificate reads sit in empty catches,
        /// so a missing certificate leaves those strings null; the time, timestamp time, status and
        /// profile reads are unguarded and can throw out of the constructor.
        /// </summary>
        public PadesSignature(AdvICASigner2Lib.IPdfSigner pdfSigner)
        {
            AdvICASigner2Lib.ISigner signer = (AdvICASigner2Lib.ISigner)pdfSigner;
            #region Signer
            // The three reads run in order, so if the second throws the subject and issuer stay
            // null while the serial number is already set.
            try
            {
                SignerSNDecStr = signer.Certificate.SerialNumberDec;
                SignerSubjectStr = signer.Certificate.SubjectStringX500;
                SignerIssuerStr = signer.Certificate.IssuerStringX500;
            }
            catch
            {

            }

            SigningTime = signer.SigningTimeLocal;
            #endregion Signer

            #region Timestamp
            if (signer.SignatureTimeStampCount > 0)
            {
                // Index 0 selects the first timestamp before SignatureTimeStamp is read; any
                // further timestamps are not looked at.
                signer.SignatureTimeStampIndex = 0;
                IsTimestamped = true;

                try
                {
                    TSSSNDecStr = signer.SignatureTimeStamp.TsaCertificate.SerialNumberDec;
                    TSSSubjectStr = signer.SignatureTimeStamp.TsaCertificate.SubjectStringX500;
                    TSSIssuerStr = signer.SignatureTimeStamp.TsaCertificate.IssuerStringX500;
                }
                catch
                {

                }

                // Outside the try, so a failure reading the timestamp time still propagates to the
                // caller.
                TimeStampTime = signer.SignatureTimeStamp.TimeLocal;
            }
            else
            {
                IsTimestamped = false;
            }
            #endregion Timestamp

            #region Signature result
            // Uses the same mapper the callers apply to the whole-file result, so both levels
            // share one status vocabulary.
            SignatureStatus = AdvICaSignerSignatureStatusToLocal(signer.SignatureStatus);
            SignatureStatusInfo = signer.SignatureErrorStatusStr;
            #endregion Signature result

            #region Profile
            // BES with and without timestamp both become PAdES_BES; the presence of a timestamp is
            // kept separately in IsTimestamped.
            switch (pdfSigner.PdfSignatureProfile)
            {
                case AdvICASigner2Lib.asgPadesProfiles.asgPadesBES:
                case AdvICASigner2Lib.asgPadesProfiles.asgPadesBESWithTimeStamp:
                    SignatureProfile = SignatureProfileEnum.PAdES_BES;
                    break;
                case AdvICASigner2Lib.asgPadesProfiles.asgPadesBasic:
                    SignatureProfile = SignatureProfileEnum.PAdES_BASIC;
                    break;
                case AdvICASigner2Lib.asgPadesProfiles.asgPadesEPES:
                    SignatureProfile = SignatureProfileEnum.PAdES_EPES;
                    break;
                case AdvICASigner2Lib.asgPadesProfiles.asgPadesDocTimeStamp:
                    SignatureProfile = SignatureProfileEnum.PAdES_DOCTS;
                    break;
                case AdvICASigner2Lib.asgPadesProfiles.asgPadesLTV:
                    SignatureProfile = SignatureProfileEnum.PAdES_LTV;
                    break;
                default:
                    SignatureProfile = SignatureProfileEnum.Unknown;
                    break;
            }
            #endregion Profile
        }

        /// <summary>
        /// Public so callers can map the file-level result too; any library value outside the five
        /// handled ones becomes UnknownStatus instead of throwing.
        /// </summary>
        public static VerifyResult AdvICaSignerSignatureStatusToLocal(AdvICASigner2Lib.asgSignatureStatuses advIcaSignerSigStatus)
        {
            VerifyResult verifyResult;
            switch (advIcaSignerSigStatus)
            {
                case AdvICASigner2Lib.asgSignatureStatuses.asgSignatureUnknownStatus:
                    verifyResult = VerifyResult.UnknownStatus;
                    break;
                case AdvICASigner2Lib.asgSignatureStatuses.asgSignatureFailureValidation:
                    verifyResult = VerifyResult.FailureValidation;
                    break;
                case AdvICASigner2Lib.asgSignatureStatuses.asgSignatureInvalid:
                    verifyResult = VerifyResult.Invalid;
                    break;
                case AdvICASigner2Lib.asgSignatureStatuses.asgSignatureIncompleteValidation:
                    verifyResult = VerifyResult.IncompleteValidation;
                    break;
                case AdvICASigner2Lib.asgSignatureStatuses.asgSignatureValid:
                    verifyResult = VerifyResult.Valid;
                    break;
                default:
                    verifyResult = VerifyResult.UnknownStatus;
                    break;
            }
            return verifyResult;
        }

        /// <summary>
        /// Standard profile names are fixed strings, while the document-timestamp and unknown cases
        /// come from Txt and so change with the language.
        /// </summary>
        private static string SignatureProfileToString(SignatureProfileEnum profile)
        {
            switch (profile)
            {
                case SignatureProfileEnum.PAdES_BASIC:
                    return "PAdES Basic";
                case SignatureProfileEnum.PAdES_BES:
                    return "PAdES-BES";
                case SignatureProfileEnum.PAdES_DOCTS:
                    return Txt.Get(Msg.DocTS);
                case SignatureProfileEnum.PAdES_EPES:
                    return "PAdES-EPES";
                case SignatureProfileEnum.PAdES_LTV:
                    return "PAdES-LTV";
                case SignatureProfileEnum.Unknown:
                    return Txt.Get(Msg.Unknown);
                default:
                    return Txt.Get(Msg.Unknown);
            }
        }

        /// <summary>
        /// Every text comes from Txt; values outside the enum fall back to the same Unknown message
        /// as UnknownStatus.
        /// </summary>
        public static string VerifyResultToString(VerifyResult result)
        {
            switch (result)
            {
                case VerifyResult.FailureValidation:
                    return Txt.Get(Msg.FailureValidation);
                case VerifyResult.IncompleteValidation:
                    return Txt.Get(Msg.IncompleteValidation);
                case VerifyResult.Invalid:
                    return Txt.Get(Msg.Invalid);
                case VerifyResult.UnknownStatus:
                    return Txt.Get(Msg.Unknown);
                case VerifyResult.Valid:
                    return Txt.Get(Msg.Valid);
                default:
                    return Txt.Get(Msg.Unknown);
            }
        }

        /// <summary>
        /// Builds an unnamed root with four or five children: profile, signer certificate, signing
        /// time, timestamp certificate only when IsTimestamped, and validity. ctr holds the index
        /// of the group just added so its sub-nodes can be attached; it must advance after each
        /// group because the optional timestamp group moves validity from index 3 to index 4.
        /// </summary>
        public TreeNode ToTreeNode()
        {
            TreeNode tn = new TreeNode();

            tn.Nodes.Add(Txt.Get(Msg.SignatureProfile) + ": " + SignatureProfileToString(SignatureProfile));
            int ctr = 1;

            tn.Nodes.Add(Txt.Get(Msg.SignerCertificate) + ": ");
            tn.Nodes[ctr].Nodes.Add(Txt.Get(Msg.Subject) + ": " + SignerSubjectStr);
            tn.Nodes[ctr].Nodes.Add(Txt.Get(Msg.SerialNumber) + ": " + SignerSNDecStr);
            tn.Nodes[ctr].Nodes.Add(Txt.Get(Msg.Issuer) + ": " + SignerIssuerStr);
            ctr++;

            tn.Nodes.Add(Txt.Get(Msg.SigningTime) + ": ");
            // Without a timestamp the time comes from the signer's own clock; when SigningTime is
            // null only the origin line is added.
            if (!IsTimestamped)
            {
                tn.Nodes[ctr].Nodes.Add(Txt.Get(Msg.OriginsFromSignerComputer));
                if (SigningTime.HasValue)
                {
                    tn.Nodes[ctr].Nodes.Add(SigningTime.ToString());
                }
                
            }
            else
            {
                // TimeStampTime is added without a HasValue check; an empty nullable formats as an
                // empty string, so the node is then blank.
                tn.Nodes[ctr].Nodes.Add(Txt.Get(Msg.OriginsFromTimestamp));
                tn.Nodes[ctr].Nodes.Add(TimeStampTime.ToString());
            }
            ctr++;

            if (IsTimestamped)
            {
                tn.Nodes.Add(Txt.Get(Msg.TimestampCertificate) + ": ");
                tn.Nodes[ctr].Nodes.Add(Txt.Get(Msg.Subject) + ": " + TSSSubjectStr);
                tn.Nodes[ctr].Nodes.Add(Txt.Get(Msg.SerialNumber) + ": " + TSSSNDecStr);
                tn.Nodes[ctr].Nodes.Add(Txt.Get(Msg.Issuer) + ": " + TSSIssuerStr);
                ctr++;
            }

            tn.Nodes.Add(Txt.Get(Msg.SignatureValidity) + ": ");
            tn.Nodes[ctr].Nodes.Add(Txt.Get(Msg.Status) + ": " + VerifyResultToString(this.SignatureStatus));
            tn.Nodes[ctr].Nodes.Add(Txt.Get(Msg.Reason) + ": " + this.SignatureStatusInfo);

            tn.ExpandAll();
            return tn;
        } 
        #endregion Public methods
    }
}

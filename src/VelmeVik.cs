/*
 * COM-visible entry point that shows a PDF in a modal viewer owned by a caller's window,
 * optionally after checking its PAdES signatures with the signer library. File-based methods only
 * read the bytes and forward them to their memory counterparts. Verification encodes the bytes as
 * Base64 for the library, maps the file-level status, then selects each signer by index and wraps
 * it as a PadesSignature for the viewer. The contract-check path adds a wait dialog during
 * verification, an early exit when the viewer returns No, and a final dialog chosen by file
 * validity and signer organization.
 */
using VelmeVik.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace VelmeVik
{
    /// <summary>
    /// Fixed CLSID with no generated class interface: COM clients reach the methods only through
    /// IVelmeVik, so this GUID must stay stable for registered clients.
    /// </summary>
    [Guid("9D805937-B546-4575-B0C5-465AB3377B9A")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class VelmeVik : IVelmeVik
    {
        /// <summary>
        /// Adapts a window handle passed as a plain number by a COM caller into the IWin32Window
        /// that ShowDialog takes as owner.
        /// </summary>
        public class ParentWndWrapper : IWin32Window
        {
            private IntPtr _handle;

            public ParentWndWrapper(long hwnd)
            {
                this._handle = new IntPtr(hwnd);
            }

            public IntPtr Handle
            {
                get
                {
                    return _handle;
                }
            }
        }
        
        /// <summary>
        /// Enums cross COM as integers, so a caller can pass a number that is no named Lang member;
        /// those are refused. The change is process-wide through the static Txt.Language.
        /// </summary>
        public void SetLanguage(Lang language)
        {
            if (Enum.IsDefined(typeof(Lang), language))
            {
                Txt.Language = language;
            }
            else
            {
                throw new ArgumentOutOfRangeException(nameof(language), language, "Unsupported language.");
            }
        }

        /// <summary>
        /// ReadAllBytes loads the whole file before any window appears, so a missing or locked file
        /// throws to the caller with no dialog shown.
        /// </summary>
        public DialogResult ShowDocumentFile(string filename, long hwnd, bool confirmMode, bool verifySignatures, WindowState windowState)
        {
            if (filename == null)
            {
                throw new ArgumentNullException(nameof(filename));
            }

            byte[] fileContent = File.ReadAllBytes(filename);
            return ShowDocumentMemory(fileContent, hwnd, confirmMode, verifySignatures, windowState);
        }

        /// <summary>
        /// Verification runs first and its failures never block the viewer: an exception is
        /// reported in a message box and the viewer still opens with the signatures collected
        /// before the failure.
        /// </summary>
        public DialogResult ShowDocumentMemory(byte[] content, long hwnd, bool confirmMode, bool verifySignatures, WindowState windowState)
        {
            if (content == null)
            {
                throw new ArgumentNullException(nameof(content));
            }

            Application.EnableVisualStyles();
            // Local copy so one specific COM error can switch verification off without touching
            // the argument.
            bool verifySignature = verifySignatures;
            DialogResult dialogResult;

            List<PadesSignature> signatures = new List<PadesSignature>();
            // Stays UnknownStatus when VerifyPades throws before returning a result.
            PadesSignature.VerifyResult fileStatus = PadesSignature.VerifyResult.UnknownStatus;

            if (verifySignature)
            {
                #region Verify signature
                try
                {
                    // With the registered signer library, new on its coclass creates it by CLSID at
                    // run time, so it must be registered on the machine.
                    AdvICASigner2Lib.SignedPdf signedPdf =
                    new AdvICASigner2Lib.SignedPdf();
                    AdvICASigner2Lib.Options options =
                        new AdvICASigner2Lib.Options();

                    options.CryptFlags = AdvICASigner2Lib.asgCryptFlags.asgCryptDefault;

                    if (Txt.Language == Lang.Czech)
                    {
                        options.Language = AdvICASigner2Lib.asgLanguages.asgLangCZ;
                    }
                    else if (Txt.Language == Lang.Slovak)
                    {
                        options.Language = AdvICASigner2Lib.asgLanguages.asgLangSK;
                    }
                    else
                    {
                        options.Language = AdvICASigner2Lib.asgLanguages.asgLangEN;
                    }

                    // The returned status covers the file as a whole; per-signer details are read
                    // afterwards through SignerIndex and Signer.
                    var res = signedPdf.VerifyPades(Convert.ToBase64String(content));
                    fileStatus = PadesSignature.AdvICaSignerSignatureStatusToLocal(res);

                    // SignerIndex chooses which signer the Signer property returns, so it is set
                    // before each PadesSignature is built.
                    for (var i = 0; i < signedPdf.SignerCount; i++)
                    {
                        signedPdf.SignerIndex = i;
                        signatures.Add(new PadesSignature(signedPdf.Signer));
                    }
                }
                catch (COMException exCom)
                {
                    // For this one error code verification is turned off without a message, and
                    // the viewer then opens with no signature list or file status; every other COM
                    // error is shown to the user.
                    if (exCom.ErrorCode == -2147209116)
                    {
                        verifySignature = false;
                    }

                    else
                    {
                        MessageBox.Show(Txt.Get(Msg.VerifyError) + " " + exCom.ToString(), Txt.Get(Msg.Error), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(Txt.Get(Msg.VerifyError) + " " + ex.ToString(), Txt.Get(Msg.Error), MessageBoxButtons.OK, MessageBoxIcon.Error);
                } 
                #endregion Verify signature
            }

            // Declared outside the try so finally can dispose it; the null-conditional covers the
            // constructor itself throwing.
            PdfViewerForm v = null;
            try
            {
                v = new PdfViewerForm(content, confirmMode, false);
                v.VerifySignature = verifySignature;
                if (verifySignature)
                {
                    v.Signatures = signatures;
                    v.FileStatus = fileStatus;
                }

                // WindowState values outside the three cases leave the form's own default state.
                switch (windowState)
                {
                    case WindowState.Normal:
                        v.WindowState = FormWindowState.Normal;
                        break;
                    case WindowState.Minimized:
                        v.WindowState = FormWindowState.Minimized;
                        break;
                    case WindowState.Maximized:
                        v.WindowState = FormWindowState.Maximized;
                        break;
                    default:
                        break;
                }
                
                ParentWndWrapper pww = new ParentWndWrapper(hwnd);
                // Modal: returns only when the user closes the viewer, and its result goes back to
                // the COM caller unchanged.
                dialogResult = v.ShowDialog(pww);
            }
            finally
            {
                v?.Dispose();
            }
            return dialogResult;
        }

        /// <summary>
        /// Passes a caller-supplied license to the signer library: environment first, then import,
        /// then Verify with the certificate list. An environment value outside the three cases
        /// leaves lic.Environment as the library created it. Failures reach the caller as the
        /// library's exceptions, since nothing here catches them.
        /// </summary>
        public void VerifyAdvICASignerLicense(LicenseEnvironment licenseEnvironment, byte[] decryptedLicenseData, string[] sucessfullCerts)
        {
            if (decryptedLicenseData == null)
                throw new ArgumentNullException(nameof(decryptedLicenseData));

            AdvICASigner2Lib.LicenseFile lic = new AdvICASigner2Lib.LicenseFile();
            switch (licenseEnvironment)
            {
                case LicenseEnvironment.development:
                    lic.Environment = AdvICASigner2Lib.asgEnvironment.asgEnvironmentDevelopment;
                    break;
                case LicenseEnvironment.testing:
                    lic.Environment = AdvICASigner2Lib.asgEnvironment.asgEnvironmentTesting;
                    break;
                case LicenseEnvironment.production:
                    lic.Environment = AdvICASigner2Lib.asgEnvironment.asgEnvironmentProduction;
                    break;
                default:
                    break;
            }

            //ocekava Base64 kodovany retezec
            lic.Import(Convert.ToBase64String(decryptedLicenseData));
            lic.Verify(sucessfullCerts);
        }

        #region DALNEVIO specific methods
        /// <summary>
        /// Metoda pro kontrolu a zobrazení PDF pracovní smlouvy
        /// </summary>
        /// <param name="fileName">Název souboru se smlouvou</param>
        /// <param name="hwnd">Handle okna volajího procesu</param>
        /// <param name="windowState">Stav okna viewru při spuštění</param>
        /// <param name="employeeListUrl">Url adresa webové stránky seznamem zaměstnanců</param>
        /// <param name="organizations">Názvy podepisujících organizací oddělený znakem '|'</param>
        /// <returns>Návratová hodnota dialogu okna viewru</returns>
        public DialogResult VerifyDalnevioEmployeeContractFile(string fileName, long hwnd, WindowState windowState, string employeeListUrl, string organizations)
        {
            // Only existence is checked, so a null name and a path to no existing file both end in
            // this exception; the read below can still throw for other reasons.
            if (!File.Exists(fileName))
            {
                throw new ArgumentNullException("fileName is null or not point to valid file");
            }

            var fileContent = File.ReadAllBytes(fileName);
            return VerifyDalnevioEmployeeContractMemory(fileContent, hwnd, windowState, employeeListUrl, organizations);
        }

        /// <summary>
        /// Metoda pro kontrolu a zobrazení PDF pracovní smlouvy
        /// </summary>
        /// <param name="content">Obsah souboru se smlouvou (PDF)</param>
        /// <param name="hwnd">Handle okna volajího procesu</param>
        /// <param name="windowState">Stav okna viewru při spuštění</param>
        /// <param name="employeeListUrl">Url adresa webové stránky seznamem zaměstnanců</param>
        /// <param name="organizations">Názvy podepisujících organizací</param>
        /// <returns>Návratová hodnota dialogu okna viewru</returns>
        public DialogResult VerifyDalnevioEmployeeContractMemory(byte[] content, long hwnd, WindowState windowState, string employeeListUrl, string organizations)
        {
            // Each string check rejects null, empty and whitespace-only values before any window
            // is created.
            if (content == null)
            {
                throw new ArgumentNullException("content is null");
            }
            if (string.IsNullOrEmpty(employeeListUrl) || string.IsNullOrWhiteSpace(employeeListUrl))
            {
                throw new ArgumentNullException("employeeListUrl is null, empty or whitespace");
            }
            if (string.IsNullOrEmpty(organizations) || string.IsNullOrWhiteSpace(organizations))
            {
                throw new ArgumentNullException("organizations is null, empty or whitespace");
            }
            
            Application.EnableVisualStyles();

            ParentWndWrapper pww = new ParentWndWrapper(hwnd);
            // Abort is only a starting value; each path that returns replaces it with a dialog
            // result.
            DialogResult dialogResult = DialogResult.Abort;

            PadesSignature.VerifyResult fileStatus = PadesSignature.VerifyResult.UnknownStatus;
            List<PadesSignature> signatures = new List<PadesSignature>();

            // Verification runs in the wait form's action while that form is shown modally;
            // fileStatus and signatures are written through the out arguments and read only after
            // ShowDialog returns.
            using (Dialogs.WaitForm wf = new Dialogs.WaitForm(() =>
            {
                VerifyDocSignature(content, out fileStatus, out signatures);
            }, "Probíhá ověřování přítomnosti digitálního podpisu..."))
            {
                // An error is rethrown only when the dialog did not end with OK and the wait form
                // recorded one; any other outcome continues with the values set so far.
                if (wf.ShowDialog(pww) != DialogResult.OK && wf.Error != null)
                {
                    throw wf.Error;
                }
            }

            PdfViewerForm v = null;
            try
            {
                // Confirm mode is always on here, unlike ShowDocumentMemory where the caller
                // chooses it.
                v = new PdfViewerForm(content, true, true);
                v.Signatures = signatures;
                v.FileStatus = fileStatus;

                switch (windowState)
                {
                    case WindowState.Normal:
                        v.WindowState = FormWindowState.Normal;
                        break;
                    case WindowState.Minimized:
                        v.WindowState = FormWindowState.Minimized;
                        break;
                    case WindowState.Maximized:
                        v.WindowState = FormWindowState.Maximized;
                        break;
                    default:
                        break;
                }

                dialogResult = v.ShowDialog(pww);

                // A No from the viewer ends the check and returns at once; finally still disposes
                // the form first.
                if (dialogResult == DialogResult.No)
                    return dialogResult;
            }
            finally
            {
                v?.Dispose();
            }

            // Names are split on '|' without trimming, so "A| B" yields " B", and the match below
            // is exact and case-sensitive.
            string[] organizationsArr = organizations.Split('|');

            // True when at least one signer subject has an O item equal to a listed name; a blank
            // O item never matches.
            var orgFound = signatures.Any(x =>
            {
                string o = CertSubjectUtils.GetItemFromSubject(x.SignerSubjectStr, "O");
                return !string.IsNullOrWhiteSpace(o) && organizationsArr.Contains(o);
            });

            // Both conditions are needed for the success dialog; because VerifyDocSignature fills
            // the list only for a Valid file, a non-valid file also has no signers to match.
            if (fileStatus == PadesSignature.VerifyResult.Valid && orgFound)
            {
                using(Dialogs.DalnevioValidPadesSignature dlg = new Dialogs.DalnevioValidPadesSignature(signatures, employeeListUrl))
                {
                    dialogResult = dlg.ShowDialog(pww);
                }
            }
            else
            {
                // Any other outcome, including a file that failed verification, shows the
                // not-signed dialog with the same URL.
                using (Dialogs.EmployeeContractNotSigned dlg = new Dialogs.EmployeeContractNotSigned(employeeListUrl))
                {
                    dialogResult = dlg.ShowDialog(pww);
                }
            }
            return dialogResult;
        }

        /// <summary>
        /// Metoda pro ověření podpisů dokumentu.
        /// </summary>
        /// <param name="content">Obsah souboru se smlouvou (PDF)</param>
        /// <param name="fileStatus">Výsledek ověření podpisu souboru</param>
        /// <param name="signatures">Seznam podpisů ve struktuře</param>
        private void VerifyDocSignature(byte[] content, out PadesSignature.VerifyResult fileStatus, out List<PadesSignature> signatures)
        {
            // Both outputs are set first, so the caller sees UnknownStatus and an empty list if
            // creating the library objects throws.
            fileStatus = PadesSignature.VerifyResult.UnknownStatus;
            signatures = new List<PadesSignature>();

            AdvICASigner2Lib.SignedPdf signedPdf =
                new AdvICASigner2Lib.SignedPdf();
            AdvICASigner2Lib.Options options =
                new AdvICASigner2Lib.Options();

            options.CryptFlags = AdvICASigner2Lib.asgCryptFlags.asgCryptDefault;
            if (Txt.Language == Lang.Czech)
            {
                options.Language = AdvICASigner2Lib.asgLanguages.asgLangCZ;
            }
            else if (Txt.Language == Lang.Slovak)
            {
                options.Language = AdvICASigner2Lib.asgLanguages.asgLangSK;
            }
            else
            {
                options.Language = AdvICASigner2Lib.asgLanguages.asgLangEN;
            }

            // Unlike ShowDocumentMemory, a failing VerifyPades is not shown to the user; it
            // becomes FailureValidation and later leads to the not-signed dialog.
            try
            {
                var res = signedPdf.VerifyPades(Convert.ToBase64String(content));
                fileStatus = PadesSignature.AdvICaSignerSignatureStatusToLocal(res);
            }
            catch (Exception)
            {
                fileStatus = PadesSignature.VerifyResult.FailureValidation;
            }
            
            // Signers are read only for a Valid file, so for any other status the list stays empty
            // even when the PDF contains signatures.
            if (fileStatus == PadesSignature.VerifyResult.Valid)
            {
                for (var i = 0; i < signedPdf.SignerCount; i++)
                {
                    signedPdf.SignerIndex = i;
                    signatures.Add(new PadesSignature(signedPdf.Signer));
                }
            }
        }
        #endregion DALNEVIO specific methods
    }
}

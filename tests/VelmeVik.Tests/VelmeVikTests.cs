/*
 * Exercises the VelmeVik entry points through xUnit: language switching, licence checks, the PDF
 * viewer and the employee contract check. Each test instance adds TestPdf.TrustedRoot to the
 * current user's root store in its constructor and removes it in Dispose, so signatures in the
 * generated PDFs can validate. Parallel runs are turned off for the assembly, so tests sharing
 * that store and the language setting run one at a time. Dialog tests give TestPdf.Drive a call
 * that opens forms and a callback that inspects a shown form and presses a button.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using VelmeVik.Dialogs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VelmeVik.Tests
{
    /// <summary>
    /// Calls VelmeVik as the host program does, with the test root trusted for the time of a test.
    /// </summary>
    public class VelmeVikTests : IDisposable
    {
        /// <summary>
        /// The organization is quoted because its value holds a comma, so "Firma, a.s." stays one O
        /// value and matches the organization lists used by the contract tests.
        /// </summary>
        private const string Subject = "C=CZ, O=\"Firma, a.s.\", CN=Jan Novák";
        private readonly VelmeVik _velmeVik = new VelmeVik();
        private readonly X509Store _roots = new X509Store(StoreName.Root, StoreLocation.CurrentUser);

        public VelmeVikTests()
        {
            _roots.Open(OpenFlags.ReadWrite);
            _roots.Add(TestPdf.TrustedRoot);
            // The language carries over between tests, since VerifyResultToString is static and
            // reflects it, so each test starts from English.
            _velmeVik.SetLanguage(Lang.English);
        }

        public void Dispose()
        {
            _roots.Remove(TestPdf.TrustedRoot);
            _roots.Close();
        }

        [Fact]
        public void SetLanguageSwitchesTextsAndRejectsUndefinedValues()
        {
            Assert.Equal("Validation failed", PadesSignature.VerifyResultToString(PadesSignature.VerifyResult.FailureValidation));
            _velmeVik.SetLanguage(Lang.Slovak);
            Assert.Equal("Overenie zlyhalo", PadesSignature.VerifyResultToString(PadesSignature.VerifyResult.FailureValidation));

            // An undefined enum value throws and leaves the Slovak texts set just before in place,
            // as the next assertion checks.
            Assert.Throws<ArgumentOutOfRangeException>(() => _velmeVik.SetLanguage((Lang)99));
            Assert.Equal("Overenie zlyhalo", PadesSignature.VerifyResultToString(PadesSignature.VerifyResult.FailureValidation));
        }

        [Fact]
        public void LicenseIsRefusedAndNeedsItsData()
        {
            // Three arbitrary bytes are refused as a licence with COMException, while null licence
            // data is rejected earlier with ArgumentNullException.
            Assert.Throws<COMException>(() => _velmeVik.VerifyAdvICASignerLicense(LicenseEnvironment.production, new byte[] { 1, 2, 3 }, new string[0]));
            Assert.Throws<ArgumentNullException>(() => _velmeVik.VerifyAdvICASignerLicense(LicenseEnvironment.production, null, new string[0]));
        }

        [Fact]
        public void ViewerShowsVerifiedSignaturesAndReturnsConfirm()
        {
            string tree = null;
            DialogResult result = TestPdf.Drive(() => _velmeVik.ShowDocumentMemory(TestPdf.Signed(Subject), 0, true, true, WindowState.Normal), form =>
            {
                // Single fails unless the viewer shows exactly one TreeView, and Texts flattens
                // nested nodes so status lines deep in the tree can be searched.
                tree = string.Join("\n", TestPdf.All(form).OfType<TreeView>().Single().Nodes.Cast<TreeNode>().SelectMany(Texts));
                TestPdf.Press(form, DialogResult.Yes);
            });

            Assert.Equal(DialogResult.Yes, result);
            Assert.Contains("Signature 1", tree);
            Assert.Contains("Signature profile: PAdES-BES", tree);
            Assert.Contains("CN=Jan Novák", tree);
            Assert.Contains("Status: Valid", tree);
        }

        [Fact]
        public void ViewerOpensUnsignedPdfWithoutPanelAndNeedsAFile()
        {
            // Starts true, so the assertion below also fails if the callback never runs.
            bool panel = true;
            DialogResult result = TestPdf.Drive(() => _velmeVik.ShowDocumentMemory(TestPdf.Plain(), 0, false, true, WindowState.Maximized), form =>
            {
                panel = TestPdf.All(form).OfType<TreeView>().Any();
                TestPdf.Press(form, DialogResult.OK);
            });

            Assert.Equal(DialogResult.OK, result);
            Assert.False(panel);
            Assert.Throws<ArgumentNullException>(() => _velmeVik.ShowDocumentFile(null, 0, false, false, WindowState.Normal));
        }

        [Fact]
        public void ContractSignedByListedOrganizationIsValid()
        {
            // The organization list is separated by "|"; the signer matches its second entry.
            Assert.IsType<DalnevioValidPadesSignature>(CheckContract(Subject, "Jiná firma|Firma, a.s.", DialogResult.Yes));
        }

        [Fact]
        public void ContractOfUnlistedOrganizationOrDeclinedIsNotAccepted()
        {
            Assert.IsType<EmployeeContractNotSigned>(CheckContract("C=CZ, O=Cizí s.r.o., CN=Jan Novák", "Firma, a.s.", DialogResult.Yes));
            // Declining in the viewer with No ends the flow there, so the viewer is the last form
            // shown.
            Assert.IsType<PdfViewerForm>(CheckContract(Subject, "Firma, a.s.", DialogResult.No));
            // An empty URL is rejected with ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => _velmeVik.VerifyDalnevioEmployeeContractMemory(TestPdf.Signed(Subject), 0, WindowState.Normal, "", "Firma, a.s."));
        }

        /// <summary>
        /// Answers the viewer with the given button and returns the last form shown.
        /// </summary>
        private Form CheckContract(string subject, string organizations, DialogResult answer)
        {
            Form last = null;
            DialogResult result = TestPdf.Drive(() => _velmeVik.VerifyDalnevioEmployeeContractMemory(TestPdf.Signed(subject), 0, WindowState.Normal, "http://localhost/employees", organizations), form =>
            {
                last = form;
                // The wait form is left alone. The viewer gets the requested answer, and any other
                // form is closed with OK.
                if (!(form is WaitForm))
                {
                    TestPdf.Press(form, form is PdfViewerForm ? answer : DialogResult.OK);
                }
            });
            Assert.Equal(answer == DialogResult.No ? DialogResult.No : DialogResult.OK, result);
            return last;
        }

        /// <summary>
        /// Collects the node's text and then its children's texts, depth first in pre-order.
        /// </summary>
        private static string[] Texts(TreeNode node)
        {
            return new[] { node.Text }.Concat(node.Nodes.Cast<TreeNode>().SelectMany(Texts)).ToArray();
        }
    }
}

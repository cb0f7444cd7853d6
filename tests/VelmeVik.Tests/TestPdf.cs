using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.Encoders;
using Org.BouncyCastle.X509;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace VelmeVik.Tests
{
    /// <summary>
    /// Makes PDFs, unsigned or signed by a certificate of a test root, and drives the dialogs
    /// that a call opens.
    /// </summary>
    internal static class TestPdf
    {
        private static readonly AsymmetricCipherKeyPair Key = NewKey();
        // A name of its own each run, so that a root left in the store by an aborted run is not taken for it.
        private static readonly string RootName = "CN=VelmeVik Test Root " + DateTime.Now.Ticks;
        private static readonly X509Certificate Root = Issue(RootName, RootName, true);

        public static X509Certificate2 TrustedRoot => new X509Certificate2(Root.GetEncoded());

        public static byte[] Plain()
        {
            return Build("");
        }

        /// <summary>
        /// A PAdES-BES signature over the whole file but its /Contents hex string.
        /// </summary>
        public static byte[] Signed(string subject)
        {
            byte[] pdf = Build("<< /Type /Sig /Filter /Adobe.PPKLite /SubFilter /ETSI.CAdES.detached /ByteRange [0 0000000000 0000000000 0000000000] /Contents <" + new string('0', 8192) + "> >>");
            string text = Encoding.ASCII.GetString(pdf);
            int lt = text.IndexOf("/Contents <") + 10, gt = text.IndexOf('>', lt) + 1;
            Encoding.ASCII.GetBytes($"0 {lt} {gt} {pdf.Length - gt}".PadRight(34)).CopyTo(pdf, text.IndexOf("/ByteRange [") + 12);

            X509Certificate cert = Issue(subject, Root.SubjectDN.ToString(), false);
            CmsSignedDataGenerator generator = new CmsSignedDataGenerator();
            generator.AddSignerInfoGenerator(new SignerInfoGeneratorBuilder().Build(new Asn1SignatureFactory("SHA256WithRSA", Key.Private), cert));
            generator.AddCertificate(cert);
            byte[] cms = generator.Generate(new CmsProcessableByteArray(pdf.Take(lt).Concat(pdf.Skip(gt)).ToArray()), false).GetEncoded();
            Encoding.ASCII.GetBytes(Hex.ToHexString(cms)).CopyTo(pdf, lt + 1);
            return pdf;
        }

        /// <summary>
        /// Runs the call and hands each form that it shows, once visible, to the handler.
        /// </summary>
        public static T Drive<T>(Func<T> call, Action<Form> handler)
        {
            HashSet<Form> seen = new HashSet<Form>();
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Visible && seen.Add(f)).ToList())
                    {
                        handler(form);
                    }
                };
                timer.Start();
                return call();
            }
        }

        public static IEnumerable<Control> All(Control control)
        {
            return control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        public static void Press(Form form, DialogResult result)
        {
            All(form).OfType<Button>().First(b => b.DialogResult == result).PerformClick();
        }

        private static byte[] Build(string signature)
        {
            string[] objects = { "<< /Type /Catalog /Pages 2 0 R >>", "<< /Type /Pages /Kids [3 0 R] /Count 1 >>", "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 300 300] >>", signature };
            StringBuilder pdf = new StringBuilder("%PDF-1.7\n");
            StringBuilder xref = new StringBuilder("xref\n0 5\n0000000000 65535 f \n");
            for (int i = 0; i < objects.Length; i++)
            {
                xref.Append($"{pdf.Length:D10} 00000 n \n");
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            return Encoding.ASCII.GetBytes($"{pdf}{xref}trailer\n<< /Size 5 /Root 1 0 R >>\nstartxref\n{pdf.Length}\n%%EOF\n");
        }

        private static AsymmetricCipherKeyPair NewKey()
        {
            RsaKeyPairGenerator generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
            return generator.GenerateKeyPair();
        }

        private static X509Certificate Issue(string subject, string issuer, bool ca)
        {
            X509V3CertificateGenerator generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(BigInteger.ValueOf(DateTime.Now.Ticks));
            generator.SetSubjectDN(new X509Name(subject));
            generator.SetIssuerDN(new X509Name(issuer));
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            generator.SetNotAfter(DateTime.UtcNow.AddYears(1));
            generator.SetPublicKey(Key.Public);
            generator.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(ca));
            return generator.Generate(new Asn1SignatureFactory("SHA256WithRSA", Key.Private));
        }
    }
}

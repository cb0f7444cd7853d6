using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace VelmeVik.Dialogs
{
    /// <summary>
    /// Tells that the contract is not validly signed by the organisation.
    /// </summary>
    public class EmployeeContractNotSigned : Form
    {
        public EmployeeContractNotSigned(string employeeListUrl)
        {
            Build(this, "Pracovní smlouva není platně podepsána organizací.", null, employeeListUrl);
        }

        /// <summary>
        /// Lays out a contract result: the message, the optional middle control, the link to the
        /// employee list and an OK button.
        /// </summary>
        internal static void Build(Form form, string message, Control middle, string employeeListUrl)
        {
            form.Text = "Kontrola pracovní smlouvy";
            form.ClientSize = new Size(480, middle == null ? 130 : 420);
            form.StartPosition = FormStartPosition.CenterParent;
            form.ShowInTaskbar = false;
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            LinkLabel link = new LinkLabel { Text = "Seznam zaměstnanců", Dock = DockStyle.Bottom, Height = 30 };
            // Mono opens no URL through Process.Start(url); xdg-open does it there.
            link.LinkClicked += (s, e) =>
            {
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    Process.Start("xdg-open", employeeListUrl);
                }
                else
                {
                    Process.Start(employeeListUrl);
                }
            };
            if (middle != null)
            {
                form.Controls.Add(middle);
            }
            form.Controls.Add(new Label { Text = message, Dock = DockStyle.Top, Height = 50, TextAlign = ContentAlignment.MiddleCenter });
            form.Controls.Add(link);
            form.Controls.Add(ok);
            form.AcceptButton = ok;
        }
    }
}

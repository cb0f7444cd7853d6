using System.Collections.Generic;
using System.Windows.Forms;

namespace VelmeVik.Dialogs
{
    /// <summary>
    /// Tells that the contract is validly signed, with the signatures that were found.
    /// </summary>
    public class DalnevioValidPadesSignature : Form
    {
        public DalnevioValidPadesSignature(List<PadesSignature> signatures, string employeeListUrl)
        {
            EmployeeContractNotSigned.Build(this, "Pracovní smlouva je platně podepsána.", PdfViewerForm.SignatureTree(signatures), employeeListUrl);
        }
    }
}

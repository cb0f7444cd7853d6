using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace VelmeVik
{
    /// <summary>
    /// The COM interface through which the host program calls VelmeVik.
    /// </summary>
    [Guid("3C1F6A52-8E07-4B9D-A6C4-2F5E90D1B7A3")]
    [ComVisible(true)]
    public interface IVelmeVik
    {
        void SetLanguage(Lang language);
        DialogResult ShowDocumentFile(string filename, long hwnd, bool confirmMode, bool verifySignatures, WindowState windowState);
        DialogResult ShowDocumentMemory(byte[] content, long hwnd, bool confirmMode, bool verifySignatures, WindowState windowState);
        void VerifyAdvICASignerLicense(LicenseEnvironment licenseEnvironment, byte[] decryptedLicenseData, string[] sucessfullCerts);
        DialogResult VerifyDalnevioEmployeeContractFile(string fileName, long hwnd, WindowState windowState, string employeeListUrl, string organizations);
        DialogResult VerifyDalnevioEmployeeContractMemory(byte[] content, long hwnd, WindowState windowState, string employeeListUrl, string organizations);
    }

    [ComVisible(true)]
    public enum WindowState
    {
        Normal,
        Minimized,
        Maximized
    }

    [ComVisible(true)]
    public enum LicenseEnvironment
    {
        development,
        testing,
        production
    }
}

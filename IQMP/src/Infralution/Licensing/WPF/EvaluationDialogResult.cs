#region Using Directives

using System.Resources;
using System.Security;

#endregion

namespace Infralution.Licensing.WPF
{
    /// <summary>
    /// Indicates the user response to a evaluation dialog
    /// </summary>
    public enum EvaluationDialogResult
    {
        /// <summary>Exit the evaluation dialog returning control to the application</summary>
        Exit,
        /// <summary>Exit the evaluation dialog and continue  to run the application evaluation mode</summary>
        Continue,
        /// <summary>Exit the evaluation dialog and invoke the user interface for entering the license key</summary>
        InstallLicense,
        /// <summary>Exit the evaluation dialog and close the application</summary>
        Close
    }
}

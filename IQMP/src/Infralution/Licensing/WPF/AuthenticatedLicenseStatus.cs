#region Using Directives

using System.Security.Cryptography;

#endregion

namespace Infralution.Licensing.WPF
{
    /// <summary>
    /// Unvalidated is 0, so a new or unassigned status starts as not validated. Only Valid means
    /// the license is usable; every other value means it is not yet checked or has failed.
    /// </summary>
    internal enum AuthenticatedLicenseStatus 
    {
        Unvalidated = 0,        // License has not been validated
        Unauthenticated = 1,    // License has been validated but is not yet authenticated
        Valid = 2,              // License is authenticated and valid
        Expired = 3,            // License is expired (authentication server reports end of authentication period reached)
        InvalidComputer = 4,    // License is been transferred to another computer
        InvalidProduct = 5,     // License is for another product
        InvalidKey = 6,         // License key is invalid
        InvalidSignature = 7    // Signature does not match computed signature
    }
}

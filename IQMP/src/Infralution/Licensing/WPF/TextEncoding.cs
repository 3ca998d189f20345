#region Using Directives


#endregion

namespace Infralution.Licensing.WPF
{
    /// <summary>
    /// Set the encoding to be used for key and signature
    /// </summary>
    internal enum TextEncoding 
    {
        /// <summary>Hex encoding - 0-9, A-F</summary>
        Hex = 0,
        /// <summary>Base32 encoding - upper case A-Z excluding I,O,U and 0,1</summary>
        Base32 = 1,
    }
}

#region Using Directives


#endregion

namespace Infralution.Licensing.WPF
{
    /// <summary>
    /// Handle licensing errors
    /// </summary>
    /// <param name="errorMsg">errorMsg</param>
    public delegate void ErrorHandler(string errorMsg, string caption = "ERROR", 
                                                                            bool fatal = false);    
}

namespace IQMP
{
    /// <summary>
    /// Stand-in for the obfuscator's look-up into a string table that is not in the source. It
    /// decodes nothing: it returns a token made from the id alone (the id as eight digits), never
    /// the hidden text, so distinct ids give distinct, non-empty tokens.
    /// </summary>
    internal static class FormLoader
    {
        internal static string ReplacePath(int id)
        {
            return id.ToString("D8");
        }
    }
}

// Stand-in for the obfuscator's hidden-string look-up, whose string table is not in the source.
// It decodes nothing: it returns a token made from the id alone (the id as eight digits).
namespace iqmp_common
{
    public static class VectorEditor
    {
        public static string ReplacePath(int id)
        {
            return id.ToString("D8");
        }
    }
}

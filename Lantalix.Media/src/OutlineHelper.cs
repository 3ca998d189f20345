// ReplacePath stands in for the obfuscator's look-up into a string table that is not in the
// source: it returns a token made from the id alone (the id as eight digits), never the hidden text.
namespace mediaplayer
{
    public static class OutlineHelper
    {
        /// <summary>
        /// Extension, without its dot, of the contour file written beside a media file
        /// (ContourExtractor) and read back by MediaPlayer.LoadWaveform.
        /// </summary>
        public const string ContourExtension = "bitmap";

        public static string ReplacePath(int id)
        {
            return id.ToString("D8");
        }
    }
}

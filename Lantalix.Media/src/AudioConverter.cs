using System;
using System.IO;
using NAudio.Lame;
using NAudio.Wave;
using Lantalix.Util.Logging;

namespace Lantalix.Media
{
    public class AudioConverter
    {
        public static bool ConvertToMp3(string wavFile)
        {
            string mp3File = Path.ChangeExtension(wavFile, ".mp3");

            try
            {
                if (System.IO.File.Exists(mp3File))
                {
                    File.Delete(mp3File);
                }

                using (var reader = new WaveFileReader(wavFile))
                {
                    using (var writer = new LameMP3FileWriter(mp3File, reader.WaveFormat, 128))
                    {
                        reader.CopyTo(writer);
                        writer.Close();
                        reader.Close();
                    }
                }

                //Try to delete wav file
                try
                {
                    System.IO.File.Delete(wavFile);
                }
                catch (Exception ex)
                {
                    LoggerService.Logger.Log(Category.MEDIA, ex, "Could not delete WAV file (after creating MP3 file): " + wavFile);
                }
                return true;
            }
            catch (Exception ex)
            {
                LoggerService.Logger.Log(Category.MEDIA, ex, "Could not convert wav file to mp3: " + wavFile);
                return false;
            }

        }
    }
}

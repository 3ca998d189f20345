using Newtonsoft.Json;
using System;
using System.IO;
using Lantalix.Util.Logging;
using System.Linq;

namespace Lantalix.Util
{
    public class AudioMetadata
    {
        public AudioMetadata()
        {
            LeftIntContour = new int[0];
            RightIntContour = new int[0];
        }

        [JsonProperty("contour_left")]
        public int []LeftIntContour { get; set; }

        [JsonProperty("contour_right")]
        public int []RightIntContour { get; set; }

        [JsonIgnore]
        public float[] LeftContour {
            get {
                return Array.ConvertAll(LeftIntContour, i => (float)i / 1000);
            }
            set {
                LeftIntContour = Array.ConvertAll(value.ToArray(), i => (int)Math.Round(i * 1000));
            }
        }

        [JsonIgnore]
        public float[] RightContour {
            get {
                return Array.ConvertAll(RightIntContour, i => (float)i / 1000);
            }
            set {
                RightIntContour = Array.ConvertAll(value.ToArray(), i => (int)Math.Round(i * 1000));
            }
        }

        public void Save(string path)
        {
            try
            {
                File.WriteAllText(path, JsonConvert.SerializeObject(this));
            }
            catch (Exception ex) {
                LoggerService.Logger.Log(Category.MEDIA, ex, "Could not save metadata!");
            }
        }

        public static AudioMetadata Load(string path)
        {
            var result = new AudioMetadata();
            if (File.Exists(path))
            {
                var text = File.ReadAllText(path);
                try
                {
                    result = JsonConvert.DeserializeObject<AudioMetadata>(text);
                }
                catch { 
                }
            }
            return result;
        }

        public static void ApplyGain(string path, double leftGain, double rightGain) {
            var metadata = AudioMetadata.Load(path);
            if (leftGain != 1)
            {
                for (int i = 0; i < metadata.LeftIntContour.Length; i++)
                {
                    metadata.LeftIntContour[i] = Math.Min(1000, (int)Math.Round(metadata.LeftIntContour[i] * leftGain));
                }
            }
            if(rightGain != 1)
            {
                for (int i = 0; i < metadata.RightIntContour.Length; i++)
                {
                    metadata.RightIntContour[i] = Math.Min(1000, (int)Math.Round(metadata.RightIntContour[i] * rightGain));
                }
            }
            metadata.Save(path);
        }

    }
}

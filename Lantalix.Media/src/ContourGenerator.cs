using System;
using System.IO;
using Lantalix.Util;

namespace Lantalix.Media
{
    /// <summary>
    /// Turns a stream of samples into an outline of PIXELCOUNT columns, tracking the peak level per
    /// column.
    /// </summary>
    public class ContourGenerator
    {
        private float m_MaxValue = 0;
        private float m_MinValue = 0;
        private int m_SampleCountPerPixel = 0;
        private int m_RefreshInterval = 0;
        private int m_CurrentPixel = 0;
        private long m_SampleCount = 0;
        private int m_RefreshCount = 0;
        private WaveformContour m_Contour;
        private bool m_InsertSamples = false;

        public const int PIXELCOUNT = 800;

        ///<summary>Create contour for the current session.</summary>
        ///<param name="sampleCount">The expected number of samples.</param>
        ///<param name="startSample">The sample at which the contour starts.</param>
        public ContourGenerator(long sampleCount, long startSample = 0)
        {
            Contour = new WaveformContour(PIXELCOUNT);
            // Integer division, but at least one: fewer than 800 samples still give one sample
            // per column.
            m_SampleCountPerPixel = (int)Math.Max(1, sampleCount / PIXELCOUNT);
            // Starts partway along the outline when recording resumes from startSample.
            m_CurrentPixel = (int)(PIXELCOUNT * startSample / sampleCount);
            m_RefreshInterval = 1;
            // Short recordings fill columns quickly, so refreshes are spaced to roughly every 500
            // samples, e.g. 100 samples per column means a refresh every 5 columns.
            if (m_SampleCountPerPixel < 500)
            {
                m_RefreshInterval = (int)Math.Ceiling(500d / m_SampleCountPerPixel);
            }
        }

        public WaveformContour Contour
        {
            get
            {
                return m_Contour;
            }
            private set
            {
                m_Contour = value;
            }
        }

        public bool InsertSamples
        {
            get
            {
                return m_InsertSamples;
            }
            set
            {
                m_InsertSamples = value;
            }
        }

        public void UpdateCurrentPosition(long sampleCount, long sampleNumber)
        {
            m_CurrentPixel = (int)(Contour.MaxValues.Length * sampleNumber / sampleCount);
        }

        /// <summary>
        /// Adds a sample to the visualization. Will add a pixel when a certain interval is reached and a refresh signal is given when enough pixels are added
        /// </summary>
        /// <param name="value"></param>
        /// <param name="pixelAdded"> set to true when a pixel is added </param>
        /// <param name="refreshNeeded"> set to true when the gui needs to be refreshed (happens every m_RefreshInterval pixels) </param>
        public void AddSample(float value, out bool pixelAdded, out bool refreshNeeded)
        {
            pixelAdded = false;
            refreshNeeded = false;
            if (value > m_MaxValue)
            {
                m_MaxValue = value;
            }
            if (value < m_MinValue)
            {
                m_MinValue = value;
            }
            m_SampleCount++;

            // A column is complete once it has gathered the per-column sample count; its peaks are
            // then written and reset.
            if (m_SampleCount >= m_SampleCountPerPixel)
            {
                if (InsertSamples)
                {
                    bool shrinked;
                    Contour.InsertValue(m_CurrentPixel++, m_MaxValue, m_MinValue, out shrinked);

                    if (shrinked)
                    {
                        // After the outline is halved, the cursor and the samples per column are
                        // scaled to match, so later columns keep the same time scale.
                        m_CurrentPixel /= 2;
                        m_SampleCountPerPixel *= 2;
                        if (m_RefreshInterval > 1)
                        {
                            m_RefreshInterval = (int)Math.Ceiling(500d / m_SampleCountPerPixel);
                        }
                    }
                }
                else
                {
                    Contour.AddValue(m_CurrentPixel++, m_MaxValue, m_MinValue);
                }
                m_SampleCount = 0;
                // Peaks restart at zero, so each column's max is never below 0 and its min never
                // above 0.
                m_MaxValue = 0;
                m_MinValue = 0;

                m_RefreshCount++;

                pixelAdded = true;

                if (m_RefreshCount >= m_RefreshInterval)
                {
                    m_RefreshCount = 0;
                    refreshNeeded = true;
                }
            }
        }

        public bool Save(string path, bool isLeftTrack)
        {
            // The outline file sits next to the audio file, with the extension replaced.
            string metaPath = path.Substring(0, path.LastIndexOf('.')) + mediaplayer.OutlineHelper.ReplacePath(1429);

            // An existing outline file is left untouched and false is returned.
            if (!File.Exists(metaPath))
            {
                try
                {
                    // Save the generated contour as a metadata file
                    AudioMetadata meta = new AudioMetadata();

                    if (isLeftTrack)
                    {
                        meta.LeftContour = Contour.MaxValues;
                        // Only the max values are stored; the opposite track gets an empty int
                        // array of matching length.
                        meta.RightIntContour = new int[PIXELCOUNT];
                    }
                    else
                    {
                        meta.RightContour = Contour.MaxValues;
                        meta.LeftIntContour = new int[PIXELCOUNT];
                    }

                    meta.Save(metaPath);
                    return true;
                }
                catch { }
            }
            return false;
        }
    }

    
}

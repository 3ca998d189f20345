/*
 * Stores a waveform outline as two parallel arrays of per-column maximum and minimum values and
 * edits them in place. AddValue overwrites a single column. InsertValue grows both arrays by one;
 * when they reach twice the starting size, it halves them by averaging neighbouring pairs and
 * reports this through its out flag. InsertBlank inserts a zero column at a position scaled from a
 * time. InsertSilence splices runs of zeros into a copy of the arrays and resamples the result
 * back to the current length by linear interpolation. The arrays are handed out directly, so
 * callers can change the stored values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Lantalix.Media
{
    public class WaveformContour
    {
        private float[] m_MaxValues;
        private float[] m_MinValues;
        /// <summary>
        /// The length fixed at construction. InsertValue compares the array size against twice this
        /// value to decide when to halve.
        /// </summary>
        private int m_StoreLength;

        public WaveformContour(int size)
        {
            m_StoreLength = size;
            MaxValues = new float[size];
            MinValues = new float[size];
        }

        public WaveformContour(float[] values)
        {
            m_StoreLength = values.Length;
            MaxValues = values;
            // Builds a symmetric contour in which each minimum is the negated maximum, so 0.4
            // gives -0.4. The maximum array is kept as given, not copied.
            MinValues = Array.ConvertAll(values, x => -x);
        }

        public float[] MaxValues
        {
            get
            {
                return this.m_MaxValues;
            }
            private set
            {
                this.m_MaxValues = value;
            }
        }

        public float[] MinValues
        {
            get
            {
                return this.m_MinValues;
            }
            private set
            {
                this.m_MinValues = value;
            }
        }

        public void AddValue(int index, float maxValue, float minValue)
        {
            // Indexes at or past the end are ignored, so a producer that keeps counting past the
            // last column does not throw.
            if (index < MaxValues.Length)
            {
                MaxValues[index] = maxValue;
                MinValues[index] = minValue;
            }
        }

        public void InsertValue(int index, float maxValue, float minValue, out bool shrinked)
        {
            shrinked = false;
            // An index beyond the end is clamped so the value is appended.
            index = Math.Min(MaxValues.Length, index);
            List<float> temp = new List<float>(MaxValues);
            temp.Insert(index, maxValue);

            List<float> tempMin = new List<float>(MinValues);
            tempMin.Insert(index, minValue);

            // This fires only when the size reaches exactly twice m_StoreLength. With 800 columns,
            // 800 inserts bring the arrays to 1600, which collapse back to 800 pair averages;
            // columns 0 and 1, for example, become column 0.
            if (temp.Count == m_StoreLength * 2)
            {
                MaxValues = new float[m_StoreLength];
                MinValues = new float[m_StoreLength];

                for (int i = 0; i < m_StoreLength; i++)
                {
                    MaxValues[i] = (temp[i * 2] + temp[i * 2 + 1]) / 2f;
                    MinValues[i] = (tempMin[i * 2] + tempMin[i * 2 + 1]) / 2f;
                }

                shrinked = true;
            }
            else
            {
                // Below that threshold the arrays simply grow by one, so their length can differ
                // from m_StoreLength between halvings.
                MaxValues = temp.ToArray();
                MinValues = tempMin.ToArray();
            }
        }

        public void InsertBlank(int position, int duration)
        {
            if (duration > 0)
            {
                bool shrinked;
                // Example: position 30 of a duration of 120 with 800 columns gives index 200.
                int index = (int)Math.Round((double)position / duration * MaxValues.Length);
                InsertValue(index, 0, 0, out shrinked);
            }
        }

        // inserts a full blank part
        public void InsertSilence(int startTime, int silenceDuration, int totalDuration)
        {
            InsertSilentSlices(totalDuration, new List<RecordingSlice>() { new RecordingSlice(startTime, silenceDuration) });
        }

        // uses a list of recording slices to insert silent parts
        public void InsertSilentSlices(int duration, List<RecordingSlice> studentSlices)
        {
            if (duration <= 0)
                return;
            if (studentSlices.Count <= 0)
                return;

            // Time left after removing all slice durations; if the slices cover the whole duration
            // nothing of the old outline remains, so it is all silence.
            int millisecondsWithoutSlices = duration;
            foreach (RecordingSlice slice in studentSlices)
            {
                millisecondsWithoutSlices -= slice.Duration;
            }
            if (millisecondsWithoutSlices <= 0)
            {
                Array.Clear(MaxValues, 0, MaxValues.Length);
                Array.Clear(MinValues, 0, MinValues.Length);
                return;
            }

            // Maps the remaining time onto the current column count. For example, 800 columns over
            // 10000 ms of remaining audio give 0.08 columns per millisecond.
            float pixelsPerMillisecond = Convert.ToSingle(MaxValues.Length) / Convert.ToSingle(millisecondsWithoutSlices);
            List<float> maxValues = MaxValues.ToList();
            List<float> minValues = MinValues.ToList();
            int millisecondsInOldWave = 0;

            for (int i = 0; i < studentSlices.Count; i++)
            {
                // Slice start times are shifted by the silence already inserted, and the position
                // is clamped to the end of the list, where the silence is appended.
                int position = Math.Min(Convert.ToInt32((studentSlices[i].StartTime + millisecondsInOldWave) * pixelsPerMillisecond), maxValues.Count);
                // At 0.08 columns per millisecond, a 2500 ms slice becomes 200 zero columns.
                int pixelCount = Convert.ToInt32(studentSlices[i].Duration * pixelsPerMillisecond);
                List<float> silentPart = new List<float>();
                List<float> silentMinPart = new List<float>();
                if (silentPart.Count < pixelCount)
                {
                    // New float arrays start filled with zeros, which is what makes the inserted
                    // run silent.
                    silentPart.AddRange(new float[pixelCount - silentPart.Count]);
                    silentMinPart.AddRange(new float[pixelCount - silentMinPart.Count]);
                }
                else if (silentPart.Count > pixelCount)
                {
                    silentPart.RemoveRange(pixelCount, silentPart.Count - pixelCount);
                    silentMinPart.RemoveRange(pixelCount, silentMinPart.Count - pixelCount);
                }

                maxValues.InsertRange(position, silentPart);
                minValues.InsertRange(position, silentMinPart);

                // Adds the slice's duration so later slices are placed after the silence already
                // inserted.
                millisecondsInOldWave += studentSlices[i].Duration;
            }

            //resampling to the size of our waveform
            float resampleFactor = Convert.ToSingle(maxValues.Count) / Convert.ToSingle(MaxValues.Length);
            // Each output column i reads position i * resampleFactor in the longer list and blends
            // the entries at its floor and ceiling. Shrinking 1000 entries to 800 gives a factor
            // of 1.25, so column 3 reads 3.75 and takes 25% of entry 3 and 75% of entry 4.
            for (int i = 0; i < MaxValues.Length; i++)
            {
                MaxValues[i] = Interpolate(
                    Convert.ToSingle(Math.Floor(i * resampleFactor)), 
                    Convert.ToSingle(Math.Ceiling(i * resampleFactor)), 
                    i * resampleFactor, 
                    maxValues[Convert.ToInt32(Math.Floor(i * resampleFactor))], 
                    maxValues[Convert.ToInt32(Math.Ceiling(i * resampleFactor))]);

                MinValues[i] = Interpolate(
                    Convert.ToSingle(Math.Floor(i * resampleFactor)),
                    Convert.ToSingle(Math.Ceiling(i * resampleFactor)),
                    i * resampleFactor,
                    minValues[Convert.ToInt32(Math.Floor(i * resampleFactor))],
                    minValues[Convert.ToInt32(Math.Ceiling(i * resampleFactor))]);
            }
        }
        
        /// <summary>
        /// Linear interpolation between (from, fromValue) and (till, tillValue). When both
        /// positions coincide, as they do for whole-number positions, both values come from the
        /// same entry, so tillValue is returned.
        /// </summary>
        private float Interpolate(float from, float till, float current, float fromValue, float tillValue)
        {
            if (till - from == 0)
                return tillValue;

            return ((till - current) * fromValue + (current - from) * tillValue) / (till - from);
        }
    }
}

/*
 * Turns free text such as "5-10; 8-20\n50, *-3" into merged, sorted number ranges clamped to [min,
 * max]. Parse normalises separators to commas and reads each token as a start-end pair. It drops
 * reversed pairs, merges overlapping ones and writes the result to Sequences as start0, end0,
 * start1, end1 and so on. With min 1 and max 100 that text gives 1, 3, 5, 20, 50, 50. Min and Max
 * come from the constructor and serve both as clamp bounds and as the values for open or "*" ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MotionBlitzWpf
{
    public class SequenceParser
    {
        private long min;
        private long max;
        /// <summary>
        /// Flat result list: each even index holds a range start and the next index its end. Only a
        /// Parse call with non-empty text replaces it.
        /// </summary>
        private List<long> sequences = new List<long>();

        public SequenceParser(long min, long max)
        {
            this.min = min;
            this.max = max;
        }

        public long Min
        {
            get { return min; }
        }

        public long Max
        {
            get { return max; }
        }

        public List<long> Sequences
        {
            get { return sequences; }
        }

        public void Parse(string Text)
        {
            // Null or empty text returns at once, so Sequences keeps the result of the previous
            // call.
            if (!string.IsNullOrEmpty(Text))
            {
                List<long> sequencesStart = new List<long>();
                List<long> sequencesEnd = new List<long>();

                // Line breaks and semicolons become commas and spaces vanish. With the loop below,
                // "1 - 3;\r\n7" ends up as "1-3,7".
                Text = Text.Replace("\r\n", ",");
                Text = Text.Replace("\n", ",");
                Text = Text.Replace(";", ",");
                Text = Text.Replace(" ", string.Empty);

                if (Text.EndsWith(","))
                    Text = Text.TrimEnd(',');

                // Removes each comma that directly follows another. The i-- re-checks the same
                // position, so "1,,,2" collapses to "1,2".
                for (int i = 0; i < Text.Length - 1; i++)
                {
                    if (Text[i] == ',' && Text[i + 1] == ',' ||
                        i == Text.Length - 2 && Text[i + 1] == ',')
                    {
                        Text = Text.Remove(i + 1, 1);
                        i--;
                    }
                }

                #region split

                string[] seqData = Text.Split(',');

                for (int i = 0; i < seqData.Length; i++)
                {
                    if (seqData[i].Length == 0)
                        continue;

                    // A single number n becomes "n-n". An empty side then takes min or max, so
                    // "-20" means min to 20 and "30-" means 30 to max.
                    if (!seqData[i].Contains('-'))
                        seqData[i] += "-" + seqData[i];
                    string[] tmpData = seqData[i].Split('-');

                    if (tmpData[0] == "")
                        tmpData[0] = min.ToString();
                    if (tmpData[1] == "")
                        tmpData[1] = max.ToString();

                    long start = 0;
                    long end = 0;



                    // With more than one dash, as in "2-5-9", each non-empty part is tried as
                    // start while start is still 0, and every later part overwrites end, giving
                    // start 2 and end 9. An end that parses to 0 becomes max.
                    if (tmpData.Length != 2)
                    {
                        if (tmpData != null)
                        {
                            for (int j = 0; j < tmpData.Length; j++)
                            {
                                if (!string.IsNullOrEmpty(tmpData[j]))
                                {
                                    if (start == 0)
                                    {
                                        long.TryParse(tmpData[j], out start);

                                        if (start == 0 && tmpData[j] == "*")
                                            start = min;
                                    }
                                    else
                                    {
                                        long.TryParse(tmpData[j], out end);

                                        if (end == 0)
                                            end = max;
                                    }
                                }
                            }
                        }

                        if (start != 0 && end == 0)
                        {
                            end = start;
                        }
                    }
                    else
                    {
                        // With exactly one dash, text that fails to parse yields 0, and "*" stands
                        // for min or max.
                        long.TryParse(tmpData[0], out start);
                        long.TryParse(tmpData[1], out end);

                        if (tmpData[0] == "*")
                            start = min;
                        if (tmpData[1] == "*")
                            end = max;

                    }

                    // Both sides are clamped into [min, max], and a reversed pair such as 9-4 is
                    // dropped. With max 100, "90-150" keeps 90-100, and an unparsable token read
                    // as 0 becomes min-min when min is above 0.
                    if (start >= 0 && end >= 0)
                    {
                        if (start < min)
                            start = min;
                        if (start > max)
                            start = max;

                        if (end < min)
                            end = min;
                        if (end > max)
                            end = max;

                        if (end >= start)
                        {
                            sequencesStart.Add(start);
                            sequencesEnd.Add(end);
                        }
                    }
                }

                // Two passes merge overlaps: when entry i starts inside entry k, i takes k's start
                // and both take the larger end, so (5,10) and (8,20) both become (5,20).
                for (int j = 0; j < 2; j++)
                {
                    for (int i = 0; i < sequencesStart.Count; i++)
                    {
                        for (int k = 0; k < sequencesEnd.Count; k++)
                        {
                            if (i != k)
                            {
                                if (sequencesStart[k] <= sequencesStart[i] && sequencesStart[i] <= sequencesEnd[k])
                                {
                                    sequencesStart[i] = sequencesStart[k];

                                    if (sequencesEnd[i] < sequencesEnd[k])
                                    {
                                        sequencesEnd[i] = sequencesEnd[k];
                                    }

                                    if (sequencesEnd[i] > sequencesEnd[k])
                                    {
                                        sequencesEnd[k] = sequencesEnd[i];
                                    }
                                }
                            }
                        }
                    }
                }

                sequences.Clear();

                // Sorts the starts and gives each one the end of the first entry with that start,
                // found through IndexOf, so merged duplicates become identical pairs.
                List<long> Tmp = new List<long>(sequencesStart);
                List<long> TmpEnd = new List<long>();

                Tmp.Sort();

                for (int i = 0; i < Tmp.Count; i++)
                {
                    int index = sequencesStart.IndexOf(Tmp[i]);
                    TmpEnd.Add(sequencesEnd[index]);
                }

                sequencesStart = Tmp;
                sequencesEnd = TmpEnd;

                // Keeps one pair per start value. Contains searches the whole flat list, ends
                // included.
                for (int i = 0; i < sequencesStart.Count; i++)
                {
                    if (!sequences.Contains(sequencesStart[i]))
                    {
                        sequences.Add(sequencesStart[i]);
                        sequences.Add(sequencesEnd[i]);
                    }
                }
                #endregion
            }
        }
    }
}

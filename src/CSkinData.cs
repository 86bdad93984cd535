/*
 * Parses name-to-values entries from one skin file and serves them by name. The constructor tries
 * the folder's files in sorted name order, loading each into the one shared dictionary and keeping
 * the first whose Display entry matches the display size; with no match it reloads the first file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace SimplePiano
{
    /// <summary>
    /// Reads a skin's definition file (*.skn) from its folder. Lines are "Name=value,value,...";
    /// '#' starts a comment line and blank lines are skipped. Where the folder holds several
    /// files, the one whose Display entry has the display's size is taken, else the first.
    /// </summary>
    public class CSkinData
    {
        private Dictionary<string, string[]> mData = new Dictionary<string, string[]>();

        public CSkinData(string BasePath, Size DisplaySize)
        {
            string[] Files = Directory.GetFiles(BasePath, "*.skn");
            // Sorting fixes which file is first: with a.skn at 240x320 and b.skn at 480x640, a
            // 100x100 display gets a.skn.
            Array.Sort(Files);
            if (Files.Length == 0)
            {
                throw new FileNotFoundException("No skin file (*.skn) in " + BasePath);
            }

            foreach (string FileName in Files)
            {
                LoadData(FileName);
                // A file without Display is passed over; one whose Display has fewer than four
                // values throws.
                string[] Display = TryGetStrings("Display");
                if (Display != null && ToRectangle(Display).Size == DisplaySize)
                {
                    return;
                }
            }
            LoadData(Files[0]);
        }

        private void LoadData(string FileName)
        {
            // Clearing is needed because each candidate file loads into the same dictionary.
            mData.Clear();
            foreach (string Line in File.ReadAllLines(FileName))
            {
                if (Line.Trim().Length != 0 && Line.Trim()[0] != '#')
                {
                    // A line without '=' throws here; with more than one '=', only the text
                    // between the first two is kept.
                    string[] SplitResult = Line.Split('=');
                    string[] Values = SplitResult[1].Split(',');
                    for (int i = 0; i < Values.Length; i++)
                    {
                        Values[i] = Values[i].Trim();
                    }
                    // Names are trimmed and compared case-sensitively; a repeated name keeps its
                    // last values.
                    mData[SplitResult[0].Trim()] = Values;
                }
            }
        }

        public Rectangle GetRectangle(string Name)
        {
            return ToRectangle(GetStrings(Name));
        }

        public string[] GetStrings(string Name)
        {
            string[] Values = TryGetStrings(Name);
            if (Values == null)
            {
                throw new Exception("The skin has no entry " + Name + ".");
            }
            return Values;
        }

        public string[] TryGetStrings(string Name)
        {
            string[] Values;
            if (mData.TryGetValue(Name, out Values))
            {
                return Values;
            }
            return null;
        }

        private static Rectangle ToRectangle(string[] Values)
        {
            // Values are x, y, width, height; further values are ignored.
            return new Rectangle(Convert.ToInt32(Values[0]), Convert.ToInt32(Values[1]),
                                 Convert.ToInt32(Values[2]), Convert.ToInt32(Values[3]));
        }
    }
}

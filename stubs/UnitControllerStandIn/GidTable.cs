// Stand-in for the unit controller (a device that can't be had here), used to run the program and
// its tests without one. This file holds the unit's points, loaded from the same GID table CSV the
// program loads.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace BelroLia.Stubs.UnitController
{
    internal enum PointKind { Float, Int, Multistate, Text }

    /// <summary>One point of the unit: its table row and its current value.</summary>
    internal sealed class Point
    {
        public int Gid;
        public string Label;
        public PointKind Kind;
        public string Min;
        public string Max;
        public List<string> States = new List<string>();

        /// <summary>Current value of a numeric point (Float, Int or state index).</summary>
        public double Number;

        /// <summary>Current value of a text point.</summary>
        public string Text = "";

        public bool IsNumeric { get { return Kind != PointKind.Text; } }

        /// <summary>Index of the state named <paramref name="name"/> (case-insensitive, trimmed), or -1.</summary>
        public int StateIndex(string name)
        {
            for (int i = 0; i < States.Count; i++)
            {
                if (string.Equals(States[i].Trim(), name, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }
    }

    /// <summary>
    /// Reads a GID table CSV: header line skipped, plain ',' split. Column 0 GID, 1 label, 2 type
    /// (DT_NUM, DT_ENUM, DT_STRING, DT_TEXT80; other types ignored), 6 (DT_NUM: above 1 means
    /// Float), 8 min, 9 max, 10 initial value, 17 DT_ENUM state names joined by ';'. Missing
    /// trailing columns read as empty; a row whose GID is not a number is skipped.
    /// </summary>
    internal static class GidTable
    {
        public static Dictionary<int, Point> Load(string path)
        {
            var points = new Dictionary<int, Point>();
            string[] lines = File.ReadAllLines(path);
            for (int i = 1; i < lines.Length; i++)
            {
                string[] cols = lines[i].Split(',');
                int gid;
                if (!int.TryParse(Col(cols, 0).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out gid)
                    || gid < 0 || gid > ushort.MaxValue)
                {
                    continue;
                }
                var p = new Point
                {
                    Gid = gid,
                    Label = Col(cols, 1).Trim().ToUpperInvariant(),
                    Min = Col(cols, 8),
                    Max = Col(cols, 9),
                };
                string type = Col(cols, 2).Trim();
                string initial = Col(cols, 10);
                switch (type)
                {
                    case "DT_NUM":
                        int decimalInfo;
                        int.TryParse(Col(cols, 6).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out decimalInfo);
                        p.Kind = decimalInfo > 1 ? PointKind.Float : PointKind.Int;
                        p.Number = ParseNumber(NoWhitespace(initial));
                        if (p.Kind == PointKind.Int)
                        {
                            p.Number = Math.Round(p.Number);
                        }
                        break;
                    case "DT_ENUM":
                        p.Kind = PointKind.Multistate;
                        p.States.AddRange(Col(cols, 17).Split(';'));
                        string value = NoWhitespace(initial);
                        uint index;
                        if (uint.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out index))
                        {
                            p.Number = index;
                        }
                        else
                        {
                            // A state name instead of an index: look it up, else state 0.
                            p.Number = Math.Max(0, p.StateIndex(initial.Trim()));
                        }
                        break;
                    case "DT_STRING":
                    case "DT_TEXT80":
                        p.Kind = PointKind.Text;
                        p.Text = initial;
                        break;
                    default:
                        continue;
                }
                // A GID listed twice keeps its first row.
                if (!points.ContainsKey(gid))
                {
                    points.Add(gid, p);
                }
            }
            return points;
        }

        private static string Col(string[] cols, int i)
        {
            return i < cols.Length ? cols[i] : "";
        }

        private static string NoWhitespace(string s)
        {
            var chars = new List<char>(s.Length);
            foreach (char c in s)
            {
                if (!char.IsWhiteSpace(c))
                {
                    chars.Add(c);
                }
            }
            return new string(chars.ToArray());
        }

        private static double ParseNumber(string s)
        {
            double d;
            return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0;
        }
    }
}

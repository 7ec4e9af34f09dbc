using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Draverix
{
    /// <summary>
    /// Grouped log lines: lines are collected per sample and printed together.
    /// </summary>
    public class LogS
    {
        public static LogS Instance = new LogS();

        /// <summary>
        /// Which log a line belongs to.
        /// </summary>
        public enum Sample
        {
            Other
        }

        /// <summary>
        /// The lines collected for one sample, indented by the group level.
        /// </summary>
        public class LogGroup
        {
            public StringBuilder Lines = new StringBuilder();
            public int Level;

            public void AddS(string line)
            {
                Lines.Append(' ', Level * 2).AppendLine(line);
            }
        }

        private Dictionary<Sample, LogGroup> groups = new Dictionary<Sample, LogGroup>();

        /// <summary>
        /// The group of a sample, with the indent level for the next lines.
        /// </summary>
        public LogGroup Group(Sample sample, int level)
        {
            if (!groups.TryGetValue(sample, out LogGroup group))
            {
                group = groups[sample] = new LogGroup();
            }
            group.Level = level;
            return group;
        }

        /// <summary>
        /// Prints the collected lines of a sample and empties it.
        /// </summary>
        public void printLog(Sample sample)
        {
            if (groups.TryGetValue(sample, out LogGroup group) && group.Lines.Length > 0)
            {
                Debug.Log(group.Lines.ToString().TrimEnd());
                group.Lines.Clear();
            }
        }
    }
}

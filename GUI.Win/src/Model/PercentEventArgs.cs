/*
 * Event arguments carrying one percentage value, set once at construction and read-only.
 */
using System;

namespace GUI.Win.Model
{
    public class PercentEventArgs : EventArgs
    {
        public double Percent { get; }

        public PercentEventArgs(double percent)
        {
            Percent = percent;
        }
    }
}

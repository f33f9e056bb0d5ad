/*
 * A count with a translatable label for data-bound views. Setting Total raises change notices for
 * Total, TotalString and Text, and InvalidateLocale raises Text and TotalString again after a
 * language change. DataPointInfoPlural picks the singular or plural form by Total and fills in the
 * number. ClearTotals sets every point's count to zero.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using GetText;

namespace Utilzr.WPF.Model
{
    /// <summary>
    /// One counted figure of a scan or clean, with its label.
    /// </summary>
    public abstract class DataPointInfo : INotifyPropertyChanged, ICloneable
    {
        private long _total;

        public event PropertyChangedEventHandler PropertyChanged;

        public long Total
        {
            get => _total;
            set
            {
                _total = value;
                // Text is raised too because its plural form and number depend on Total. The
                // notices fire even when the value is unchanged.
                OnPropertyChanged(nameof(Total), nameof(TotalString), nameof(Text));
            }
        }

        /// <summary>
        /// Formatted with group separators in the current culture at each read, so 1234567 shows as
        /// "1,234,567" under English.
        /// </summary>
        public string TotalString => Total.ToString("N0", CultureInfo.CurrentCulture);

        public abstract ITranslatable Text { get; }

        public void InvalidateLocale()
        {
            OnPropertyChanged(nameof(Text), nameof(TotalString));
        }

        public abstract object Clone();

        protected void OnPropertyChanged(params string[] propertyNames)
        {
            foreach (var name in propertyNames)
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    public class DataPointInfoPlural : DataPointInfo
    {
        private readonly string _singular;
        private readonly string _plural;

        public DataPointInfoPlural(string singular, string plural)
        {
            _singular = singular;
            _plural = plural;
        }

        public override ITranslatable Text => L._ip(_singular, _plural, () => Total, () => L.args(Total));

        public override object Clone()
        {
            // The clone keeps the same label keys and count but has no PropertyChanged subscribers
            // of its own.
            return new DataPointInfoPlural(_singular, _plural) { Total = Total };
        }
    }

    public static class DataPointInfoEx
    {
        public static void ClearTotals(this IEnumerable<DataPointInfo> dataPoints)
        {
            foreach (var dataPoint in dataPoints)
                dataPoint.Total = 0;
        }
    }
}

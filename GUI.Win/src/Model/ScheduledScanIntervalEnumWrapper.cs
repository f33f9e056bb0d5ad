/*
 * Wraps a scheduled scan interval so bound views can show its translatable name, which is
 * recomputed from Interval on every read. Calling LocaleChange raises PropertyChanged for
 * FriendlyName so bindings fetch the text again after a language switch.
 */
using System.ComponentModel;
using System.Linq;
using GetText;
using SharedDesktop;
namespace GUI.Win.Model
{
    public class ScheduledScanIntervalEnumWrapper : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public ScheduledScanInterval Interval { get; }
        public ITranslatable FriendlyName => Interval.ToFriendlyString();

        public ScheduledScanIntervalEnumWrapper(ScheduledScanInterval interval)
        {
            this.Interval = interval;
        }

        public void LocaleChange()
        {
            this.OnPropertyChanged(nameof(this.FriendlyName));
        }
        
        protected virtual void OnPropertyChanged(params string[] propertyNames)
        {
            // Raises one event per name, in the given order; does nothing when no handler is
            // attached.
            propertyNames.ToList().ForEach(p => this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(p)));
        }
    }
}

using System.ComponentModel;
using System.Linq;
using GetText;
using SharedDesktop;
namespace GUI.Win.Model
{
    public class ScheduledScanIntervalEnumWrapper : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public ScheduledScanInterval Internval { get; }
        /// <summary>
        /// Recomputed on every read, so a binding refreshed by LocaleChange picks up the current
        /// language.
        /// </summary>
        public ITranslatable FriendlyName => Internval.ToFriendlyString();

        public ScheduledScanIntervalEnumWrapper(ScheduledScanInterval interval)
        {
            this.Internval = interval;
        }

        public void LocaleChange()
        {
            this.OnPropertyChanged(new[] { nameof(this.FriendlyName) });
        }
        
        protected virtual void OnPropertyChanged(params string[] propertyNames)
        {
            // One event per name; nothing is raised when no handler is attached.
            propertyNames.ToList().ForEach(p => this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(p)));
        }
    }
}

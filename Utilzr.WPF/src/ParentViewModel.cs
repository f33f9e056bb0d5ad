/*
 * Base for view models: raises PropertyChanged for one property, named by the calling member by
 * default, or for several in turn. LogCat gives a log category taken from the runtime type name,
 * so each subclass logs under its own name.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Utilzr.WPF
{
    public abstract class ParentViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The log category of this view model.
        /// </summary>
        protected string LogCat => GetType().Name;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(params string[] propertyNames)
        {
            foreach (var name in propertyNames)
                OnPropertyChanged(name);
        }
    }
}

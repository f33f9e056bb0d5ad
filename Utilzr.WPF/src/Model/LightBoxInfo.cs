using System.ComponentModel;
using System.Windows.Input;

namespace Utilzr.WPF.Model
{
    /// <summary>
    /// What a lightbox host shows: the content, whether it is showing, whether the page behind it
    /// is dimmed and whether it has a close button of its own.
    /// </summary>
    public class LightBoxInfo : INotifyPropertyChanged
    {
        private bool _show;

        public event PropertyChangedEventHandler PropertyChanged;

        public object Content { get; }
        public bool ShowBackground { get; }
        public bool ShowCloseButton { get; }
        public ICommand CloseCommand { get; }

        public bool Show
        {
            get => _show;
            set
            {
                if (_show == value) return;
                _show = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Show)));
            }
        }

        public LightBoxInfo(object content, bool show, bool showBackground, bool showCloseButton = false)
        {
            Content = content;
            _show = show;
            ShowBackground = showBackground;
            ShowCloseButton = showCloseButton;
            CloseCommand = new RelayCommand(obj => Show = false);
        }

        public static LightBoxInfo Empty()
        {
            return new LightBoxInfo(null, false, false);
        }
    }
}

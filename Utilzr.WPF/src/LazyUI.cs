using System;
using System.Windows;
using Utilzr.WPF.Util;

namespace Utilzr.WPF
{
    /// <summary>
    /// A view built on first use. With a data context given, the view gets it; otherwise it
    /// inherits the one of the place that hosts it.
    /// </summary>
    public class LazyUI
    {
        private readonly Func<FrameworkElement> _factory;
        private readonly object _dataContext;
        private FrameworkElement _value;

        public LazyUI(Func<FrameworkElement> factory) : this(factory, null)
        {
        }

        public LazyUI(Func<FrameworkElement> factory, object dataContext)
        {
            _factory = factory;
            _dataContext = dataContext;
        }

        public FrameworkElement Value
        {
            get
            {
                if (_value == null)
                {
                    _value = _factory();
                    if (_dataContext != null)
                        _value.DataContext = _dataContext;
                }
                return _value;
            }
        }
    }

    /// <summary>
    /// A value created on first use on the UI thread, whichever thread asks for it.
    /// </summary>
    public class LazyLoadDispatch<T>
    {
        private readonly Func<T> _factory;
        private T _value;
        private bool _created;

        public LazyLoadDispatch(Func<T> factory)
        {
            _factory = factory;
        }

        public T Value
        {
            get
            {
                if (!_created)
                {
                    Application.Current.Dispatcher.SafeInvoke(() => _value = _factory());
                    _created = true;
                }
                return _value;
            }
        }
    }
}

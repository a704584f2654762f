// Stand-in for MvvmLightLibs (GalaSoft.MvvmLight): the view-model base with property change notification.
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GalaSoft.MvvmLight
{
    public class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool Set<T>(ref T field, T newValue, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, newValue)) return false;
            field = newValue;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected bool Set<T>(string propertyName, ref T field, T newValue)
        {
            return Set(ref field, newValue, propertyName);
        }
    }

    public class ViewModelBase : ObservableObject
    {
        /// <summary>
        /// Fixed false; MvvmLight reports true inside a designer.
        /// </summary>
        public bool IsInDesignMode => false;
        public static bool IsInDesignModeStatic => false;
    }
}

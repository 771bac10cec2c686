/*
 * Base of the program's view models: the same SetProperty and SetPropertyIf forms as ModelBase,
 * which store a new value, raise PropertyChanged and then run an optional follow-up action.
 * RaisePropertyChanged(null) tells bindings that every property may have changed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PECore
{
    /// <summary>
    /// Базов клас на изгледните модели - известява за промяна на свойствата.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            return SetProperty(ref storage, value, null, propertyName);
        }

        protected bool SetProperty<T>(ref T storage, T value, Action notifyPropertyChanged, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;

            storage = value;
            OnPropertyChanged(propertyName);
            notifyPropertyChanged?.Invoke();
            return true;
        }

        /// <summary>
        /// Записва стойността само ако условието е изпълнено.
        /// </summary>
        protected bool SetPropertyIf<T>(bool condition, ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            return condition && SetProperty(ref storage, value, null, propertyName);
        }

        protected bool SetPropertyIf<T>(bool condition, ref T storage, T value, string propertyName, Action notifyPropertyChanged)
        {
            return condition && SetProperty(ref storage, value, notifyPropertyChanged, propertyName);
        }

        protected bool SetPropertyIf<T>(bool condition, ref T storage, T value, Action notifyPropertyChanged, [CallerMemberName] string propertyName = null)
        {
            return condition && SetProperty(ref storage, value, notifyPropertyChanged, propertyName);
        }

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void RaisePropertyChanged(string propertyName)
        {
            OnPropertyChanged(propertyName);
        }

        public void OnPropertysChanged(params string[] propertyNames)
        {
            if (propertyNames == null) return;
            foreach (string propertyName in propertyNames)
                OnPropertyChanged(propertyName);
        }
    }
}

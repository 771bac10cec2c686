/*
 * Base of the program's models. Each property setter goes through SetProperty or SetPropertyIf,
 * which store a new value, mark the global ChangeVersion when the model's edits invalidate
 * calculations, raise PropertyChanged and then run an optional follow-up action. Group rows cache
 * their sums per ChangeVersion, so every real change moves it on. DeferNotifications collects the
 * notifications of all models on the current thread and raises each name once when the outermost
 * scope ends. The class has no public settable property, so XmlSerializer writes nothing of it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;

namespace PECore
{
    /// <summary>
    /// Базов клас на моделите - известява за промяна на свойствата.
    /// </summary>
    [Serializable]
    public class ModelBase : INotifyPropertyChanged, ICloneable
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        private static int changeVersion;

        /// <summary>
        /// Per thread: the models whose notifications wait for the outermost DeferNotifications
        /// scope to end, in the order of their first notification, each with its names.
        /// </summary>
        [ThreadStatic]
        private static int deferDepth;
        [ThreadStatic]
        private static List<ModelBase> deferredModels;
        [ThreadStatic]
        private static Dictionary<ModelBase, List<string>> deferredNames;

        /// <summary>
        /// Брояч на промените по моделите - изчислените суми са валидни само за една негова стойност.
        /// </summary>
        public static int ChangeVersion
        {
            get { return Volatile.Read(ref changeVersion); }
        }

        /// <summary>
        /// Отбелязва промяна, след която изчислените суми се смятат наново.
        /// </summary>
        public static void MarkChanged()
        {
            Interlocked.Increment(ref changeVersion);
        }

        /// <summary>
        /// False for models whose edits change no estimate total (acting, schedule), so their
        /// edits keep the cached sums.
        /// </summary>
        protected virtual bool InvalidatesCalculations => true;

        public virtual object Clone()
        {
            // The copy starts without the original's subscribers.
            ModelBase copy = (ModelBase)MemberwiseClone();
            copy.PropertyChanged = null;
            return copy;
        }

        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            return SetProperty(ref storage, value, null, propertyName);
        }

        protected bool SetProperty<T>(ref T storage, T value, Action notifyPropertyChanged, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;

            storage = value;
            if (InvalidatesCalculations) MarkChanged();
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
            if (deferDepth > 0)
            {
                List<string> names;
                if (!deferredNames.TryGetValue(this, out names))
                {
                    names = new List<string>();
                    deferredNames.Add(this, names);
                    deferredModels.Add(this);
                }
                if (!names.Contains(propertyName)) names.Add(propertyName);
                return;
            }

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void OnPropertysChanged(params string[] propertyNames)
        {
            if (propertyNames == null) return;
            foreach (string propertyName in propertyNames)
                OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Задържа известията на всички модели в тази нишка до края на блока.
        /// </summary>
        protected IDisposable DeferNotifications()
        {
            if (deferDepth++ == 0)
            {
                deferredModels = new List<ModelBase>();
                deferredNames = new Dictionary<ModelBase, List<string>>(ReferenceEqualityComparer.Instance);
            }
            return new DeferScope();
        }

        private sealed class DeferScope : IDisposable
        {
            private bool disposed;

            public void Dispose()
            {
                if (disposed) return;
                disposed = true;
                if (--deferDepth > 0) return;

                List<ModelBase> models = deferredModels;
                Dictionary<ModelBase, List<string>> names = deferredNames;
                deferredModels = null;
                deferredNames = null;
                foreach (ModelBase model in models)
                    foreach (string propertyName in names[model])
                        model.OnPropertyChanged(propertyName);
            }
        }
    }
}

/*
 * Base class for serializable view models that raise property-change notifications through a
 * protected helper and offer an overridable Reset hook.
 */
using PropertyChanged;
using System;
using System.ComponentModel;

namespace ai_assistants.ViewModel
{
    [Serializable]
    public class BaseViewModel : INotifyPropertyChanged
    {
        public BaseViewModel() { }

        /// <summary>
        /// The event's backing field is excluded from serialization, so subscribers are not
        /// serialized with the view model.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged = (_, __) => { };

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs) => PropertyChanged?.Invoke(this, eventArgs);

        public virtual void Reset()
        {
        }
    }
}

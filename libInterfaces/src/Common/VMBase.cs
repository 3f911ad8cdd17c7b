/*
 * Gives subclasses a PropertyChanged event that they raise by property name to tell listeners a
 * property has changed.
 */
using System;
using System.ComponentModel;

namespace Common
{
    [Serializable]
    public class VMBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public VMBase()
        {
        }

        protected void RaisePropertyChanged(string property)
        {
            // With no subscribers the event is null, so raising it would throw.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
    }
}

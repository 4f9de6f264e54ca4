/*
 * Base for bindable objects: subclasses call RaisePropertyChangedEvent with a property name to
 * notify listeners such as WinForms bindings.
 */
using System;
using System.ComponentModel;

namespace PhotoCopyShrink
{
    public class ObservableObject : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        protected void RaisePropertyChangedEvent(String propertyName)
        {
            // The local copy avoids calling null if the last handler unsubscribes right after the
            // check.
            PropertyChangedEventHandler eh = PropertyChanged;
            if (eh != null)
            {
                eh(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

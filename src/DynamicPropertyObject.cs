/*
 * Base class that gives derived objects INotifyPropertyChanged support. Subclasses call
 * OnPropertyChanged with a property name to raise the event for any subscribers.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace PRIRORA.UtilsLib
    {
    public abstract class DynamicPropertyObject : INotifyPropertyChanged
        {
        protected DynamicPropertyObject()
            {
            }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        protected virtual void OnPropertyChanged(string propertyName)
            {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

        /// <summary>
        /// Calls to this method are compiled in only where DEBUG is defined. It looks the name up
        /// among the object's TypeDescriptor properties and throws only when a subclass makes
        /// ThrowOnInvalidPropertyName return true.
        /// </summary>
        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
            {
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
                {
                var msg = "Invalid property name: " + propertyName;

                if (ThrowOnInvalidPropertyName)
                    throw new ArgumentException(msg);
                }
            }

        protected virtual bool ThrowOnInvalidPropertyName
            {
            get { return false; }
            }
        }
    }

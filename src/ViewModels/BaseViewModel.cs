/*
 * Gives view models property-change notification and shared access to the data store. Properties
 * call SetProperty, which raises PropertyChanged only when the value actually changes. DataStore
 * is fetched from the service locator on each access.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using Xamarin.Forms;
using RadiologyMeasurements.Models;
using RadiologyMeasurements.Service;
using RadiologyMeasurements.Helpers;

namespace RadiologyMeasurements.ViewModels
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        public CloudDataStore DataStore => ServiceLocator.Instance.Get<CloudDataStore>();

        bool isBusy = false;
        public bool IsBusy
        {
            get { return isBusy; }
            set { SetProperty(ref isBusy, value); }
        }

        string title = string.Empty;
        public string Title
        {
            get { return title; }
            set { SetProperty(ref title, value); }
        }

        /// <summary>
        /// Compares using the type's default equality; an equal value returns false and raises
        /// nothing. Otherwise the field is set, onChanged runs, and then the event fires under the
        /// calling property's name.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value,
            [CallerMemberName]string propertyName = "",
            Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // Copies the handler to a local first, so a subscriber removed on another thread
            // between the check and the call cannot leave a null delegate to invoke.
            var changed = PropertyChanged;
            if (changed != null)
                changed(this, new PropertyChangedEventArgs(propertyName));

            
        }
        #endregion
    }
}

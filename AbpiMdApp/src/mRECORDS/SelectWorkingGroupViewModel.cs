/*
 * Backs a working-group picker: it holds the available groups and the chosen one, and exposes two
 * complementary visibilities so either the selector or a no-groups message is shown. Setters go
 * through SetField, which re-raises notification for every property whose name contains
 * Visibility, Valid or Invalid, here the two visibility properties, before notifying the changed
 * property.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace AbpiMdApp.mRECORDS
{
    public class SelectWorkingGroupViewModel : INotifyPropertyChanged
    {
        private WorkingGroup selectedWorkingGroup;
        private ObservableCollection<WorkingGroup> availableWorkingGroups = new ObservableCollection<WorkingGroup>();

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<WorkingGroup> AvailableWorkingGroups
        {
            get { return availableWorkingGroups; }
            // Only replacing the collection refreshes the visibilities; Add or Remove on the
            // current collection does not raise them.
            set { SetField(ref availableWorkingGroups, value, "AvailableWorkingGroups"); }
        }

        public WorkingGroup SelectedWorkingGroup
        {
            get { return selectedWorkingGroup; }
            set { SetField(ref selectedWorkingGroup, value, "SelectedWorkingGroup"); }
        }

        /// <summary>
        /// Exactly one of this and NoWorkingGroupMessageVisibility is Visible: an empty list
        /// collapses the selector and shows the message.
        /// </summary>
        public Visibility WorkingGroupSelectVisibility
        {
            get
            {
                if (AvailableWorkingGroups.Count <= 0)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        public Visibility NoWorkingGroupMessageVisibility
        {
            get
            {
                if (AvailableWorkingGroups.Count > 0)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Equal values under the default comparer are ignored and return false; a changed value
        /// refreshes both visibilities first.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            RefreshVisibilities();
            OnPropertyChanged(propertyName);
            return true;
        }

        private void RefreshVisibilities()
        {
            foreach (PropertyInfo property in GetType().GetProperties().Where(p => p.Name.Contains("Visibility") || p.Name.Contains("Valid") || p.Name.Contains("Invalid")))
            {
                OnPropertyChanged(property.Name);
            }
        }
    }
}

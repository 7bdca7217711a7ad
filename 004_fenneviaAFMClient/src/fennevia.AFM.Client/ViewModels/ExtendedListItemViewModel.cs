/*
 * A bindable list entry holding display text, an icon string, selection and check flags and an
 * arbitrary Tag. Each setter stores the value and raises PropertyChanged with that property's
 * name, but only when the value differs, so re-assigning the same value sends no notification.
 * ExtendedListItemViewModels collects these items and looks them up by Name.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace fennevia.AFM.Client.ViewModels
{
    public class ExtendedListItemViewModel : INotifyPropertyChanged
    {
                
        public ExtendedListItemViewModel()
        {
        }

        /// <summary>
        /// Assigns through the setters, but no handler can be attached yet, so no events reach
        /// anyone.
        /// </summary>
        public ExtendedListItemViewModel(string name, string description)
        { 
            this.Name = name;
            this.Description = description;
        }

        /// <summary>
        /// Raised from every setter through RaisePropertyChanged, and WPF bindings subscribe to it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private string _Icon;
        public string Icon
        {
            get { return _Icon; }
            set
            {
                if (_Icon != value)
                {
                    _Icon = value;
                    RaisePropertyChanged("Icon");
                }
            }
        }


        private string _Name;
        public string Name
        {
            get { return _Name; }
            set
            {
                if (_Name != value)
                {
                    _Name = value;
                    RaisePropertyChanged("Name");
                }
            }
        }



        private string _Description;
        public string Description
        {
            get { return _Description; }
            set
            {
                if (_Description != value)
                {
                    _Description = value;
                    RaisePropertyChanged("Description");
                }
            }
        }



        private bool _IsSelected;
        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                if (_IsSelected != value)
                {
                    _IsSelected = value;
                    RaisePropertyChanged("IsSelected");
                }
            }
        }



        private bool _IsChecked;
        public bool IsChecked
        {
            get { return _IsChecked; }
            set
            {
                if (_IsChecked != value)
                {
                    _IsChecked = value;
                    RaisePropertyChanged("IsChecked");

                }
            }
        }



        private string _Title;
        public string Title
        {
            get { return _Title; }
            set
            {
                if (_Title != value)
                {
                    _Title = value;
                    RaisePropertyChanged("Title");
                }
            }
        }

        private object _Tag;
        public object Tag
        {
            get { return _Tag; }
            set
            {
                // Tag is typed object, so this check compares references rather than values.
                if (_Tag != value)
                {
                    _Tag = value;
                    RaisePropertyChanged("Tag");
                }
            }
        }

        /// <summary>
        /// With no subscribers the event is null and nothing happens. Otherwise each handler
        /// receives this item and the property name, which must match the binding path for the view
        /// to refresh.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }


    }
}

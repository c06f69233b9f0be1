/*
 * Holds a display label and a string value for picker lists, and lets a bound view observe
 * IsSelected. CompareNameValue is the sort used on those lists, ordering items by the number in
 * Value where it parses.
 */
using System;
using System.ComponentModel;

namespace tBreakWpfApplication.client.ui
{
    /// <summary>
    /// A label and value pair used as a picker item. Only IsSelected raises change notifications.
    /// </summary>
    class NameValue : INotifyPropertyChanged
    {
        private String _name;
        public String Name
        {
            get { return _name; }
            set { _name = value; }
        }

        private String _value;
        public String Value {
            get { return _value; }
            set { _value = value; }
        }

        public NameValue()
        {
        }
        public NameValue(String name, String value)
        {
            _name = name;
            _value = value;
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set {
                // The event is raised on every set, even when the value does not change, and is
                // skipped only when nothing has subscribed.
                _isSelected = value; 
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsSelected"));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Orders numeric values by number, for example "2.5" comes before "15" and "90" comes
        /// before "120".
        /// </summary>
        public static int CompareNameValue(NameValue x, NameValue y) {
            try
            {
                double xv = double.Parse(x.Value);
                double yv = double.Parse(y.Value);
                if (xv < yv) return -1;
                if (xv > yv) return 1;
                return 0;
            }
            catch (Exception) {
                System.Console.WriteLine(x.Value.GetType());
                // If either value fails to parse as a number, both are compared as plain strings,
                // for example "USERS" against "90".
                return x.Value.CompareTo(y.Value);
            }
        }
        public override String ToString() {
            // For example, label "01:30" with value "90" gives "01:30=90".
            return Name + "=" + Value;
        }
    }
}

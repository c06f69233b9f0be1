/*
 * Holds one break plan as plain strings for list binding: name, mode, session length, break,
 * total, off period and active marker. Only IsSelected notifies bindings when it changes. MainPage
 * matches plans by Name, parses Session as minutes, and logs plans through ToString.
 */
using System;
using System.ComponentModel;
using System.Web.Security;
using System.Web;
using System.Management;
using System.Windows.Controls;
using tBreakWpfApplication.client.util;
using System.DirectoryServices;




namespace tBreakWpfApplication.client.ui
{
    /// <summary>
    /// Plain data holder. The other properties hold whatever strings they are given, with no
    /// parsing or checks.
    /// </summary>
    public class Plan : INotifyPropertyChanged
    {
        private String _name;
        private String _onMode;
        /// <summary>
        /// Session length in minutes, kept as text. MainPage parses it with Double.Parse when a
        /// plan is chosen.
        /// </summary>
        private String _session;
        private String _sessionsBreak;
        private String _onTotal;
        private String _offBegin;
        private String _offEnd;
        private String _active;

        /// <summary>
        /// MainPage matches plans by comparing Name with Equals, so it is case-sensitive and a null
        /// Name throws there.
        /// </summary>
        public String Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }


        public String OnMode
        {
            get
            {
                return _onMode;
            }
            set
            {
                _onMode = value;
            }
        }

        public String Session
        {
            get
            {
                return _session;
            }
            set
            {
                _session = value;
            }
        }

        public String SBreak
        {
            get
            {
                return _sessionsBreak;
            }
            set
            {
                _sessionsBreak = value;
            }
        }

        public String OnTotal
        {
            get
            {
                return _onTotal;
            }
            set
            {
                _onTotal = value;
            }
        }
        
        
        public String OffBegin
        {
            get
            {
                return _offBegin;
            }
            set
            {
                _offBegin = value;
            }
        }

        public String OffEnd
        {
            get
            {
                return _offEnd;
            }
            set
            {
                _offEnd = value;
            }
        }

        public String Active
        {
            get
            {
                return _active;
            }
            set
            {
                _active = value;
            }
        }

        private Boolean _isSelected;

        /// <summary>
        /// This is the only property that raises PropertyChanged. Changing the others does not
        /// refresh bound controls.
        /// </summary>
        public Boolean IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;

                // The null check covers the case where no binding has subscribed yet.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsSelected"));
                }
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// Used in log lines such as "lbPlans_SelectionChanged=" + plan. It prints only name, mode,
        /// session, break and total, without the off period or the active marker.
        /// </summary>
        public override string ToString()
        {

            return String.Format("Plan {0}: Mode {1}, Session {2}, break {3}, total {4}",
                this.Name, this.OnMode, this.Session, this.SBreak, this.OnTotal);
        }
    }
}

/*
 * Holds settings for eight numbered groups, each made of two double trim values and a bool enable
 * flag, and tells subscribers whenever any of them is assigned. Each public property reads and
 * writes its own private backing field. Its setter stores the value first and then calls
 * OnPropertyChanged, so a handler that reads the property during the event already sees the new
 * value. The event carries the property's name, which lets a subscriber such as a data binding
 * refresh only that property. The groups share no state, and the properties can be set in any
 * order.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RenreFen.Models
{
    public class ModuleGroupCommandConfigParameters : INotifyPropertyChanged
    {
        /// <summary>
        /// Stays null until something subscribes. After that it fires once for every setter call on
        /// any of the 24 properties.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName makes the compiler pass the calling property's name when no argument is
        /// given. For example, the Group1VRef_Trim setter produces the name "Group1VRef_Trim".
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The null-conditional invoke reads the delegate once, so with no subscribers the call
            // does nothing and does not throw.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Setting this raises PropertyChanged even when the new value equals the current one,
        /// because the setter never compares values. Assigning 0.0 twice therefore notifies twice.
        /// </summary>
        public double Group1VRef_Trim
        {
            get => m_Group1VRef_Trim;
            set
            {
                // The field is written before the notification. If the order were reversed,
                // handlers reading the property during the event would see the old value.
                m_Group1VRef_Trim = value;
                OnPropertyChanged();
            }
        }

        public double Group1IRef_Trim
        {
            get => m_Group1IRef_Trim;
            set
            {
                m_Group1IRef_Trim = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts false, so group 1 is disabled until something assigns true.
        /// </summary>
        public bool Group1IsModuleEnable
        {
            get => m_Group1IsModuleEnable;
            set
            {
                m_Group1IsModuleEnable = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Groups 2 to 8 repeat group 1's pattern: the same two trims and one flag, each with its
        /// own field. Changing one group never touches another.
        /// </summary>
        public double Group2VRef_Trim
        {
            get => m_Group2VRef_Trim;
            set
            {
                m_Group2VRef_Trim = value;
                OnPropertyChanged();
            }
        }

        public double Group2IRef_Trim
        {
            get => m_Group2IRef_Trim;
            set
            {
                m_Group2IRef_Trim = value;
                OnPropertyChanged();
            }
        }

        public bool Group2IsModuleEnable
        {
            get => m_Group2IsModuleEnable;
            set
            {
                m_Group2IsModuleEnable = value;
                OnPropertyChanged();
            }
        }

        public double Group3VRef_Trim
        {
            get => m_Group3VRef_Trim;
            set
            {
                m_Group3VRef_Trim = value;
                OnPropertyChanged();
            }
        }

        public double Group3IRef_Trim
        {
            get => m_Group3IRef_Trim;
            set
            {
                m_Group3IRef_Trim = value;
                // This setter passes the name as a literal string instead of relying on
                // CallerMemberName. It produces the same name today, but renaming the property
                // would leave the old text in the event. Subscribers matching on the new name
                // would then miss this change.
                OnPropertyChanged("Group3IRef_Trim");
            }
        }

        public bool Group3IsModuleEnable
        {
            get => m_Group3IsModuleEnable;
            set
            {
                m_Group3IsModuleEnable = value;
                OnPropertyChanged();
            }
        }

        public double Group4VRef_Trim
        {
            get => m_Group4VRef_Trim;
            set
            {
                m_Group4VRef_Trim = value;
                OnPropertyChanged();
            }
        }

        public double Group4IRef_Trim
        {
            get => m_Group4IRef_Trim;
            set
            {
                m_Group4IRef_Trim = value;
                // This is also a literal name, just like Group3IRef_Trim. It must be kept equal to
                // the property name by hand.
                OnPropertyChanged("Group4IRef_Trim");
            }
        }

        public bool Group4IsModuleEnable
        {
            get => m_Group4IsModuleEnable;
            set
            {
                m_Group4IsModuleEnable = value;
                OnPropertyChanged();
            }
        }

        public double Group5VRef_Trim
        {
            get => m_Group5VRef_Trim;
            set
            {
                m_Group5VRef_Trim = value;
                OnPropertyChanged();
            }
        }

        public double Group5IRef_Trim
        {
            get => m_Group5IRef_Trim;
            set
            {
                m_Group5IRef_Trim = value;
                OnPropertyChanged();
            }
        }

        public bool Group5IsModuleEnable
        {
            get => m_Group5IsModuleEnable;
            set
            {
                m_Group5IsModuleEnable = value;
                OnPropertyChanged();
            }
        }

        public double Group6VRef_Trim
        {
            get => m_Group6VRef_Trim;
            set
            {
                m_Group6VRef_Trim = value;
                OnPropertyChanged();
            }
        }

        public double Group6IRef_Trim
        {
            get => m_Group6IRef_Trim;
            set
            {
                m_Group6IRef_Trim = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The setter raises the event without checking the value, so setting false while the flag
        /// is already false still notifies subscribers.
        /// </summary>
        public bool Group6IsModuleEnable
        {
            get => m_Group6IsModuleEnable;
            set
            {
                m_Group6IsModuleEnable = value;
                OnPropertyChanged();
            }
        }

        public double Group7VRef_Trim
        {
            get => m_Group7VRef_Trim;
            set
            {
                m_Group7VRef_Trim = value;
                OnPropertyChanged();
            }
        }

        public double Group7IRef_Trim
        {
            get => m_Group7IRef_Trim;
            set
            {
                m_Group7IRef_Trim = value;
                OnPropertyChanged();
            }
        }

        public bool Group7IsModuleEnable
        {
            get => m_Group7IsModuleEnable;
            set
            {
                m_Group7IsModuleEnable = value;
                OnPropertyChanged();
            }
        }

 /// <summary>
 /// Group 8 is the last group. Adding a ninth would need three more properties and three more
 /// backing fields in the same form.
 /// </summary>
 public double Group8VRef_Trim
        {
            get => m_Group8VRef_Trim;
            set
            {
                m_Group8VRef_Trim = value;
                OnPropertyChanged();
            }
        }

        public double Group8IRef_Trim
        {
            get => m_Group8IRef_Trim;
            set
            {
                m_Group8IRef_Trim = value;
                OnPropertyChanged();
            }
        }

        public bool Group8IsModuleEnable
        {
            get => m_Group8IsModuleEnable;
            set
            {
                m_Group8IsModuleEnable = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The explicit initializers match the language defaults. As a result every group starts
        /// with both trims at 0.0 and its flag false, and no event fires during construction.
        /// </summary>
        private double m_Group1VRef_Trim = 0.0;
        private double m_Group1IRef_Trim = 0.0;
        private bool m_Group1IsModuleEnable = false;

        private double m_Group2VRef_Trim = 0.0;
        private double m_Group2IRef_Trim = 0.0;
        private bool m_Group2IsModuleEnable = false;

        private double m_Group3VRef_Trim = 0.0;
        private double m_Group3IRef_Trim = 0.0;
        private bool m_Group3IsModuleEnable = false;

        private double m_Group4VRef_Trim = 0.0;
        private double m_Group4IRef_Trim = 0.0;
        private bool m_Group4IsModuleEnable = false;

        private double m_Group5VRef_Trim = 0.0;
        private double m_Group5IRef_Trim = 0.0;
        private bool m_Group5IsModuleEnable = false;

        private double m_Group6VRef_Trim = 0.0;
        private double m_Group6IRef_Trim = 0.0;
        private bool m_Group6IsModuleEnable = false;

        private double m_Group7VRef_Trim = 0.0;
        private double m_Group7IRef_Trim = 0.0;
        private bool m_Group7IsModuleEnable = false;

        /// <summary>
        /// These are group 8's backing fields. Each is written only by its matching property
        /// setter.
        /// </summary>
        private double m_Group8VRef_Trim = 0.0;
        private double m_Group8IRef_Trim = 0.0;
        private bool m_Group8IsModuleEnable = false;
    }
}

/*
 * Holds two id-and-name string pairs plus notes, and raises PropertyChanged on every property set
 * so listeners such as data bindings see new values.
 */
using System.ComponentModel;
using Autodesk.Revit.DB;

namespace BonusTools {
    public class FillPatternReference : INotifyPropertyChanged {

        private string _PrimaryId;
        private string _Primary;
        private string _SecondaryId;
        private string _Secondary;
        private string _Notes;

        /// <summary>
        /// Assigns the backing fields directly, so constructing an instance raises no change
        /// notifications.
        /// </summary>
        public FillPatternReference(string primaryId, string primary, string secondaryId, string secondary, string notes) { 
            _PrimaryId = primaryId;
            _Primary = primary;
            _SecondaryId = secondaryId;
            _Secondary = secondary;
            _Notes = notes;
        
        }

        public string primaryId {
            get { return _PrimaryId; }
            // The string must match the property name exactly because listeners match on it;
            // renaming a property without updating its string silently stops its updates.
            set { _PrimaryId = value; OnPropertyChanged("primaryId"); }
        }
        public string primary {
            get { return _Primary; }
            set { _Primary = value; OnPropertyChanged("primary"); }
        }
        public string secondaryId {
            get { return _SecondaryId; }
            set { _SecondaryId = value; OnPropertyChanged("secondaryId"); }
        }
        public string secondary {
            get { return _Secondary; }
            set { _Secondary = value; OnPropertyChanged("secondary"); }
        }

        public string notes {
            get { return _Notes; }
            set { _Notes = value; OnPropertyChanged("notes"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string property) { OnPropertyChanged(new PropertyChangedEventArgs(property)); }
        /// <summary>
        /// Copying the event to a local before the null check means a listener unsubscribing
        /// between check and call cannot cause a null delegate invocation.
        /// </summary>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e) { PropertyChangedEventHandler handler = PropertyChanged; if (handler != null) handler(this, e); }
    }
}

/*
 * Holds one bindable string, ValueInBox; setting it stores the value and raises PropertyChanged
 * with that property name when a handler is attached.
 */
using System.ComponentModel;
using System.Windows;

namespace UpdateWizard
{
    public class ViewModel : INotifyPropertyChanged
    {
        private string _valueInBox;


        public string ValueInBox
        {
            get { return _valueInBox; }
            set
            {
                _valueInBox = value;
                if (PropertyChanged != null)
                { PropertyChanged(this, new PropertyChangedEventArgs("ValueInBox")); } //notify listeners of the change
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}

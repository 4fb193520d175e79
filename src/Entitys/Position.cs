/*
 * Holds nine bool flags, P11 through P33, for data binding. Each setter stores the value and then
 * raises PropertyChanged with that property's name, even when the value is unchanged.
 * WaterMarkSetting keeps one instance as its Position, writes all nine flags into its JSON, and
 * builds a new instance when that JSON is read back.
 */
using AViewer.Service.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.ComponentModel;

namespace AViewer.Entitys
{
    internal class Position:INotifyPropertyChanged
    {
        private bool p11;
        public bool P11
        {
            get { return p11; }
            set
            {
                // The string passed must match the property name exactly, or bindings to the
                // property miss the update.
                p11 = value; OnPropertyChanged(new PropertyChangedEventArgs("P11"));
            }
        }
        private bool p12;
        public bool P12
        {
            get { return p12; }
            set
            {
                p12 = value; OnPropertyChanged(new PropertyChangedEventArgs("P12"));
            }
        }
        private bool p13;
        public bool P13
        {
            get { return p13; }
            set
            {
                p13 = value; OnPropertyChanged(new PropertyChangedEventArgs("P13"));
            }
        }
        private bool p21;
        public bool P21
        {
            get { return p21; }
            set
            {
                p21 = value; OnPropertyChanged(new PropertyChangedEventArgs("P21"));
            }
        }
        private bool p22;
        public bool P22
        {
            get { return p22; }
            set
            {
                p22 = value; OnPropertyChanged(new PropertyChangedEventArgs("P22"));
            }
        }
        private bool p23;
        public bool P23
        {
            get { return p23; }
            set
            {
                p23 = value; OnPropertyChanged(new PropertyChangedEventArgs("P23"));
            }
        }
        private bool p31;
        public bool P31
        {
            get { return p31; }
            set
            {
                p31 = value; OnPropertyChanged(new PropertyChangedEventArgs("P31"));
            }
        }
        private bool p32;
        public bool P32
        {
            get { return p32; }
            set
            {
                p32 = value; OnPropertyChanged(new PropertyChangedEventArgs("P32"));
            }
        }
        private bool p33;
        public bool P33
        {
            get { return p33; }
            set
            {
                p33 = value; OnPropertyChanged(new PropertyChangedEventArgs("P33"));
            }
        }
        /// <summary>
        /// Public so callers can raise a notice themselves. The null check skips raising when no
        /// handler is attached, as inside an object initializer, since handlers can only attach
        /// after construction.
        /// </summary>
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                // The sender is this instance, so one handler can serve several Position objects
                // and tell them apart.
                PropertyChanged(this, e);
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}

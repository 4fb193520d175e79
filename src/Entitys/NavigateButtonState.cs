/*
 * Holds the visibility and enabled state of back, next and finish buttons for binding.
 * BackVisibility, NextEnable and FinishEnable raise PropertyChanged on every set, even when the
 * value is unchanged.
 */
using System.ComponentModel;
using System.Windows;

namespace AViewer.Entitys
{
    class NavigateButtonState : INotifyPropertyChanged
    {
        private Visibility backVisibility;
        private bool nextEnable;
        private bool finishEnable;

        public Visibility BackVisibility
        {
            get
            {
                return backVisibility;
            }
            set
            {
                backVisibility = value;
                OnPropertyChanged(new PropertyChangedEventArgs("BackVisibility"));
            }
        }
        /// <summary>
        /// NextVisibility and FinishVisibility are plain auto-properties that raise no
        /// notification, so a bound view does not update when they change after binding.
        /// </summary>
        public Visibility NextVisibility { get; set; }
        public Visibility FinishVisibility { get; set; }
        
        public bool NextEnable
        {
            get
            {
                return nextEnable;
            }
            set
            {
                nextEnable = value;
                OnPropertyChanged(new PropertyChangedEventArgs("NextEnable"));
            }
        }
        public bool FinishEnable
        {
            get
            {
                return finishEnable;
            }
            set
            {
                finishEnable = value;
                OnPropertyChanged(new PropertyChangedEventArgs("FinishEnable"));
            }
        }

        /// <summary>
        /// Being public, it lets outside code raise PropertyChanged with any property name.
        /// </summary>
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}

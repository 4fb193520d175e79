/*
 * Steps through wizard pages, showing one page at a time and exposing bindable Back, Next and
 * Finish button states for it. Setting Pages shows page 0, collapses the rest, and copies that
 * page's entry from PagesNavigateState into the four button properties. Back and Next move the
 * index by one within bounds and do the same. PagesNavigateState must be assigned before Pages and
 * have an entry for every page.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace AViewer.Entitys
{
    internal class WizardManger:INotifyPropertyChanged 
    {
        /// <summary>
        /// Changed only by the Pages setter, Back and Next. The getter raises no change notice, so
        /// bindings to CurrentPageIndex don't refresh.
        /// </summary>
        private int currentPageIndex;

        public int CurrentPageIndex
        {
            get { return currentPageIndex; }
        }

        private UIElementCollection wizardPages;

        public UIElementCollection Pages
        {
            get { return wizardPages; }
            set { 
                wizardPages = value;
                // Starts again at page 0, so the button state and later Back/Next match the page
                // shown.
                currentPageIndex = 0;
                // An empty collection throws here, since index 0 is read before the count is
                // checked.
                wizardPages[0].Visibility = Visibility.Visible;
                SetButtonState();
                for (int i = 1; i < wizardPages.Count; i++)
                {
                    wizardPages[i].Visibility = Visibility.Collapsed;
                }
            }
        }

        private Visibility backVisibility;

        public Visibility BackVisibility
        {
            get { return backVisibility; }
            set
            {
                backVisibility = value;
                OnPropertyChanged(new PropertyChangedEventArgs("BackVisibility"));
            }
        }
        private Visibility nextVisibility;
        public Visibility NextVisibility
        {
            get { return nextVisibility; }
            set
            {
                nextVisibility = value;
                OnPropertyChanged(new PropertyChangedEventArgs("NextVisibility"));
            }
        }
        private Visibility finishVisibility;
        public Visibility FinishVisibility
        {
            get { return finishVisibility; }
            set
            {
                finishVisibility = value;
                OnPropertyChanged(new PropertyChangedEventArgs("FinishVisibility"));
            }
        }
        private bool finishEnable;
        public bool FinishEnable
        {
            get { return finishEnable; }
            set
            {
                finishEnable = value;
                OnPropertyChanged(new PropertyChangedEventArgs("FinishEnable"));
            }
        }
        public NavigateButtonState[] PagesNavigateState { get; set; }
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, e);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        internal void Back()
        {
            // At page 0 nothing happens, and the buttons keep their state.
            if (currentPageIndex > 0)
            {
                wizardPages[currentPageIndex].Visibility = Visibility.Collapsed;
                currentPageIndex--;
                wizardPages[currentPageIndex].Visibility = Visibility.Visible;
                SetButtonState();
            }
        }

        internal void Next()
        {
            // Stops at the last page: with three pages, Next at index 2 does nothing.
            if (currentPageIndex < wizardPages.Count-1)
            {
                wizardPages[currentPageIndex].Visibility = Visibility.Collapsed;
                currentPageIndex++;
                wizardPages[currentPageIndex].Visibility = Visibility.Visible;
                SetButtonState();
            }
        }

        private void SetButtonState()
        {
            // Indexes PagesNavigateState with the page index, so a shorter array throws
            // IndexOutOfRangeException on reaching a page without an entry.
            this.BackVisibility = PagesNavigateState[currentPageIndex].BackVisibility;
            this.NextVisibility = PagesNavigateState[currentPageIndex].NextVisibility;
            this.FinishVisibility = PagesNavigateState[currentPageIndex].FinishVisibility;
            this.FinishEnable = PagesNavigateState[currentPageIndex].FinishEnable;
        }
    }

    
}

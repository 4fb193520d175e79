/*
 * Binds the Settings window to the keys in AppData.Configs. The constructor loads each stored
 * value into its control. OK copies the controls back into the same keys, saves them through
 * AppConfigDAL and closes the window. The defaults button changes only the controls, so nothing is
 * stored until OK is pressed. The zoom percentage box is shown only while the first zoom mode is
 * selected.
 */
using AViewer.DAL;
using AViewer.Entitys.Base;
using AViewer.Extensions;
using AViewer.Service.Data;
using AViewer.Tools;
using System;
using System.Windows;
using System.Windows.Controls;

namespace AViewer.Views.Model
{
    class SettingsModel : BaseDialogModel<Settings>
    {
        public SettingsModel(Settings window) : base(window)
        {
            // This handler is attached before SelectedIndex is set below, so loading the stored
            // mode already runs it and sets the zoom box visibility to match.
            window.cb_ZoomModeOnOpen.SelectionChanged += Cb_ZoomModeOnOpen_SelectionChanged;
            // Combo boxes store their selected index as the value, so the stored number must be a
            // valid index for the list.
            window.cb_HistoryLimit.SelectedIndex = Convert.ToInt32(AppData.Configs["HistoryLimit"]);
            window.cb_SaveFileInFolderTree.IsChecked = Convert.ToBoolean(AppData.Configs["SaveFileInFolderTree"]);
            window.cb_ZoomModeOnOpen.SelectedIndex = Convert.ToInt32(AppData.Configs["ZoomModeOnOpen"]);
            window.txbZoomP.Value = Convert.ToInt32(AppData.Configs["ZoomPercentage"]);
            window.cb_ShowNavigate.IsChecked = Convert.ToBoolean(AppData.Configs["ShowNavigate"]);
            window.cb_JumpToClose.IsChecked = Convert.ToBoolean(AppData.Configs["JumpToClose"]);
            window.cb_Algorithm.SelectedIndex = Convert.ToInt32(AppData.Configs["Algorithm"]);
            window.cb_ReceiverFolder.IsChecked = Convert.ToBoolean(AppData.Configs["ReceiverFolder"]);
            window.cb_AutoAddContact.IsChecked = Convert.ToBoolean(AppData.Configs["AutoAddContact"]);
            window.btnOK.Click += Button_Click;
            window.btnDefault.Click += ButtonDefault_Click;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            AppData.Configs["HistoryLimit"] = window.cb_HistoryLimit.SelectedIndex;
            // IsChecked is a nullable bool, and it is stored as it is, together with the indexes
            // and the zoom Value.
            AppData.Configs["SaveFileInFolderTree"] = window.cb_SaveFileInFolderTree.IsChecked;
            AppData.Configs["ZoomModeOnOpen"] = window.cb_ZoomModeOnOpen.SelectedIndex;
            AppData.Configs["ShowNavigate"] = window.cb_ShowNavigate.IsChecked;
            AppData.Configs["JumpToClose"] = window.cb_JumpToClose.IsChecked;
            AppData.Configs["Algorithm"] = window.cb_Algorithm.SelectedIndex;
            AppData.Configs["ReceiverFolder"] = window.cb_ReceiverFolder.IsChecked;
            AppData.Configs["AutoAddContact"] = window.cb_AutoAddContact.IsChecked;
            AppData.Configs["ZoomPercentage"] = window.txbZoomP.Value;

            AppConfigDAL appConfigDAL = new AppConfigDAL();
            // Update is called after all keys are written, so AppData.Configs is expected to hold
            // the new values when it saves them.
            appConfigDAL.Update();
            window.Close();
        }

        private void ButtonDefault_Click(object sender, RoutedEventArgs e)
        {
            // These values go only into the controls and are stored only when the user then
            // presses OK.
            window.cb_HistoryLimit.SelectedIndex = 2;
            window.cb_SaveFileInFolderTree.IsChecked = true;
            window.cb_ZoomModeOnOpen.SelectedIndex = 0;
            window.cb_ShowNavigate.IsChecked = false;
            window.cb_JumpToClose.IsChecked = true;
            window.cb_Algorithm.SelectedIndex = 0;
            window.cb_ReceiverFolder.IsChecked = true;
            window.cb_AutoAddContact.IsChecked = true;
            window.txbZoomP.Value = 60;

        }

        private void Cb_ZoomModeOnOpen_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Hidden rather than Collapsed keeps the box's space in the layout, so the other
            // controls do not shift.
            window.txbZoomP.Visibility = (window.cb_ZoomModeOnOpen.SelectedIndex == 0)
                ? Visibility.Visible : Visibility.Hidden;
        }
    }
}

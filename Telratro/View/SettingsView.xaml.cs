/*
 * Selects the whole text of txtKey and gives it focus whenever the bound SettingsViewModel raises
 * EncryptionKeyShown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Telratro.ViewModel;

namespace Telratro.View
{
    /// <summary>
    /// Interaction logic for SettingsView.xaml
    /// </summary>
    public partial class SettingsView : UserControl
    {
        public SettingsView()
        {
            this.InitializeComponent();
            DataContextChanged += SettingsView_DataContextChanged;
        }

        /// <summary>
        /// Unhooks the previous view model before hooking the new one, so a replaced view model no
        /// longer drives this view and a DataContext that is not a SettingsViewModel leaves no
        /// handler attached.
        /// </summary>
        void SettingsView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var oldVM = e.OldValue as SettingsViewModel;
            var newVM = e.NewValue as SettingsViewModel;
            if (oldVM != null)
            {
                oldVM.EncryptionKeyShown -= VM_EncryptionKeyShown;
            }
            if (newVM != null)
            {
                newVM.EncryptionKeyShown += VM_EncryptionKeyShown;
            }
        }

        void VM_EncryptionKeyShown(object sender, EventArgs e)
        {
            txtKey.SelectAll();
            txtKey.Focus();
        }
    }
}

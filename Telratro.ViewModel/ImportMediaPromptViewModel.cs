/*
 * Holds the state of a prompt that asks whether to import media: a randomly chosen background, a
 * three-state auto-import choice and the target folder name. Starting closes the dialog with true
 * and cancelling closes it with false. The start command's condition requires a non-empty folder
 * name.
 */
using System;
using System.Windows.Input;
using Telratro.Core;
using Telratro.Localization;
using Telratro.Utils;
using Telratro.Utils.Text;
using Telratro.ViewModel.UiServices;

namespace Telratro.ViewModel
{
    public class ImportMediaPromptViewModel : DialogViewModelBase
    {
        private int _backgroundImageIndex;
        private bool? _autoImportOnDetect;
        private string _targetDirectoryName;

        public ImportMediaPromptViewModel()
        {
            // Random.Next(3) returns 0, 1 or 2, which picks one of three backgrounds for each
            // prompt.
            _backgroundImageIndex = new Random().Next(3);
        }

        public int BackgroundImageIndex
        {
            get { return _backgroundImageIndex; }
            set { SetProperty(ref _backgroundImageIndex, value); }
        }

        public bool? AutoImportOnDetect
        {
            get { return _autoImportOnDetect; }
            set { SetProperty(ref _autoImportOnDetect, value); }
        }

        public string AutoImportDescription
        {
            get { return StringTemplate.Format(LocalizedStrings.AutoImportDescriptionFormat, new { SoftwareInfo.ProductName }); }
        }

        public string TargetDirectoryName
        {
            get { return _targetDirectoryName; }
            set { SetProperty(ref _targetDirectoryName, value); }
        }

        public ICommand StartImportCommand
        {
            get { return new DelegateCommand(() => StartImport(), () => !TargetDirectoryName.IsNullOrEmpty()); }
        }

        public ICommand CancelCommand
        {
            get { return new DelegateCommand(() => Cancel()); }
        }

        void Cancel()
        {
            OnCloseRequested(false);
        }

        void StartImport()
        {
            OnCloseRequested(true);
        }
    }
}

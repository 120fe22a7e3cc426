/*
 * Drives a three-step guided tour dialog whose position is the single integer CurrentStep, which
 * runs from 0 to 2. Next and Previous move it by one. Each change re-raises change notices for
 * IsLastStep, the combined forward button's command and its text, so the view swaps that button
 * from the next label to a start label on the last step. Skipping and finishing both end the
 * dialog through OnCloseRequested(false).
 */
using System.Windows.Input;
using Telratro.Core;
using Telratro.Localization;
using Telratro.Utils.Text;
using Telratro.ViewModel.UiServices;

namespace Telratro.ViewModel
{
    public class GuidedTourViewModel : DialogViewModelBase
    {
        private int _currentStep;

        public int CurrentStep
        {
            get { return _currentStep; }
            set
            {
                // The dependent notices are raised only when SetProperty returns true, so setting
                // the same step again sends nothing.
                if (SetProperty(ref _currentStep, value))
                {
                    OnPropertyChanged("IsLastStep");
                    OnPropertyChanged("NextOrStartCommand");
                    OnPropertyChanged("NextOrStartButtonText");
                }
            }
        }

        public bool IsLastStep
        {
            // Step index 2 is the third and final step; the conditions in NextCommand and
            // PreviousCommand keep the value within 0 to 2.
            get { return _currentStep == 2; }
        }

        public string NextOrStartButtonText
        {
            get
            {
                return IsLastStep
                    ? StringTemplate.Format(LocalizedStrings.StartUsingAppActionTextFormat, new { SoftwareInfo.ProductName })
                    : LocalizedStrings.NextActionText;
            }
        }

        public string Step1Description
        {
            get { return StringTemplate.Format(LocalizedStrings.GuidedTourStep1DescriptionRichText, new { SoftwareInfo.ProductName }); }
        }

        public string Step2Description
        {
            get { return StringTemplate.Format(LocalizedStrings.GuidedTourStep2DescriptionText, new { SoftwareInfo.ProductName }); }
        }

        public string Step3Description
        {
            get { return StringTemplate.Format(LocalizedStrings.GuidedTourStep3DescriptionRichText, new { SoftwareInfo.ProductName }); }
        }

        public ICommand NextCommand
        {
            get 
            { 
                // A new command is built on every read; its second delegate is the command's
                // condition, which stops Next at step 2.
                return new DelegateCommand(
                    () => Next(),
                    () => _currentStep < 2);
            }
        }

        public ICommand PreviousCommand
        {
            get 
            {
                return new DelegateCommand(
                    () => Previous(),
                    () => _currentStep > 0);
            }
        }
        public ICommand SkipCommand
        {
            get { return new DelegateCommand(() => Skip()); }
        }

        public ICommand NextOrStartCommand
        {
            // On step 2 the forward button runs SkipCommand, which closes the dialog, instead of
            // advancing past the last step.
            get { return IsLastStep ? SkipCommand : NextCommand; }
        }

        void Next()
        {
            CurrentStep++;
        }

        void Previous()
        {
            CurrentStep--;
        }

        void Skip()
        {
            OnCloseRequested(false);
        }
    }
}

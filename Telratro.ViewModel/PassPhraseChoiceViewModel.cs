/*
 * Drives a dialog in which the user chooses how data is protected: with an automatic key, with a
 * manual key they type, or not at all. Changing either choice, the key or its confirmation re-runs
 * validation. Validation stores a strength result for a progress bar and writes per-field messages
 * into Errors, but only while the manual option is selected. ProtectCommand closes the dialog with
 * a true result once CanProtect passes. Working blocks protection while set, and forces a command
 * requery whenever it changes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Telratro.Core;
using Telratro.Core.Business;
using Telratro.Localization;
using Telratro.Utils;
using Telratro.Utils.Security;
using Telratro.Utils.Text;
using Telratro.ViewModel.UiServices;

namespace Telratro.ViewModel
{
    public class PassPhraseChoiceViewModel : DialogViewModelBase
    {
        /// <summary>
        /// Keyed by property name. The checks below write null to clear a field's message.
        /// </summary>
        private readonly DataErrorInfo _errors = new DataErrorInfo();

        #region Properties

        public DataErrorInfo Errors
        {
            get { return _errors; }
        }

        // Validation results for the Custom Key
        private PasswordValidationResult _customKeyValidation;
        public PasswordValidationResult CustomKeyValidation
        {
            get { return _customKeyValidation; }
            set
            {
                if (SetProperty(ref _customKeyValidation, value, "CustomKeyValidation"))
                {
                    // The two derived strength properties have no setters, so their change notices
                    // are raised here.
                    OnPropertyChanged("CustomKeyStrength");
                    OnPropertyChanged("CustomKeyStrengthValue");
                }
            }
        }

        // Safe indicator value for the progress bar
        public int CustomKeyStrengthValue
        {
            // Casts the strength to int for the bar. It is 0 whenever no validation exists, for
            // example while the manual option is off.
            get { return _customKeyValidation != null ? (int)_customKeyValidation.Strength : 0; }
        }

        // Fail-safe indicator of the strength
        public PasswordStrength CustomKeyStrength
        {
            get { return _customKeyValidation != null ? _customKeyValidation.Strength : default(PasswordStrength); }
        }

        public string AutoKeyDescription
        {
            get
            {
                return StringTemplate.Format(
                    LocalizedStrings.AutoKeyDescriptionFormat,
                    new { ProductName = SoftwareInfo.ProductName });
            }
        }

        public string UseManualKeyCaption
        {
            get { return LocalizedStrings.UseManualKeyCaption; }
        }

        private bool _useAutoKey;
        public bool UseAutoKey
        {
            get { return _useAutoKey; }
            set
            {
                if (SetProperty(ref _useAutoKey, value, "UseAutoKey"))
                {
                    // Toggling a mode re-validates both fields, so errors appear or disappear
                    // together with the manual option.
                    CheckCustomKey();
                    CheckCustomKeyConfirmation();
                }
            }
        }

        private bool _useManualKey;
        public bool UseManualKey
        {
            get { return _useManualKey; }
            set
            {
                if (SetProperty(ref _useManualKey, value, "UseManualKey"))
                {
                    CheckCustomKey();
                    CheckCustomKeyConfirmation();
                }
            }
        }

        private string _customKey;
        public string CustomKey
        {
            get { return _customKey; }
            set
            {
                if (SetProperty(ref _customKey, value, "CustomKey"))
                {
                    CheckCustomKey();
                    // The confirmation is rechecked too, because a changed key can make a
                    // previously matching confirmation wrong.
                    CheckCustomKeyConfirmation();
                }
            }
        }

        private string _customKeyConfirmation;
        public string CustomKeyConfirmation
        {
            get { return _customKeyConfirmation; }
            set
            {
                if (SetProperty(ref _customKeyConfirmation, value, "CustomKeyConfirmation"))
                {
                    CheckCustomKeyConfirmation();
                }
            }
        }

        private bool _working;
        public bool Working
        {
            get { return _working; }
            set
            {
                if (SetProperty(ref _working, value, "Working"))
                    CommandManager.InvalidateRequerySuggested();
            }
        }

        public SecurityType SecurityType
        {
            get
            {
                if (UseAutoKey)
                    return SecurityType.Auto;

                if (UseManualKey)
                    return SecurityType.Manual;

                return SecurityType.None;
            }
            set
            {
                // Deriving both flags from one value keeps them exclusive, and None clears both.
                // If both flags are set directly, the getter reports Auto.
                UseAutoKey = value == SecurityType.Auto;
                UseManualKey = value == SecurityType.Manual;
            }
        }

        #endregion

        #region Private methods

        private void CheckCustomKey()
        {
            // Do not report errors if the use cases that rely on this input are not selected.
            if (!UseManualKey)
            {
                // Do not show a strength indicator either
                CustomKeyValidation = null;
                Errors["CustomKey"] = null;
                return;
            }

            // The result's Strength feeds the indicator properties, and its Error becomes the
            // CustomKey field message.
            CustomKeyValidation = new CustomKeyValidator().Validate(CustomKey);
            Errors["CustomKey"] = CustomKeyValidation.Error;
        }

        private void CheckCustomKeyConfirmation()
        {
            // Do not report errors if the use cases that rely on this input are not selected.
            if (!UseManualKey || CustomKey.IsNullOrEmpty() || CustomKey == CustomKeyConfirmation)
            {
                Errors["CustomKeyConfirmation"] = null;
                return;
            }

            // Shown only with the manual option on, a non-empty key and a differing confirmation.
            // An empty key is left to the mandatory-key message.
            Errors["CustomKeyConfirmation"] = LocalizedStrings.ManualKeyConfirmationDoesntMatch;
        }

        #endregion

        #region Commands

        public ICommand CancelCommand
        {
            get { return new DelegateCommand(Cancel); }
        }

        public ICommand ProtectCommand
        {
            // CanProtect acts as CanExecute. It is re-evaluated when Working changes and on WPF's
            // own requery.
            get { return new DelegateCommand(Protect, CanProtect); }
        }

        private void Cancel()
        {
            OnCloseRequested(false);
        }

        private bool CanProtect()
        {
            if (Working)
                return false;
            if (UseAutoKey)
                return true;
            // With neither option selected this is false. Manual mode needs a result marked valid
            // and a confirmation that exactly matches the key.
            return UseManualKey && CustomKeyValidation != null && CustomKeyValidation.IsValid && CustomKeyConfirmation == CustomKey;
        }

        private void Protect()
        {
            // Rechecked so that a direct Execute call cannot close the dialog with an invalid
            // choice.
            if (!CanProtect())
                return;

            OnCloseRequested(true);
        }

        /// <summary>
        /// Rules for a manual key, checked in order; the first rule that fails decides the result.
        /// </summary>
        private class CustomKeyValidator : PasswordValidatorBase
        {
            protected override bool GetPasswordStrength(string password, out PasswordStrength strength, out string error)
            {
                strength = default(PasswordStrength);
                var errors = new List<string>();

                if (password.IsNullOrEmpty())
                {
                    errors.Add(LocalizedStrings.ManualKeyIsMandatory);
                }
                else
                {
                    // Counts the characters of each category in the key.
                    var stats = GetCharCategoryStats(password);

                    var numLowCaseChars = stats[CharCategory.LowCase];
                    var numUpCaseChars = stats[CharCategory.UpCase];
                    var numLetters = numLowCaseChars + numUpCaseChars;

                    var numDigits = stats[CharCategory.Digit];
                    var numAccentedChars = stats[CharCategory.Accentuated];

                    // Needs at least one letter and at least one digit or accented character.
                    // "password12" passes this rule, while "passwordpass" and "1234567890" fail
                    // it.
                    if (numLetters == 0 || numDigits + numAccentedChars == 0)
                    {
                        // Policy #3 - Must contain a mix of characters from both groups (letters and digits)
                        strength = PasswordStrength.Low;
                        errors.Add(LocalizedStrings.ManualKeyPolicyCategories);
                    }
                    else if (password.Length < 10)
                    {
                        // Policy #2 - Minimum length is 10 chars
                        strength = PasswordStrength.Low;
                        errors.Add(LocalizedStrings.ManualKeyPolicyLength);
                    }
                    else if (password.Length < 12 || numUpCaseChars == 0 || numLowCaseChars == 0)
                    {
                        strength = PasswordStrength.Medium;
                    }
                    else
                    {
                        strength = PasswordStrength.Strong;
                    }
                }

                // The if-chain adds at most one message, so this yields a single message or an
                // empty string.
                error = string.Join(Environment.NewLine, errors);
                // The key counts as valid when its strength compares at or above Medium. The
                // empty-key path keeps the default strength.
                return strength >= PasswordStrength.Medium;
            }
        }

        #endregion
    }
}

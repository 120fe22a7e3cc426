/*
 * Backs a message box dialog built from the standard WPF message box arguments. The constructor
 * stores the text, title, icon and an optional link handler, then adds one DialogButton for each
 * button in the chosen set. Each button's command records its MessageBoxResult and closes the
 * dialog with true. A link click can do the same when the handler returns a result. Result holds
 * the answer once the dialog has closed.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Telratro.Localization;
using Telratro.ViewModel.UiServices;

namespace Telratro.ViewModel
{
    public class MessageBoxViewModel : DialogViewModelBase
    {
        private readonly string _text;
        private readonly string _title;
        private readonly MessageBoxImage _icon;
        private readonly Func<string, MessageBoxResult> _linkHandler;

        private MessageBoxResult _result;

        public MessageBoxViewModel(string text, string title, MessageBoxButton buttons, MessageBoxImage icon, Func<string, MessageBoxResult> linkHandler, bool isRichText)
        {
            _title = title;
            _icon = icon;
            _linkHandler = linkHandler;

            // Plain text is turned into rich-text markup: each "\r" is removed and each "\n"
            // becomes a LineBreak element, so "a\r\nb" becomes "a<LineBreak/>b". Text already
            // flagged as rich passes through unchanged.
            _text = isRichText ? text : text.Replace("\r", "").Replace("\n", "<LineBreak/>");

            // Yes, where present, is the default button and Cancel is the cancel button. Any value
            // other than the four listed sets throws.
            switch (buttons)
            {
                case MessageBoxButton.OK:
                    AddOKButton();
                    break;

                case MessageBoxButton.OKCancel:
                    AddOKButton();
                    AddCancelButton();
                    break;

                case MessageBoxButton.YesNoCancel:
                    AddYesButton();
                    AddNoButton();
                    AddCancelButton();
                    break;

                case MessageBoxButton.YesNo:
                    AddYesButton();
                    AddNoButton();
                    break;

                default:
                    throw new ArgumentOutOfRangeException("buttons");
            }
        }

        public override string Title
        {
            get { return _title ?? base.Title; }
        }

        public string Text
        {
            get { return _text; }
        }

        public string Icon
        {
            get
            {
                // In the WPF enum, Hand, Exclamation and Asterisk share values with Error/Stop,
                // Warning and Information, so those aliases map to the same names. None, and any
                // other value, gives "None".
                switch (_icon)
                {
                    case MessageBoxImage.Hand:
                        return "Error";
                    case MessageBoxImage.Exclamation:
                        return "Warning";
                    case MessageBoxImage.Question:
                        return "Question";
                    case MessageBoxImage.Asterisk:
                        return "Information";

                    default:
                        return "None";
                }
            }
        }

        public bool HasIcon
        {
            get { return _icon != MessageBoxImage.None; }
        }

        public MessageBoxResult Result
        {
            // Stays at the default None unless a button or the link handler has set it.
            get { return _result; }
        }

        private void SetResult(MessageBoxResult result)
        {
            _result = result;
            OnCloseRequested(true);
        }

        private DialogButton AddOKButton()
        {
            return AddButton(LocalizedStrings.OKActionText, MessageBoxResult.OK, isDefault: true, isCancel: false);
        }

        private DialogButton AddCancelButton()
        {
            return AddButton(LocalizedStrings.CancelActionText, MessageBoxResult.Cancel, isDefault: false, isCancel: true);
        }

        private DialogButton AddYesButton()
        {
            return AddButton(LocalizedStrings.YesButtonText, MessageBoxResult.Yes, isDefault: true, isCancel: false);
        }

        private DialogButton AddNoButton()
        {
            return AddButton(LocalizedStrings.NoButtonText, MessageBoxResult.No, isDefault: false, isCancel: false);
        }

        private DialogButton AddButton(string text, MessageBoxResult result, bool isDefault, bool isCancel)
        {
            var button = new DialogButton
            {
                Text = text,
                Command = new DelegateCommand(() => SetResult(result)),
                IsCancel = isCancel,
                IsDefault = isDefault,
            };

            Buttons.Add(button);
            return button;
        }

        public ICommand LinkCommand
        {
            get { return new DelegateCommand<string>(OnLinkClicked); }
        }

        private void OnLinkClicked(string name)
        {
            // With no handler, link clicks do nothing.
            if (_linkHandler != null)
            {
                var result = _linkHandler(name);
                // A handler that returns None leaves the dialog open and the result unchanged.
                if (result != MessageBoxResult.None)
                {
                    SetResult(result);
                }
            }
        }
    }
}

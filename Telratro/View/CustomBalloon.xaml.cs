using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Hardcodet.Wpf.TaskbarNotification;
using Telratro.ViewModel.UiServices;

namespace Telratro.View
{
    /// <summary>
    /// Interaction logic for CustomBalloon.xaml: the balloon NotificationService shows over the tray
    /// icon. It closes when clicked or closed by the user, and tells which.
    /// </summary>
    public partial class CustomBalloon : UserControl
    {
        public CustomBalloon()
        {
            this.InitializeComponent();
        }

        public string Title
        {
            get { return txtTitle.Text; }
            set { txtTitle.Text = value; }
        }

        public string Text
        {
            get { return txtText.Text; }
            set { txtText.Text = value; }
        }

        public NotificationType Type { get; set; }

        public event RoutedEventHandler ClosedByUser;

        public event RoutedEventHandler Clicked;

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            TaskbarIcon.GetParentTaskbarIcon(this)?.CloseBalloon();
            ClosedByUser?.Invoke(this, e);
        }

        private void Balloon_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TaskbarIcon.GetParentTaskbarIcon(this)?.CloseBalloon();
            Clicked?.Invoke(this, e);
        }
    }
}

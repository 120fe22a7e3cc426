using System.ComponentModel;
using System.Threading.Tasks;
using Telratro.ViewModel.UiServices;

namespace Telratro.ViewModel
{
    /// <summary>
    /// Closes itself when the task ends, whether it succeeds, faults or is cancelled, and refuses
    /// to close while the task is running.
    /// </summary>
    public class ProgressViewModel : DialogViewModelBase
    {
        private readonly Task _task;

        public ProgressViewModel(Task task)
        {
            _task = task;
            // The continuation runs on the dispatcher scheduler, so closing happens on the UI
            // thread.
            task.ContinueWith(t => OnCloseRequested(true), DispatcherService.TaskScheduler);
        }

        private string _text;
        public string Text
        {
            get { return _text; }
            set { SetProperty(ref _text, value, "Text"); }
        }

        public override void OnClosing(bool? dialogResult, CancelEventArgs e)
        {
            base.OnClosing(dialogResult, e);

            // Blocks a user close until the task has ended, whether it is running or still
            // waiting to start.
            if (!_task.IsCompleted)
                e.Cancel = true;
        }
    }
}

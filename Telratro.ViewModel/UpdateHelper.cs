/*
 * Runs the update flow: check for an update, prompt through an IUpdateFeedbackStrategy, then
 * download and install. The check runs through TaskHelper.StartNew, and its result is handled on
 * the dispatcher's TaskScheduler so that feedback starts on the UI thread. The apply step
 * continues on TaskScheduler.Default. Failures go to the feedback strategy and are not thrown.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Telratro.Core;
using Telratro.Core.Business;
using Telratro.Core.Exceptions;
using Telratro.Localization;
using Telratro.ViewModel.UiServices;
using Telratro.Utils;
using Telratro.Utils.Text;
using Telratro.Utils.Threading;

namespace Telratro.ViewModel
{
    public static class UpdateHelper
    {
        public static Task<bool> CheckUpdateAsync(IUpdateFeedbackStrategy feedback, bool notifyWhenUpToDate = false)
        {
            var dispatcherService = ServiceLocator.Instance.GetService<IDispatcherService>();
            // The continuation returns a Task<bool>, so Unwrap yields a single task that completes
            // when the prompt chain finishes.
            var updateManager = ServiceLocator.Instance.GetService<IUpdateManager>();

            // Execute update manager operation on a separate thread
            return TaskHelper.StartNew(() => updateManager.CheckUpdate())
                .ContinueWith(t =>
                {
                    // Checking IsFaulted first stops t.Result from rethrowing the check's
                    // exception; the failure is reported with no info and yields false.
                    if (t.IsFaulted)
                    {
                        feedback.ShowError(null, LocalizedStrings.UpdateCheckErrorText);
                        return TaskHelper.FromResult(false);
                    }

                    SoftwareUpdateInfo info = t.Result;
                    // A null result still prompts the strategy when notifyWhenUpToDate is set, and
                    // NotifyAndApplyUpdateAsync then returns false without applying anything.
                    if (info != null || notifyWhenUpToDate)
                    {
                        return NotifyAndApplyUpdateAsync(info, feedback);
                    }

                    return TaskHelper.FromResult(false);
                }, dispatcherService.TaskScheduler)
                .Unwrap();
        }

        public static Task<bool> NotifyAndApplyUpdateAsync(SoftwareUpdateInfo info, IUpdateFeedbackStrategy feedback)
        {
            // OnlyOnRanToCompletion skips the continuation if the prompt faults or is cancelled,
            // which leaves the returned task cancelled. TaskScheduler.Default keeps the download
            // off the dispatcher.
            return feedback.PromptApplyUpdateAsync(info)
                .ContinueWith(t =>
                {
                    if (info != null && t.Result)
                    {
                        TryApplyUpdate(info, feedback);
                        // True means the user accepted and an apply was attempted, even if
                        // TryApplyUpdate showed an error.
                        return true;
                    }
                    return false;
                }, CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);
        }

        public static void TryApplyUpdate(SoftwareUpdateInfo info, IUpdateFeedbackStrategy feedback)
        {
            // Display progress image / message
            feedback.ShowDownloadProgress(info);

            IUpdateManager updateManager = ServiceLocator.Instance.GetService<IUpdateManager>();
            // Errors are shown and not rethrown; the specific catches must stay before the general
            // one to keep their own messages.
            try
            {
                updateManager.DownloadAndInstallUpdate(info.Version);
            }
            catch (UpdateDownloadException)
            {
                feedback.ShowError(info, LocalizedStrings.DownloadUpdateErrorText);
            }
            catch (UpdateInstallException)
            {
                feedback.ShowError(info, LocalizedStrings.InstallUpdateErrorText);
            }
            catch (Exception)
            {
                feedback.ShowError(info, LocalizedStrings.UnknownErrorText);
            }
        }

        public static string GetUpdateAvailableMessage(SoftwareUpdateInfo info, bool includeDetails)
        {
            // includeDetails picks the full text over the notification text, and ForceUpdate picks
            // the critical variant. For example, false and true give
            // CriticalUpdateAvailableNotificationTextFormat. info must not be null.
            return StringTemplate.Format(
                includeDetails
                    ? info.ForceUpdate
                        ? LocalizedStrings.CriticalUpdateAvailableTextFormat
                        : LocalizedStrings.UpdateAvailableTextFormat
                    : info.ForceUpdate
                        ? LocalizedStrings.CriticalUpdateAvailableNotificationTextFormat
                        : LocalizedStrings.UpdateAvailableNotificationTextFormat,
                new
                {
                    ApplicationName = SoftwareInfo.ProductName,
                    OldVersion = SoftwareInfo.Version.ToShortString(2),
                    NewVersion = info.Version
                });
        }
    }
}

/*
 * Lets the update flow ask whether to apply an update and report download progress or errors; info
 * may be null.
 */
using System.Threading.Tasks;
using Telratro.Core.Business;

namespace Telratro.ViewModel
{
    public interface IUpdateFeedbackStrategy
    {
        Task<bool> PromptApplyUpdateAsync(SoftwareUpdateInfo info);
        void ShowDownloadProgress(SoftwareUpdateInfo info);
        void ShowError(SoftwareUpdateInfo info, string message);
    }
}

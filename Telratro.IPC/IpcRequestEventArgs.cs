using System;

namespace Telratro.IPC
{
    /// <summary>
    /// A request that came in from the shell extension; a handler sets <see cref="Response"/> and <see cref="Handled"/>.
    /// </summary>
    public class IpcRequestEventArgs : EventArgs
    {
        public IpcRequestEventArgs(object request)
        {
            Request = request;
        }

        public object Request { get; }

        public object Response { get; set; }

        public bool Handled { get; set; }
    }
}

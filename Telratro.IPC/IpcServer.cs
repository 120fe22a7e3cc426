using System;
using System.Diagnostics;
using System.IO.Pipes;
using System.Threading;

namespace Telratro.IPC
{
    /// <summary>
    /// App side of the IPC: a listener thread takes the shell's connections one at a time, raises
    /// <see cref="RequestReceived"/> for each request and writes back the response of a handler that
    /// set Handled. An unhandled request gets no answer.
    /// </summary>
    public class IpcServer
    {
        private readonly ManualResetEvent _stopEvent = new ManualResetEvent(false);
        private NamedPipeServerStream _pipe;
        private Thread _thread;

        public event EventHandler<IpcRequestEventArgs> RequestReceived;

        /// <summary>
        /// Raised on the listener thread when it ends, after Stop or a failure.
        /// </summary>
        public event EventHandler ListenerStopped;

        /// <summary>
        /// The first pipe is created here, so a failure to create it is thrown to the caller.
        /// </summary>
        public void Start()
        {
            _stopEvent.Reset();
            _pipe = CreatePipe();
            _thread = new Thread(Listen) { IsBackground = true, Name = "IPC listener" };
            _thread.Start();
        }

        /// <summary>
        /// Waits for the listener thread to end; a request being handled is finished first.
        /// </summary>
        public void Stop()
        {
            _stopEvent.Set();
            _thread?.Join();
            _thread = null;
        }

        private static NamedPipeServerStream CreatePipe()
        {
            return new NamedPipeServerStream(IpcClient.PipeName, PipeDirection.InOut, 2, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        }

        private void Listen()
        {
            try
            {
                while (true)
                {
                    var connecting = _pipe.BeginWaitForConnection(null, null);
                    if (WaitHandle.WaitAny(new[] { connecting.AsyncWaitHandle, _stopEvent }) == 1)
                    {
                        return;
                    }
                    _pipe.EndWaitForConnection(connecting);
                    // The next instance is made before this one closes, so a client that comes
                    // meanwhile waits for it instead of finding no pipe.
                    using (var pipe = _pipe)
                    {
                        _pipe = CreatePipe();
                        Answer(pipe);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"IPC listener failed: {ex}");
            }
            finally
            {
                _pipe.Dispose();
                ListenerStopped?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// A failure with one connection (e.g. the client gave up) is traced and the listener goes on.
        /// </summary>
        private void Answer(NamedPipeServerStream pipe)
        {
            try
            {
                var formatter = IpcClient.CreateFormatter();
                var e = new IpcRequestEventArgs(formatter.Deserialize(pipe));
                RequestReceived?.Invoke(this, e);
                if (e.Handled && e.Response != null)
                {
                    formatter.Serialize(pipe, e.Response);
                    // Closing before the client has read would drop the answer: wait until the
                    // client closes its end.
                    pipe.ReadByte();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"IPC request failed: {ex}");
            }
        }
    }
}

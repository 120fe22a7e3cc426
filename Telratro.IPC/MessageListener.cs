using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace Telratro.IPC
{
    /// <summary>
    /// Hears a registered window message that the app broadcasts with BroadcastSystemMessage. Broadcasts
    /// reach top-level windows only (not message-only ones), so this is a hidden top-level window. It
    /// lives on its own thread with its own message loop, because the Explorer threads that call the
    /// extension come and go.
    /// </summary>
    public class MessageListener : NativeWindow
    {
        private readonly int _messageId;

        private MessageListener(int messageId)
        {
            _messageId = messageId;
        }

        public event EventHandler Received;

        public static MessageListener Create(string registeredMessageName)
        {
            var listener = new MessageListener((int)RegisterWindowMessage(registeredMessageName));
            using (var created = new ManualResetEvent(false))
            {
                var thread = new Thread(() =>
                {
                    // No parent and no WS_VISIBLE: a hidden top-level window.
                    listener.CreateHandle(new CreateParams());
                    created.Set();
                    Application.Run();
                }) { IsBackground = true, Name = "Message listener" };
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                created.WaitOne();
            }
            return listener;
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == _messageId)
            {
                Received?.Invoke(this, EventArgs.Empty);
            }
            base.WndProc(ref m);
        }

        [DllImport("user32", EntryPoint = "RegisterWindowMessageW", CharSet = CharSet.Unicode, ExactSpelling = true)]
        private static extern uint RegisterWindowMessage(string lpString);
    }
}

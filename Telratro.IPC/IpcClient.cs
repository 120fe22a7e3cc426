using System;
using System.IO.Pipes;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;

namespace Telratro.IPC
{
    /// <summary>
    /// Shell side of the IPC: sends one request per connection over the user's pipe and waits a short
    /// time for the answer, because Explorer calls the extension on its own threads.
    /// </summary>
    public class IpcClient
    {
        /// <summary>
        /// Used for connecting and again for waiting for the answer.
        /// </summary>
        private const int TimeoutMilliseconds = 1000;

        /// <summary>
        /// One pipe per user, so the extension in each user's Explorer reaches that user's app.
        /// </summary>
        internal static readonly string PipeName = "Telratro.IPC." + Environment.UserName;

        public static IpcClient Instance { get; } = new IpcClient();

        /// <summary>
        /// False when the app is absent, does not answer in time, or left the request unhandled
        /// (then it sends nothing back), and when the answer is not a <typeparamref name="TResponse"/>.
        /// </summary>
        public bool TrySendRequest<TRequest, TResponse>(TRequest request, out TResponse response)
        {
            response = default(TResponse);
            try
            {
                using (var pipe = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut, PipeOptions.Asynchronous))
                {
                    pipe.Connect(TimeoutMilliseconds);
                    var formatter = CreateFormatter();
                    formatter.Serialize(pipe, request);

                    // Disposing the pipe on a timeout ends the pending read.
                    var reading = Task.Run(() => formatter.Deserialize(pipe));
                    if (!reading.Wait(TimeoutMilliseconds) || !(reading.Result is TResponse))
                    {
                        return false;
                    }
                    response = (TResponse)reading.Result;
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Messages keep their concrete type across the pipe. The binder finds this assembly's own types
        /// directly: in Explorer it is loaded from the extension's folder, where a lookup by name fails.
        /// Other types (null from the binder) are found the usual way.
        /// </summary>
        internal static IFormatter CreateFormatter()
        {
            return new BinaryFormatter { Binder = new MessageBinder() };
        }

        private class MessageBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                return typeof(IpcClient).Assembly.GetType(typeName);
            }
        }
    }
}

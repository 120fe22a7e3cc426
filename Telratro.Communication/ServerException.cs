using System;
using System.Net;
using Telratro.Core.Exceptions;

namespace Telratro.Communication
{
	/// <summary>
	/// An error answer of the server that no more specific exception stands for (for example a taken
	/// e-mail at account creation); the message is the server's readable text.
	/// </summary>
	public class ServerException : Exception
	{
		public ServerException(string message, ServerExceptionCode code, HttpStatusCode status, Exception innerException)
			: base(message, innerException)
		{
			Code = code;
			Status = status;
		}

		public ServerExceptionCode Code { get; }

		public HttpStatusCode Status { get; }
	}
}

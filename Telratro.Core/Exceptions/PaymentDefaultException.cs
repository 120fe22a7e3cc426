using System;

namespace Telratro.Core.Exceptions
{
	/// <summary>
	/// The account is suspended until a payment is made.
	/// </summary>
	public class PaymentDefaultException : Exception
	{
		public PaymentDefaultException(string message = null, Exception innerException = null)
			: base(message, innerException)
		{
		}
	}
}

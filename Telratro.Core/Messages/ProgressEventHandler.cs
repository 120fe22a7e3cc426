/*
 * Declares a progress callback that carries a nullable double value.
 */
namespace Telratro.Core.Messages
{
	public delegate void ProgressEventHandler( object sender, double? value );
}

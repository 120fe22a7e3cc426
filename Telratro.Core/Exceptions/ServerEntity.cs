/*
 * Lists server entity kinds with fixed numeric values, starting at None = 0.
 */
namespace Telratro.Core.Exceptions
{
	public enum ServerEntity
	{
		None = 0,
		Unknown = 1,
		User = 2,
		Contact = 3,
		Item = 4,
		Promotion = 5,
		Share = 6,
		Device = 7,
		Application = 8,
	}
}

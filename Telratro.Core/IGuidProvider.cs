/*
 * Hands out new Guids through an interface, so any implementation can supply them.
 */
using System;

namespace Telratro.Core
{
	public interface IGuidProvider
	{
		Guid CreateGuid();
	}
}

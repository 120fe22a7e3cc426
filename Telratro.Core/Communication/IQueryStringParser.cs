using System.Linq;

namespace Telratro.Core.Communication
{
	public interface IQueryStringParser
	{
		/// <summary>
		/// The query's parameters by name; a name may repeat.
		/// </summary>
		ILookup<string, string> Parse(string queryString);
	}
}

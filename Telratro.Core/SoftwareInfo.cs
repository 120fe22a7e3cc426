using System;
using System.IO;
using System.Reflection;

namespace Telratro.Core
{
	/// <summary>
	/// Names and paths of the installed program. Per-user data (settings, databases) lives under
	/// the user's application data folder, in a folder named after the product.
	/// </summary>
	public static class SoftwareInfo
	{
		public static string ProductName => "Telratro";

		/// <summary>
		/// Name of the sync folder created by default (in the user's documents).
		/// </summary>
		public static string RootFolderName => ProductName;

		public static string AppDataPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ProductName);

		/// <summary>
		/// The running program: the entry assembly, or this one when there is none (e.g. under a
		/// host that loads the code).
		/// </summary>
		public static string ExecutablePath => MainAssembly.Location;

		/// <summary>
		/// The installation folder, i.e. the folder of <see cref="ExecutablePath"/>.
		/// </summary>
		public static string AppPath => Path.GetDirectoryName(ExecutablePath);

		public static Version Version => MainAssembly.GetName().Version;

		private static Assembly MainAssembly => Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
	}
}

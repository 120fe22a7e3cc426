/*
 * An AutoPlay handler that forwards dropped photo and video files to the main Telratro executable
 * over IPC. Its static constructor finds that executable beside this assembly and reads the
 * product name from its theme resources, or from an optional Theme.dll. It then fills the
 * RegistrationInfo that Register and Unregister pass to the base class. On a drop, HandleDrop
 * starts the application if its mutex shows it isn't running, then retries the import request with
 * growing delays.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using Telratro.IPC;
using Telratro.IPC.Messages;

namespace Telratro.ShellIntegration
{
	[ComVisible(true)]
	[Guid("E8CC8057-CBCA-4AD4-AD2F-5882D56A7992")]
	public class ImportMediaHandler : AutoPlayHandlerBase
	{
		private const string Clsid = "E8CC8057-CBCA-4AD4-AD2F-5882D56A7992";
		private const string AppMutexName = "19586f4e-6e3d-4345-a3e0-bb3089aecd2c";
		private static readonly RegistrationInfo _registrationInfo;
		private static readonly string _executablePath;

		static ImportMediaHandler()
		{
			// If no "Telratro" executable sits beside this assembly, the static constructor throws
			// and the type is unusable, Register included.
			string location = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			string? mainExecutable = FindExecutable(location);
			if (mainExecutable == null)
			{
				throw new InvalidOperationException("Can't find the main executable.");
			}
			_executablePath = mainExecutable;

			InitPackUriScheme();
			var resources = GetThemeResources(mainExecutable, @"Themes\ThemeResources.xaml");
			string productName = (string)resources["ProductName"];

			string iconPath = mainExecutable;
			string themeAssemblyPath = Path.Combine(location, "Theme.dll");
			if (File.Exists(themeAssemblyPath))
			{
				// When Theme.dll exists, it supplies the icon and, if it defines a non-empty
				// ProductName, the product name too.
				string? productNameOverride = GetThemeResources(themeAssemblyPath, "ThemeResources.xaml")["ProductName"] as string;
				if (!string.IsNullOrEmpty(productNameOverride)) { productName = productNameOverride; }
				iconPath = themeAssemblyPath;
			}

			_registrationInfo = new RegistrationInfo
			{
				Guid = new Guid(Clsid),
				Type = typeof(ImportMediaHandler),
				Version = 1,
				HandlerName = "TelratroMediaImport",
				HandlerDescription = "Telratro Autoplay handler",
				Verb = "import",
				ProviderName = productName,
				ActionName = Properties.Resources.ImportPhotosAndVideos,
				EventNames = ["ShowPicturesOnArrival", "PlayVideoFilesOnArrival", "MixedContentOnArrival"],
				Icon = iconPath
			};
		}

		private static ResourceDictionary GetThemeResources(string assemblyPath, string relativePath)
		{
			Assembly assembly = Assembly.LoadFrom(assemblyPath);

			var resourcesUri = new Uri($"pack://application:,,,/{assembly.GetName().Name};component/{relativePath}");
			return new ResourceDictionary { Source = resourcesUri };
		}

		/// <summary>
		/// Constructing a WPF Application registers the pack URI scheme that GetThemeResources
		/// relies on. Only one Application may exist per AppDomain, so a second call throws.
		/// </summary>
		public static void InitPackUriScheme() => new Application();

		private static string? FindExecutable(string dir)
		{
			// Each .exe is loaded as an assembly. Files that aren't assemblies throw and are
			// skipped, and the first one whose assembly name is Telratro is returned.
			foreach (var file in Directory.GetFiles(dir, "*.exe"))
			{
				try
				{
					var assemblyName = Assembly.LoadFrom(file).GetName();
					if (assemblyName.Name == "Telratro")
					{
						return file;
					}
				}
				catch
				{
					// Not an assembly, ignore
				}
			}
			return null;
		}

		protected override void HandleDrop(IList<string> files)
		{
			if (!EnsureAppIsStarted()) { return; }

			int millisecondsToSleep = 1000;
			// Up to five attempts, waiting 1, 2, 4 and 8 seconds between them, so a request that
			// keeps failing gives up after about 15 seconds of sleep. The response content is not
			// checked.
			for (int i = 0; i < 5; i++)
			{
				if (i > 0)
				{
					Thread.Sleep(millisecondsToSleep);
					millisecondsToSleep *= 2;
				}

				var request = new ImportMediaRequest(files.ToArray());
				if (IpcClient.Instance.TrySendRequest(request, out ImportMediaResponse? response))
				{
					break;
				}
			}
		}

		private static bool EnsureAppIsStarted()
			=> IsAppStarted() || StartApp();

		private static bool IsAppStarted()
		{
			using (var mutex = new Mutex(false, AppMutexName))
			{
				// Failing to take the named mutex within 1 ms means another process holds it,
				// which counts as the app running.
				return !mutex.WaitOne(TimeSpan.FromMilliseconds(1), true);
			}
		}

		private static bool StartApp()
		{
			try
			{
				using (var process = System.Diagnostics.Process.Start(_executablePath))
				{
					if (process != null)
					{
						// Waits until the new process's UI is idle. For a process without a UI
						// this throws, and StartApp returns false.
						process.WaitForInputIdle();
						return true;
					}
					return false;
				}
			}
			catch
			{
				return false;
			}
		}

		[ComRegisterFunction]
		public static void Register(Type t) => Register(_registrationInfo);

		[ComUnregisterFunction]
		public static void Unregister(Type t) => Unregister(_registrationInfo);
	}
}

/*
 * Groups the I/O exception helpers: TranslateException turns selected Win32 error codes into the
 * program's own exception types, and the Intercept extensions wrap files, directories and streams
 * through IOExceptionWrapperInterceptor.
 */
#region Using directives

using System;
using System.IO;
using Telratro.Core.Exceptions;
using Telratro.Core.FileSystem;
using Telratro.Utils;

#endregion

namespace Telratro.FileSystem
{
	internal static class IOExceptionHelper
	{
		/// <summary>
		/// Throws for recognised codes and otherwise returns normally, so callers must rethrow
		/// themselves; error 32 becomes FileInUseException, while 39 and 112 both become
		/// DiskFullException, each keeping ex as the inner exception.
		/// </summary>
		public static void TranslateException(Exception ex)
		{
			if (Win32ErrorUtil.IsWin32Error(ex))
			{
				var error = Win32ErrorUtil.GetWin32ErrorForException(ex);
				var message = Win32ErrorUtil.GetMessageForWin32Error(error);

				switch (error)
				{
					case 32:
						throw new FileInUseException(message, ex);
					case 39:
					case 112:
						throw new DiskFullException(message, ex);
				}
			}
		}

		public static IFileItem Intercept(this IFileItem file)
		{
			return IOExceptionWrapperInterceptor.InterceptInterface<IFileItem>(file);
		}

		public static IDirectoryItem Intercept(this IDirectoryItem directory)
		{
			return IOExceptionWrapperInterceptor.InterceptInterface<IDirectoryItem>(directory);
		}

		public static Stream Intercept(this Stream stream)
		{
			return IOExceptionWrapperInterceptor.InterceptClass<Stream>(stream);
		}
    }
}

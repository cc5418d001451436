using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace NativeModule
{
	internal static class Progress
	{
		internal enum State
		{
			NotStarted,
			Started,
			Finished
		}
	}

	internal enum __enative_startup_state
	{
		__uninitialized,
		__initializing,
		__initialized
	}

	/// <summary>
	/// Holds a GCHandle as a pointer, which points at the current stage message.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct LanguageSupport
	{
	}

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct GcHandleRoot
	{
	}

	internal class ModuleLoadException : Exception
	{
		internal ModuleLoadException(string message)
			: base(message)
		{
		}

		internal ModuleLoadException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}

	/// <summary>
	/// Keeps the exception thrown while undoing a failed load beside the one that caused it.
	/// </summary>
	internal class ModuleLoadExceptionHandlerException : ModuleLoadException
	{
		internal ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException)
			: base(message, innerException)
		{
			NestedException = nestedException;
		}

		internal Exception NestedException { get; }
	}

	/// <summary>
	/// Calls the module's unload handlers when the domain unloads or the process exits, the last
	/// added first. Each handler is taken off the list before it runs, so it runs once.
	/// </summary>
	internal sealed class ModuleUninitializer
	{
		internal static readonly ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

		private readonly Stack<EventHandler> handlers = new Stack<EventHandler>();

		private ModuleUninitializer()
		{
			AppDomain.CurrentDomain.DomainUnload += Uninitialize;
			AppDomain.CurrentDomain.ProcessExit += Uninitialize;
		}

		internal void AddHandler(EventHandler handler)
		{
			lock (handlers)
			{
				handlers.Push(handler);
			}
		}

		private void Uninitialize(object source, EventArgs arguments)
		{
			EventHandler handler;
			while ((handler = Take()) != null)
			{
				handler(source, arguments);
			}
		}

		private EventHandler Take()
		{
			lock (handlers)
			{
				return handlers.Count != 0 ? handlers.Pop() : null;
			}
		}
	}

	internal sealed class ThisModule
	{
	}

	internal enum _FINDEX_INFO_LEVELS
	{
	}

	internal enum _FINDEX_SEARCH_OPS
	{
	}

	internal struct _s__ThrowInfo
	{
	}

	internal struct _SYSTEMTIME
	{
	}

	internal struct tm
	{
	}

	internal struct _TIME_ZONE_INFORMATION
	{
	}

	internal struct _SECURITY_ATTRIBUTES
	{
	}

	internal struct _OVERLAPPED
	{
	}

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct _LARGE_INTEGER
	{
	}

	internal struct _WIN32_FIND_DATAW
	{
	}

	internal struct _ITEMIDLIST
	{
	}

	internal struct IMalloc
	{
	}

	internal struct HWND__
	{
	}

	internal struct _stat64
	{
	}

	internal struct ssl_st
	{
	}

	internal struct ssl_ctx_st
	{
	}

	internal struct ssl_method_st
	{
	}

	[StructLayout(LayoutKind.Sequential, Size = 16)]
	internal struct sockaddr
	{
	}

	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct in_addr
	{
	}

	[StructLayout(LayoutKind.Sequential, Size = 408)]
	internal struct WSAData
	{
	}

	internal struct fd_set
	{
	}

	internal struct timeval
	{
	}

	internal struct hostent
	{
	}

	internal struct HINSTANCE__
	{
	}

	internal struct _EXCEPTION_POINTERS
	{
	}

	internal struct JNIEnv_
	{
	}

	internal struct JavaVM_
	{
	}

	internal struct _jclass
	{
	}

	internal struct _jstring
	{
	}
}

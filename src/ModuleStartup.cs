using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using NativeModule;

internal unsafe partial class Module1
{
	/// <summary>
	/// uint.MaxValue: this module has no DllMain, so no reason is ever recorded.
	/// </summary>
	internal static uint __native_dllmain_reason = uint.MaxValue;

	internal static __enative_startup_state __native_startup_state;

	internal static int ModuleRefCount;

	internal static bool NativeStartupOwned;

	internal static bool DefaultDomainInitialized;

	[FixedAddressValueType]
	internal static bool AppDomainInitialized;

	[FixedAddressValueType]
	internal static bool ModuleInitialized;

	internal unsafe static void* AtExitBegin;

	internal unsafe static void* AtExitEnd;

	internal static ulong AtExitListSize;

	/// <summary>
	/// Loading the module runs its start before any member is used. The handle only carries the
	/// stage message, so it is freed whether the start succeeds or not.
	/// </summary>
	[SecuritySafeCritical]
	static Module1()
	{
		LanguageSupport languageSupport;
		CreateLanguageSupportHandle(&languageSupport);
		try
		{
			InitializeLanguageSupport(&languageSupport);
		}
		finally
		{
			DisposeLanguageSupportHandle(&languageSupport);
		}
	}

	[SecurityCritical]
	internal static void StoreThreadValue(object value)
	{
		ThreadValueHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();
	}

	[SecuritySafeCritical]
	internal static object GetThreadLockObject()
	{
		ValueType handle = GetThreadValue();
		return handle != null ? ((GCHandle)handle).Target : null;
	}

	[SecurityCritical]
	internal static void ClearThreadValue()
	{
		GCHandle.FromIntPtr(new IntPtr(ThreadValueHandle)).Free();
		ThreadValueHandle = null;
	}

	/// <summary>
	/// Appends the function to the process at-exit list under the thread lock. A full list doubles
	/// its block. Returns 0 on success and -1 when the lock could not be taken.
	/// </summary>
	[SecurityCritical]
	internal static int _atexit_m(delegate*<void> function)
	{
		int result = -1;
		if (TryEnterThreadLock())
		{
			try
			{
				void** begin = (void**)DecodePointer(AtExitBegin);
				ulong count = (ulong)((void**)DecodePointer(AtExitEnd) - begin);
				if (count == AtExitListSize)
				{
					begin = (void**)Marshal.ReAllocHGlobal(new IntPtr(begin), new IntPtr((long)count * 16L)).ToPointer();
					AtExitListSize = count * 2UL;
					AtExitBegin = EncodePointer(begin);
				}
				begin[count] = EncodePointer(function);
				AtExitEnd = EncodePointer(begin + count + 1);
				result = 0;
			}
			finally
			{
				TryExitThreadLock();
			}
		}
		return result;
	}

	/// <summary>
	/// Runs a list's functions, the last added first, frees its block and releases the thread
	/// depth that set it up. The ends are nulled, so a second call finds no list.
	/// </summary>
	[SecurityCritical]
	internal static void RunAtExitList(ref void* encodedBegin, ref void* encodedEnd)
	{
		if (encodedBegin != null)
		{
			void** begin = (void**)DecodePointer(encodedBegin);
			void** end = (void**)DecodePointer(encodedEnd);
			encodedBegin = null;
			encodedEnd = null;
			while (end > begin)
			{
				end--;
				((delegate*<void>)DecodePointer(*end))();
			}
			Marshal.FreeHGlobal(new IntPtr(begin));
			ReleaseThreadDepth();
		}
	}

	[SecurityCritical]
	internal static void _exit_callback()
	{
		RunAtExitList(ref AtExitBegin, ref AtExitEnd);
	}

	[SecurityCritical]
	internal static void _app_exit_callback()
	{
		RunAtExitList(ref __onexitbegin_app_domain, ref __onexitend_app_domain);
	}

	/// <summary>
	/// The per-process start work is the native initializer, RegisterAtExit.
	/// </summary>
	internal static bool NeedsDefaultDomainInit()
	{
		return true;
	}

	/// <summary>
	/// The per-domain start work is the app-domain at-exit list.
	/// </summary>
	internal static bool NeedsAppDomainInit()
	{
		return true;
	}

	[SecurityCritical]
	internal static void InitializeDefaultDomain()
	{
		__native_startup_state = __enative_startup_state.__initializing;
		NativeStartupOwned = true;
		_initatexit_m();
		RegisterAtExit();
		__native_startup_state = __enative_startup_state.__initialized;
		DefaultDomainInitialized = true;
	}

	[SecurityCritical]
	internal static void InitializeModule(LanguageSupport* c)
	{
		StartupState = Progress.State.Started;
		if (ShouldRunStartup())
		{
			InitializeAppDomain(c);
		}
		StartupState = Progress.State.Finished;
		InitState = Progress.State.Started;
		SetGcHandleMessage((GcHandleRoot*)c, "The C++ module failed to load during appdomain initialization.\n");
		_initatexit_app_domain();
		ResetUnloadGuard();
		ResetUnloadPending();
		ResetShutdownState();
		AppDomainInitialized = true;
		InitState = Progress.State.Finished;
		// OnDomainUnload runs the exit work only while this domain is counted.
		UnloadState = Progress.State.Started;
		Interlocked.Increment(ref UnloadCount);
		RegisterUnloadEvents(c);
		UnloadState = Progress.State.Finished;
		ModuleInitialized = true;
	}

	[SecurityCritical]
	internal static void ReleaseModule()
	{
		if (DefaultDomainInitialized)
		{
			ExitModuleCallback(null);
		}
	}
}

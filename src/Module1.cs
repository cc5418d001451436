/*
 * Declares the native functions this program calls from the C runtime, Win32, Winsock, CryptoAPI
 * and an SSL library, and adds thin helpers that read and write fields of native structs through
 * raw pointers. Many helpers treat the first pointer-sized field of a struct as its payload, so
 * list heads, iterators, mutex and process handles, digest buffers and string buffers are all
 * reached by dereferencing the struct address. Memory goes through @new and delete, which bind to
 * malloc and free, and the list, map, buffer and sequence-log helpers pair those two calls. The
 * later methods drive module lifetime: a GC handle carries the message for the current load stage
 * while InitializeLanguageSupport raises a reference count, and OnDomainUnload or
 * FinalizeLanguageSupport lower it and release the module when it reaches zero. A per-thread depth
 * count around a lock object decides whether _initatexit_m and _initatexit_app_domain allocate
 * their exit tables.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security;
using System.Security.Permissions;
using System.Threading;
using NativeModule;

internal unsafe partial class Module1
{
	/// <summary>
	/// Records how far startup has progressed, and ResetStartupState puts it back to NotStarted.
	/// FixedAddressValueType keeps each of these statics at one address per application domain, so
	/// native code may hold a pointer to it.
	/// </summary>
	[FixedAddressValueType]
	internal static Progress.State StartupState;

	/// <summary>
	/// Cleared to false by ResetUnloadPending.
	/// </summary>
	[FixedAddressValueType]
	internal static bool UnloadPending;

	/// <summary>
	/// Shutdown progress, put back to NotStarted by ResetShutdownState.
	/// </summary>
	[FixedAddressValueType]
	internal static Progress.State ShutdownState;

	/// <summary>
	/// Unload progress, put back to NotStarted by ResetUnloadState.
	/// </summary>
	[FixedAddressValueType]
	internal static Progress.State UnloadState;

	/// <summary>
	/// One-shot latch for OnDomainUnload. Interlocked.Exchange swaps it from 0 to 1, so only the
	/// first unload notification after a reset does the release work, and ResetUnloadGuard sets it
	/// back to 0.
	/// </summary>
	[FixedAddressValueType]
	internal static int UnloadGuard;

	/// <summary>
	/// OnDomainUnload acts only while this is nonzero. ResetUnloadCount zeroes it, which turns
	/// unload handling off until the count is set again.
	/// </summary>
	[FixedAddressValueType]
	internal static int UnloadCount;

	/// <summary>
	/// Init progress, put back to NotStarted by ResetInitState.
	/// </summary>
	[FixedAddressValueType]
	internal static Progress.State InitState;

	/// <summary>
	/// Capacity of the per-domain exit table in entries. _initatexit_app_domain sets it to 32 when
	/// it allocates the table.
	/// </summary>
	[FixedAddressValueType]
	internal static ulong __exit_list_size_app_domain;

	/// <summary>
	/// Encoded start of the per-domain exit table. It holds an EncodePointer result, so it has to
	/// pass through DecodePointer before it can be used as an address.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static void* __onexitbegin_app_domain;

	/// <summary>
	/// Encoded end of the used entries. It equals the begin pointer right after allocation, which
	/// marks the table as empty.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static void* __onexitend_app_domain;

	/// <summary>
	/// Nesting count for the thread value. IncrementThreadDepth and DecrementThreadDepth keep it,
	/// and when a decrement brings it back to 0 the value is cleared.
	/// </summary>
	[FixedAddressValueType]
	internal static int ThreadCookieDepth;

	/// <summary>
	/// Raw GCHandle pointer that GetThreadValue reads. Null means no value, and SetThreadValue
	/// nulls it before storing a new one.
	/// </summary>
	[FixedAddressValueType]
	internal static void* ThreadValueHandle;

	/// <summary>
	/// Inverse of EncodePointer; the exit-table pointers in this class are stored in encoded form.
	/// </summary>
	[DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityCritical]
	[SuppressUnmanagedCodeSecurity]
	public static extern void* DecodePointer(void* Ptr);

	/// <summary>
	/// _initatexit_m and _initatexit_app_domain use this to store the start of their tables.
	/// </summary>
	[DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
	[SecurityCritical]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void* EncodePointer(void* Ptr);

	[DllImport("msvcrt.dll", EntryPoint = "_CxxThrowException", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

	[DllImport("msvcrt.dll", EntryPoint = "free", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern void delete(void* p0);

	/// <summary>
	/// Bound to the C runtime malloc. It returns uninitialized memory or null, and the constructing
	/// helpers here test for null before building an object in it.
	/// </summary>
	[DllImport("msvcrt.dll", EntryPoint = "malloc", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern void* @new(ulong p0);

	[DllImport("msvcrt.dll", EntryPoint = "toupper", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern int toupper(int p0);

	[DllImport("msvcrt.dll", EntryPoint = "__CxxQueryExceptionSize", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern int __CxxQueryExceptionSize();

	[DllImport("msvcrt.dll", EntryPoint = "__CxxDetectRethrow", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern int __CxxDetectRethrow(void* p0);

	[DllImport("msvcrt.dll", EntryPoint = "__CxxUnregisterExceptionObject", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern void __CxxUnregisterExceptionObject(void* p0, int p1);

	[DllImport("msvcrt.dll", EntryPoint = "__CxxExceptionFilter", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

	[DllImport("msvcrt.dll", EntryPoint = "__CxxRegisterExceptionObject", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern int __CxxRegisterExceptionObject(void* p0, void* p1);

	[DllImport("msvcrt.dll", EntryPoint = "ReportError", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern void ReportError(sbyte* p0);

	/// <summary>
	/// Bound to the C runtime abort, which ends the process. AllocateNodes and AllocateEntries call
	/// it when an allocation cannot be made.
	/// </summary>
	[DllImport("msvcrt.dll", EntryPoint = "abort", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern void AbortProcess();

	[DllImport("msvcrt.dll", EntryPoint = "strncpy", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern sbyte* strncpy(sbyte* p0, sbyte* p1, ulong p2);

	[DllImport("msvcrt.dll", EntryPoint = "vsnprintf", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern int vsnprintf(sbyte* p0, ulong p1, sbyte* p2, sbyte* p3);

	[DllImport("msvcrt.dll", EntryPoint = "strchr", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern sbyte* strchr(sbyte* p0, int p1);

	[DllImport("msvcrt.dll", EntryPoint = "strstr", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern sbyte* strstr(sbyte* p0, sbyte* p1);

	[DllImport("msvcrt.dll", EntryPoint = "strncmp", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern int strncmp(sbyte* p0, sbyte* p1, ulong p2);

	[DllImport("msvcrt.dll", EntryPoint = "memmove", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern void* memmove(void* p0, void* p1, ulong p2);

	[DllImport("KERNEL32.dll", EntryPoint = "GetSystemTime", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern void GetSystemTime(_SYSTEMTIME* p0);

	[DllImport("msvcrt.dll", EntryPoint = "_localtime64", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern tm* _localtime64(long* p0);

	[DllImport("KERNEL32.dll", EntryPoint = "GetTimeZoneInformation", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern uint GetTimeZoneInformation(_TIME_ZONE_INFORMATION* p0);

	[DllImport("msvcrt.dll", EntryPoint = "_gmtime64", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern tm* _gmtime64(long* p0);

	[DllImport("msvcrt.dll", EntryPoint = "_mktime64", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern long _mktime64(tm* p0);

	[DllImport("KERNEL32.dll", EntryPoint = "RemoveDirectoryW", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern int RemoveDirectoryW(char* p0);

	[DllImport("KERNEL32.dll", EntryPoint = "SetCurrentDirectoryW", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern int SetCurrentDirectoryW(char* p0);

	[DllImport("KERNEL32.dll", EntryPoint = "GetCurrentDirectoryW", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern uint GetCurrentDirectoryW(uint p0, char* p1);

	[DllImport("KERNEL32.dll", EntryPoint = "CreateDirectoryW", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern int CreateDirectoryW(char* p0, _SECURITY_ATTRIBUTES* p1);

	[DllImport("KERNEL32.dll", EntryPoint = "DeleteFileW", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern int DeleteFileW(char* p0);

	[DllImport("KERNEL32.dll", EntryPoint = "CloseHandle", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern int CloseHandle(void* p0);

	[DllImport("KERNEL32.dll", EntryPoint = "CreateFileW", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern void* CreateFileW(char* p0, uint p1, uint p2, _SECURITY_ATTRIBUTES* p3, uint p4, uint p5, void* p6);

	[DllImport("KERNEL32.dll", EntryPoint = "ReadFile", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern int ReadFile(void* p0, void* p1, uint p2, uint* p3, _OVERLAPPED* p4);

	[DllImport("KERNEL32.dll", EntryPoint = "CopyFileW", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern int CopyFileW(char* p0, char* p1, int p2);

	[DllImport("KERNEL32.dll", EntryPoint = "WriteFile", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern int WriteFile(void* p0, void* p1, uint p2, uint* p3, _OVERLAPPED* p4);

	/// <summary>
	/// The move distance is passed by value as a _LARGE_INTEGER, and the last argument selects the
	/// point the move starts from.
	/// </summary>
	[DllImport("KERNEL32.dll", EntryPoint = "SetFilePointerEx", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern int SetFilePointerEx(void* p0, _LARGE_INTEGER p1, _LARGE_INTEGER* p2, uint p3);

	[DllImport("KERNEL32.dll", EntryPoint = "MoveFileExW", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern int MoveFileExW(char* p0, char* p1, uint p2);

	[DllImport("KERNEL32.dll", EntryPoint = "FindNextFileW", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern int FindNextFileW(void* p0, _WIN32_FIND_DATAW* p1);

	[DllImport("msvcrt.dll", EntryPoint = "strrchr", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern sbyte* strrchr(sbyte* p0, int p1);

	[DllImport("KERNEL32.dll", EntryPoint = "FindClose", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern int FindClose(void* p0);

	[DllImport("KERNEL32.dll", EntryPoint = "lstrcmpW", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern int lstrcmpW(char* p0, char* p1);

	[DllImport("KERNEL32.dll", EntryPoint = "FindFirstFileExW", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern void* FindFirstFileExW(char* p0, _FINDEX_INFO_LEVELS p1, void* p2, _FINDEX_SEARCH_OPS p3, void* p4, uint p5);

	[DllImport("SHELL32.dll", EntryPoint = "SHGetPathFromIDListW", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern int SHGetPathFromIDListW(_ITEMIDLIST* p0, char* p1);

	[DllImport("SHELL32.dll", EntryPoint = "SHGetMalloc", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern int SHGetMalloc(IMalloc** p0);

	[DllImport("SHELL32.dll", EntryPoint = "SHGetSpecialFolderLocation", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern int SHGetSpecialFolderLocation(HWND__* p0, int p1, _ITEMIDLIST** p2);

	[DllImport("KERNEL32.dll", EntryPoint = "GetLastError", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern uint GetLastError();

	[DllImport("msvcrt.dll", EntryPoint = "_wstat64", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern int _wstat64(char* p0, _stat64* p1);

	[DllImport("msvcrt.dll", EntryPoint = "FreeInternal", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern void FreeInternal(void* p0);

	[DllImport("msvcrt.dll", EntryPoint = "atoi", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern int atoi(sbyte* p0);

	[DllImport("msvcrt.dll", EntryPoint = "AllocateBlock", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern void* AllocateBlock(ulong p0);

	[DllImport("msvcrt.dll", EntryPoint = "_stricmp", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern int _stricmp(sbyte* p0, sbyte* p1);

	[DllImport("KERNEL32.dll", EntryPoint = "ReleaseMutex", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern int ReleaseMutex(void* p0);

	[DllImport("KERNEL32.dll", EntryPoint = "OpenMutexW", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern void* OpenMutexW(uint p0, int p1, char* p2);

	/// <summary>
	/// Callers here pass uint.MaxValue as the timeout, the infinite wait, and 0 so the wait is not
	/// alertable.
	/// </summary>
	[DllImport("KERNEL32.dll", EntryPoint = "WaitForSingleObjectEx", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern uint WaitForSingleObjectEx(void* p0, uint p1, int p2);

	[DllImport("KERNEL32.dll", EntryPoint = "CreateMutexW", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern void* CreateMutexW(_SECURITY_ATTRIBUTES* p0, int p1, char* p2);

	[DllImport("KERNEL32.dll", EntryPoint = "GetCurrentProcessId", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern uint GetCurrentProcessId();

	[DllImport("KERNEL32.dll", EntryPoint = "GetExitCodeProcess", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern int GetExitCodeProcess(void* p0, uint* p1);

	[DllImport("KERNEL32.dll", EntryPoint = "OpenProcess", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern void* OpenProcess(uint p0, int p1, uint p2);

	[DllImport("msvcrt.dll", EntryPoint = "rand", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern int rand();

	/// <summary>
	/// CryptoAPI provider and hash handles are carried as ulong in these declarations.
	/// </summary>
	[DllImport("ADVAPI32.dll", EntryPoint = "CryptHashData", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern int CryptHashData(ulong p0, byte* p1, uint p2, uint p3);

	[DllImport("ADVAPI32.dll", EntryPoint = "CryptDestroyHash", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern int CryptDestroyHash(ulong p0);

	[DllImport("ADVAPI32.dll", EntryPoint = "CryptCreateHash", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern int CryptCreateHash(ulong p0, uint p1, ulong p2, uint p3, ulong* p4);

	[DllImport("ADVAPI32.dll", EntryPoint = "CryptReleaseContext", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern int CryptReleaseContext(ulong p0, uint p1);

	[DllImport("ADVAPI32.dll", EntryPoint = "CryptAcquireContextW", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern int CryptAcquireContextW(ulong* p0, char* p1, char* p2, uint p3, uint p4);

	[DllImport("ADVAPI32.dll", EntryPoint = "CryptGetHashParam", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern int CryptGetHashParam(ulong p0, uint p1, byte* p2, uint* p3, uint p4);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	internal static extern int SSL_connect(ssl_st* p0);

	[DllImport("WS2_32.dll", EntryPoint = "connect", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern int connect(ulong p0, sockaddr* p1, int p2);

	[DllImport("WS2_32.dll", EntryPoint = "inet_ntoa", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern sbyte* inet_ntoa(in_addr p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	internal static extern void SSL_load_error_strings();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	internal static extern int SSL_ctrl(ssl_st* p0, int p1, int p2, void* p3);

	[DllImport("WS2_32.dll", EntryPoint = "WSAStartup", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern int WSAStartup(ushort p0, WSAData* p1);

	[DllImport("WS2_32.dll", EntryPoint = "inet_addr", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern uint inet_addr(sbyte* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	internal static extern uint ERR_get_error();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	internal static extern int SSL_set_fd(ssl_st* p0, int p1);

	[DllImport("WS2_32.dll", EntryPoint = "select", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern int select(int p0, fd_set* p1, fd_set* p2, fd_set* p3, timeval* p4);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	internal static extern ssl_method_st* SSLv23_client_method();

	[DllImport("WS2_32.dll", EntryPoint = "htons", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern ushort htons(ushort p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	internal static extern int SSL_library_init();

	[DllImport("WS2_32.dll", EntryPoint = "getsockname", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern int getsockname(ulong p0, sockaddr* p1, int* p2);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	internal static extern int SSL_read(ssl_st* p0, void* p1, int p2);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	internal static extern void SSL_CTX_free(ssl_ctx_st* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	internal static extern void SSL_free(ssl_st* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	internal static extern int SSL_write(ssl_st* p0, void* p1, int p2);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	internal static extern ssl_ctx_st* SSL_CTX_new(ssl_method_st* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	internal static extern int SSL_CTX_use_certificate_file(ssl_ctx_st* p0, sbyte* p1, int p2);

	[DllImport("WS2_32.dll", EntryPoint = "setsockopt", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern int setsockopt(ulong p0, int p1, int p2, sbyte* p3, int p4);

	[DllImport("WS2_32.dll", EntryPoint = "sendto", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern int sendto(ulong p0, sbyte* p1, int p2, int p3, sockaddr* p4, int p5);

	[DllImport("WS2_32.dll", EntryPoint = "WSACleanup", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern int WSACleanup();

	[DllImport("WS2_32.dll", EntryPoint = "recv", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern int recv(ulong p0, sbyte* p1, int p2, int p3);

	[DllImport("WS2_32.dll", EntryPoint = "bind", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern int bind(ulong p0, sockaddr* p1, int p2);

	/// <summary>
	/// Socket handles are carried as ulong throughout, both as return value and as first argument
	/// of the other socket calls.
	/// </summary>
	[DllImport("WS2_32.dll", EntryPoint = "socket", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern ulong socket(int p0, int p1, int p2);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	internal static extern int SSL_CTX_use_PrivateKey_file(ssl_ctx_st* p0, sbyte* p1, int p2);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	internal static extern void ERR_load_crypto_strings();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	internal static extern int SSL_shutdown(ssl_st* p0);

	[DllImport("WS2_32.dll", EntryPoint = "closesocket", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern int closesocket(ulong p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	internal static extern ssl_st* SSL_new(ssl_ctx_st* p0);

	[DllImport("WS2_32.dll", EntryPoint = "gethostbyaddr", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern hostent* gethostbyaddr(sbyte* p0, int p1, int p2);

	[DllImport("WS2_32.dll", EntryPoint = "gethostbyname", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern hostent* gethostbyname(sbyte* p0);

	[DllImport("WS2_32.dll", EntryPoint = "send", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern int send(ulong p0, sbyte* p1, int p2, int p3);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	internal static extern ssl_method_st* SSLv23_server_method();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	internal static extern int SSL_accept(ssl_st* p0);

	[DllImport("WS2_32.dll", EntryPoint = "listen", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern int listen(ulong p0, int p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	internal static extern void ERR_error_string_n(uint p0, sbyte* p1, ulong p2);

	[DllImport("WS2_32.dll", EntryPoint = "accept", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern ulong accept(ulong p0, sockaddr* p1, int* p2);

	[DllImport("KERNEL32.dll", EntryPoint = "GetCurrentThreadId", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern uint GetCurrentThreadId();

	[DllImport("msvcrt.dll", EntryPoint = "_endthreadex", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern void _endthreadex(uint p0);

	[DllImport("KERNEL32.dll", EntryPoint = "GetCurrentThread", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern void* GetCurrentThread();

	[DllImport("KERNEL32.dll", EntryPoint = "WaitForSingleObject", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern uint WaitForSingleObject(void* p0, uint p1);

	[DllImport("KERNEL32.dll", EntryPoint = "QueryPerformanceFrequency", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern int QueryPerformanceFrequency(_LARGE_INTEGER* p0);

	[DllImport("KERNEL32.dll", EntryPoint = "QueryPerformanceCounter", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern int QueryPerformanceCounter(_LARGE_INTEGER* p0);

	[DllImport("msvcrt.dll", EntryPoint = "FreeContainerBase", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern void FreeContainerBase(NativeInterop._Container_base0* p0);

	[DllImport("msvcrt.dll", EntryPoint = "strpbrk", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern sbyte* strpbrk(sbyte* p0, sbyte* p1);

	[DllImport("msvcrt.dll", EntryPoint = "atol", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern int atol(sbyte* p0);

	[DllImport("msvcrt.dll", EntryPoint = "strspn", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern ulong strspn(sbyte* p0, sbyte* p1);

	/// <summary>
	/// Called with code page 0 in SetCoreStringFromSjis and 65001 (UTF-8) in ConvertUtf8ToUtf16. A
	/// source length of -1 makes the returned count include the terminating null.
	/// </summary>
	[DllImport("KERNEL32.dll", EntryPoint = "MultiByteToWideChar", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern int MultiByteToWideChar(uint p0, uint p1, sbyte* p2, int p3, char* p4, int p5);

	[DllImport("KERNEL32.dll", EntryPoint = "GetModuleFileNameW", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern uint GetModuleFileNameW(HINSTANCE__* p0, char* p1, uint p2);

	[DllImport("KERNEL32.dll", EntryPoint = "WideCharToMultiByte", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern int WideCharToMultiByte(uint p0, uint p1, char* p2, int p3, sbyte* p4, int p5, sbyte* p6, int* p7);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	internal static extern void* _getFiberPtrId();

	[DllImport("msvcrt.dll", EntryPoint = "_amsg_exit", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern void _amsg_exit(int p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	internal static extern void __security_init_cookie();

	[DllImport("KERNEL32.dll", EntryPoint = "Sleep", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern void Sleep(uint p0);

	[DllImport("msvcrt.dll", EntryPoint = "_cexit", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern void _cexit();

	[DllImport("msvcrt.dll", EntryPoint = "terminate", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern void terminate();

	[DllImport("msvcrt.dll", EntryPoint = "__FrameUnwindFilter", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	internal static extern int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

	/// <summary>
	/// Forwards to DeleteException with true as the second argument and does nothing else with the
	/// exception.
	/// </summary>
	internal static void ReleaseException(LogServer.Exception* c)
	{
		DeleteException(c, true);
	}

	/// <summary>
	/// Reports a size of 0 whatever the buffer holds.
	/// </summary>
	internal static int GetZeroBufferSize(LogServer.Buffer* c)
	{
		return 0;
	}

	/// <summary>
	/// A UTF16LE keeps its character buffer pointer in its first field. This frees that buffer but
	/// leaves the pointer value in place, so each buffer may be freed only once.
	/// </summary>
	internal static void FreeUtf16(LogServer.UTF16LE* c)
	{
		delete(*(void**)c);
	}

	/// <summary>
	/// Returns the same pointer FreeUtf16 releases, so it is valid only until that call.
	/// </summary>
	internal static char* GetUtf16Buffer(LogServer.UTF16LE* c)
	{
		return *(char**)c;
	}

	/// <summary>
	/// Two-argument overload with an empty body, so calling it releases nothing. Only the
	/// one-argument delete frees memory.
	/// </summary>
	internal static void delete(void* memory, void* place)
	{
	}

	/// <summary>
	/// The list helpers below share one layout: the value struct stores its head node pointer
	/// first, and FreeHead frees that head.
	/// </summary>
	internal static void FreeHead(NativeInterop.CookieListValue* c)
	{
		delete(*(void**)c);
	}

	/// <summary>
	/// Frees a single node. The value struct c is not read, so the caller has to unlink the node
	/// before freeing it.
	/// </summary>
	internal static void FreeNode(NativeInterop.CookieListValue* c, NativeInterop.CookieListNode* node)
	{
		delete(node);
	}

	/// <summary>
	/// An iterator is a single node pointer. The list argument is ignored, so the iterator keeps no
	/// link back to its list.
	/// </summary>
	internal static NativeInterop.CookieListIterator* InitIterator(NativeInterop.CookieListIterator* c, NativeInterop.CookieListNode* node, NativeInterop.CookieListData* list)
	{
		*(NativeInterop.CookieListNode**)c = node;
		return c;
	}

	/// <summary>
	/// Derives the byte length of a UTF-8 sequence from its lead byte alone, without checking the
	/// bytes that follow. Below 192 counts as one byte (this also covers 128 to 191, the
	/// continuation range), below 224 as two, below 240 three, below 248 four, below 252 five, and
	/// otherwise six. Example: lead byte 227 is at least 224 and below 240, so 3.
	/// </summary>
	internal static int GetUtf8SequenceLength(sbyte* text)
	{
		// Casting to byte first makes high bytes compare as 128 to 255 instead of negative sbyte
		// values.
		byte lead = (byte)*text;
		if (lead < 192)
		{
			return 1;
		}
		if (lead < 224)
		{
			return 2;
		}
		if (lead < 240)
		{
			return 3;
		}
		if (lead < 248)
		{
			return 4;
		}
		return lead >= 252 ? 6 : 5;
	}

	/// <summary>
	/// Works in two passes. The first conversion, with a null buffer and size 0, only counts
	/// characters. ReserveUtf16 then sizes the target, and the second pass writes length + 1 units
	/// so the terminator fits. Example: "abc" counts 3, then 4 units are written including the
	/// null.
	/// </summary>
	internal static void AssignUtf8ToUtf16(LogServer.UTF16LE* c, sbyte* text)
	{
		int length = ConvertUtf8ToUtf16(null, 0, text);
		ReserveUtf16(c, length);
		ConvertUtf8ToUtf16(*(char**)c, length + 1, text);
	}

	/// <summary>
	/// Milliseconds occupy the low 16 bits of the packed 64-bit value.
	/// </summary>
	internal static uint GetMilliseconds(LogServer.DateTime* c)
	{
		return (uint)(*(ulong*)c & 0xFFFFUL);
	}

	/// <summary>
	/// Packed layout from high to low bits: year minus 1900 in bits 56-63, then month 48-55, day
	/// 40-47, hour 32-39, minute 24-31, second 16-23 and milliseconds 0-15. Each setter clears its
	/// field with a mask and ORs in the new value. The year is not range-checked: below 1900 the
	/// uint subtraction wraps and only its low byte survives the shift, so 1899 reads back as 255
	/// above 1900.
	/// </summary>
	internal static void SetYear(LogServer.DateTime* c, uint year)
	{
		*(ulong*)c &= 0x00FFFFFFFFFFFFFFUL;
		*(ulong*)c |= (ulong)(year - 1900u) << 56;
	}

	/// <summary>
	/// The month is not masked, so a value of 256 or more spills into the year byte. Callers keep
	/// each byte field below 256, and the same holds for day, hour, minute and second.
	/// </summary>
	internal static void SetMonth(LogServer.DateTime* c, uint month)
	{
		*(ulong*)c &= 0xFF00FFFFFFFFFFFFUL;
		*(ulong*)c |= (ulong)month << 48;
	}

	internal static void SetDay(LogServer.DateTime* c, uint day)
	{
		*(ulong*)c &= 0xFFFF00FFFFFFFFFFUL;
		*(ulong*)c |= (ulong)day << 40;
	}

	/// <summary>
	/// Example: hour 13 clears bits 32-39 and then ORs in 13 &lt;&lt; 32, leaving 0x0D in that
	/// byte.
	/// </summary>
	internal static void SetHour(LogServer.DateTime* c, uint hour)
	{
		*(ulong*)c &= 0xFFFFFF00FFFFFFFFUL;
		*(ulong*)c |= (ulong)hour << 32;
	}

	internal static void SetMinute(LogServer.DateTime* c, uint minute)
	{
		*(ulong*)c &= 0xFFFFFFFF00FFFFFFUL;
		*(ulong*)c |= (ulong)minute << 24;
	}

	internal static void SetSecond(LogServer.DateTime* c, uint second)
	{
		*(ulong*)c &= 0xFFFFFFFFFF00FFFFUL;
		*(ulong*)c |= (ulong)second << 16;
	}

	/// <summary>
	/// Milliseconds are ORed in without masking, so a value above 65535 also sets bits of the
	/// seconds byte.
	/// </summary>
	internal static void SetMilliseconds(LogServer.DateTime* c, uint milliSecond)
	{
		*(ulong*)c &= 0xFFFFFFFFFFFF0000UL;
		*(ulong*)c |= milliSecond;
	}

	/// <summary>
	/// Zeroing sets every field to 0, which reads back as year 1900 with month and day 0.
	/// </summary>
	internal static LogServer.DateTime* ClearDateTime(LogServer.DateTime* c)
	{
		*(ulong*)c = 0UL;
		return c;
	}

	/// <summary>
	/// Returns the packed value whole. With the year in the top bits and milliseconds at the
	/// bottom, comparing two raw values as integers orders them by time as long as every field
	/// stays in range.
	/// </summary>
	internal static ulong GetRawDateTime(LogServer.DateTime* c)
	{
		return *(ulong*)c;
	}

	/// <summary>
	/// Replaces all fields at once without any range check.
	/// </summary>
	internal static void SetRawDateTime(LogServer.DateTime* c, ulong value)
	{
		*(ulong*)c = value;
	}

	/// <summary>
	/// Overload that passes 0 as the third argument of the four-argument ReadFileBlock.
	/// </summary>
	internal static long ReadFileBlock(LogServer.File* c, LogServer.Buffer* buffer, long count)
	{
		return ReadFileBlock(c, buffer, 0L, count);
	}

	/// <summary>
	/// Overload that passes 0 as the third argument of the four-argument WriteFileBlock.
	/// </summary>
	internal static void WriteFileBlock(LogServer.File* c, LogServer.Buffer* buffer, long count)
	{
		WriteFileBlock(c, buffer, 0L, count);
	}

	internal static void FreeHead(NativeInterop.FileListValue* c)
	{
		delete(*(void**)c);
	}

	/// <summary>
	/// Default callback with an empty body; calling it has no effect.
	/// </summary>
	internal static void OnFileFound(LogServer.FileFindListener* c, LogServer.CoreString* path)
	{
	}

	/// <summary>
	/// 260 matches the Windows MAX_PATH limit, which counts the terminating null.
	/// </summary>
	internal static int GetMaxPath(LogServer.FileSystemLimits* c)
	{
		return 260;
	}

	/// <summary>
	/// Reads the Variant as the CoreString at its start, without checking which kind of value it
	/// holds.
	/// </summary>
	internal static LogServer.CoreString* GetVariantString(LogServer.Variant* c)
	{
		return (LogServer.CoreString*)c;
	}

	/// <summary>
	/// Destroys and frees the Data block only when it is non-null. The pointer stored in c is left
	/// unchanged afterwards, so one FileInfo must not be destroyed twice.
	/// </summary>
	internal static void DestroyFileInfo(LogServer.FileInfo* c)
	{
		LogServer.FileInfo.Data* data = *(LogServer.FileInfo.Data**)c;
		if (data != null)
		{
			DestroyFileInfoData(data);
			delete(data);
		}
	}

	/// <summary>
	/// Path and name are fields inside the Data block at byte offsets 16 and 296. Both accessors
	/// need the Data pointer to be non-null.
	/// </summary>
	internal static LogServer.CoreString* GetFileInfoPath(LogServer.FileInfo* c)
	{
		return (LogServer.CoreString*)(*(byte**)c + 16);
	}

	internal static LogServer.CoreString* GetFileInfoName(LogServer.FileInfo* c)
	{
		return (LogServer.CoreString*)(*(byte**)c + 296);
	}

	internal static void FreeHead(NativeInterop.NameListValue* c)
	{
		delete(*(void**)c);
	}

	internal static NativeInterop.NameListIterator* InitIterator(NativeInterop.NameListIterator* c, NativeInterop.NameListNode* node, NativeInterop.NameListData* list)
	{
		*(NativeInterop.NameListNode**)c = node;
		return c;
	}

	/// <summary>
	/// Fixed limit of 255, independent of c.
	/// </summary>
	internal static int GetMaxNameLength(LogServer.NameLimits* c)
	{
		return 255;
	}

	/// <summary>
	/// The generated text is the CoreString at offset 0 of the generator.
	/// </summary>
	internal static LogServer.CoreString* GetHtmlText(LogServer.HtmlGenerator* c)
	{
		return (LogServer.CoreString*)c;
	}

	/// <summary>
	/// Forwards with 0 as the fourth argument.
	/// </summary>
	internal static int ParseHtml(LogServer.HtmlGenerator* c, LogServer.CoreString* readHtml, int pos)
	{
		return ParseHtml(c, readHtml, pos, 0);
	}

	internal static void FreeHead(NativeInterop.VariableListValue* c)
	{
		delete(*(void**)c);
	}

	internal static void FreeNode(NativeInterop.VariableListValue* c, NativeInterop.VariableListNode* node)
	{
		delete(node);
	}

	internal static void OnHttpRequest(LogServer.HttpRequestListener* c, LogServer.CoreString* str)
	{
	}

	/// <summary>
	/// The socket pointer is the request's first field.
	/// </summary>
	internal static LogServer.Socket* GetRequestSocket(LogServer.HttpRequest* c)
	{
		return *(LogServer.Socket**)c;
	}

	internal static void FreeHead(NativeInterop.HeaderMapValue* c)
	{
		delete(*(void**)c);
	}

	/// <summary>
	/// The iterator receives the tree's first pointer-sized field as its node.
	/// </summary>
	internal static NativeInterop.HeaderMapIterator* CopyIterator(NativeInterop.HeaderMapTree* c, NativeInterop.HeaderMapIterator* result)
	{
		*(void**)result = *(void**)c;
		return result;
	}

	/// <summary>
	/// Ignores the comparator object and orders the strings by IsStringLess.
	/// </summary>
	internal static bool CompareStrings(NativeInterop.HeaderMapLess* c, LogServer.String* left, LogServer.String* right)
	{
		return IsStringLess(left, right);
	}

	/// <summary>
	/// Two iterators are equal when they point at the same node; node contents are not compared.
	/// </summary>
	internal static bool IteratorEquals(NativeInterop.HeaderMapConstIterator* c, NativeInterop.HeaderMapConstIterator* right)
	{
		return *(void**)c == *(void**)right;
	}

	internal static void FreeNode(NativeInterop.HeaderMapNodeValue* c, NativeInterop.HeaderMapNode* node)
	{
		delete(node);
	}

	internal static NativeInterop.HeaderMapNodeIterator* InitIterator(NativeInterop.HeaderMapNodeIterator* c, NativeInterop.HeaderMapNode* node, NativeInterop.HeaderMapData* list)
	{
		*(NativeInterop.HeaderMapNode**)c = node;
		return c;
	}

	/// <summary>
	/// Allocates count nodes of 96 bytes each. A count of 0 returns null without allocating. A
	/// count above ulong.MaxValue / 96 would overflow the multiplication, so it is treated like a
	/// null from malloc, and both cases end the process through abort. Example: count 4 requests
	/// 384 bytes.
	/// </summary>
	internal static NativeInterop.HeaderMapNode* AllocateNodes(ulong count, NativeInterop.HeaderMapNode* unused)
	{
		if (count == 0UL)
		{
			return null;
		}
		void* nodes = count <= ulong.MaxValue / 96UL ? @new(count * 96UL) : null;
		if (nodes == null)
		{
			AbortProcess();
			// Reached only if abort returns.
			return null;
		}
		return (NativeInterop.HeaderMapNode*)nodes;
	}

	/// <summary>
	/// Default WebSocket callbacks; each has an empty body.
	/// </summary>
	internal static void OnWebSocketOpen(LogServer.WebSocketListener* c)
	{
	}

	internal static void OnWebSocketText(LogServer.WebSocketListener* c, sbyte* message)
	{
	}

	internal static void OnWebSocketBinary(LogServer.WebSocketListener* c, LogServer.ByteBuffer* buffer)
	{
	}

	internal static void OnWebSocketClose(LogServer.WebSocketListener* c)
	{
	}

	/// <summary>
	/// Destroys the client as the WebSocket at its start.
	/// </summary>
	internal static void DestroyWebSocketClient(LogServer.WebSocketClient* c)
	{
		DestroyWebSocket((LogServer.WebSocket*)c);
	}

	/// <summary>
	/// The Java side holds the native SequenceLog pointer as a long. A handle of 0 is a no-op;
	/// otherwise the log is exited first, while its memory is still valid, and then freed.
	/// </summary>
	internal static void ReleaseSequenceLog(JNIEnv_* env, _jclass* clazz, long handle)
	{
		if (handle != 0L)
		{
			ExitSequenceLog((LogServer.SequenceLog*)handle);
			delete((void*)handle);
		}
	}

	/// <summary>
	/// Empty body, so messages passed here are discarded.
	/// </summary>
	internal static void WriteNativeLog(JNIEnv_* env, _jclass* clazz, int level, _jstring* message, _jstring* tag)
	{
	}

	/// <summary>
	/// Passes the JavaVM and reserved pointer to slog_JNI_OnLoad and returns its result unchanged.
	/// </summary>
	internal static int JNI_OnLoad(JavaVM_* vm, void* reserved)
	{
		return slog_JNI_OnLoad(vm, reserved);
	}

	internal static void FreeHead(NativeInterop.HandleListValue* c)
	{
		delete(*(void**)c);
	}

	internal static void FreeNode(NativeInterop.HandleListValue* c, NativeInterop.HandleListNode* node)
	{
		delete(node);
	}

	/// <summary>
	/// Mutex, Process and ScopedLock each keep their handle or target in the first field.
	/// </summary>
	internal static void CloseMutex(LogServer.Mutex* c)
	{
		CloseHandle(*(void**)c);
	}

	/// <summary>
	/// Blocks until the mutex is acquired, with no timeout.
	/// </summary>
	internal static void WaitMutex(LogServer.Mutex* c)
	{
		WaitForSingleObjectEx(*(void**)c, uint.MaxValue, 0);
	}

	/// <summary>
	/// The null check covers only the wrapper; the handle inside is passed as it is.
	/// </summary>
	internal static void ReleaseMutexLock(LogServer.Mutex* c)
	{
		if (c != null)
		{
			ReleaseMutex(*(void**)c);
		}
	}

	/// <summary>
	/// Stores the mutex first, then waits only when a mutex is given and callLock is true. This
	/// lets a scope wrap a mutex that is already held without locking it again.
	/// </summary>
	internal static LogServer.ScopedLock* LockScope(LogServer.ScopedLock* c, LogServer.Mutex* mutex, bool callLock)
	{
		*(LogServer.Mutex**)c = mutex;
		if (mutex != null && callLock)
		{
			WaitForSingleObjectEx(*(void**)mutex, uint.MaxValue, 0);
		}
		return c;
	}

	/// <summary>
	/// Clears the stored mutex pointer but does not call ReleaseMutex.
	/// </summary>
	internal static void UnlockScope(LogServer.ScopedLock* c)
	{
		*(void**)c = null;
	}

	/// <summary>
	/// Nulls the handle after closing it, so a second call finds null and does nothing.
	/// </summary>
	internal static void CloseProcess(LogServer.Process* c)
	{
		void* handle = *(void**)c;
		if (handle != null)
		{
			CloseHandle(handle);
			*(void**)c = null;
		}
	}

	internal static void OnThreadStart(LogServer.ThreadListener* c, LogServer.Thread* thread)
	{
	}

	internal static void OnThreadEnd(LogServer.ThreadListener* c, LogServer.Thread* thread)
	{
	}

	/// <summary>
	/// Reports success unconditionally.
	/// </summary>
	internal static bool PrepareThread(LogServer.Thread* c)
	{
		return true;
	}

	/// <summary>
	/// Destroys the SequenceLogByteBuffer as the ByteBuffer at its start.
	/// </summary>
	internal static void DestroySequenceLogByteBuffer(LogServer.SequenceLogByteBuffer* c)
	{
		DestroyByteBuffer((LogServer.ByteBuffer*)c);
	}

	internal static void DestroyWebServerResponse(LogServer.WebServerResponse* c)
	{
	}

	/// <summary>
	/// Allocates a 4-byte SequenceLog and builds it in place through EnterSequenceLog. If the build
	/// throws, constructed stays false and the finally block frees the memory before the exception
	/// continues. If malloc returns null, the build is skipped and null is returned. _slog_stepOut
	/// takes the returned pointer back.
	/// </summary>
	internal static void* _slog_stepIn(sbyte* className, sbyte* funcName)
	{
		LogServer.SequenceLog* memory = (LogServer.SequenceLog*)@new(4UL);
		LogServer.SequenceLog* log = null;
		bool constructed = false;
		try
		{
			if (memory != null)
			{
				log = EnterSequenceLog(memory, className, funcName);
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete(memory);
			}
		}
		return log;
	}

	/// <summary>
	/// Counterpart of _slog_stepIn: null is ignored; otherwise ExitSequenceLog runs first, because
	/// it reads the object, and the memory is freed after it.
	/// </summary>
	internal static void _slog_stepOut(void* p)
	{
		if (p != null)
		{
			ExitSequenceLog((LogServer.SequenceLog*)p);
			delete(p);
		}
	}

	/// <summary>
	/// Registers ReleaseSequenceLogClient as an exit callback through _atexit_m, whose table
	/// _initatexit_m allocates.
	/// </summary>
	internal static void RegisterAtExit()
	{
		_atexit_m(&ReleaseSequenceLogClient);
	}

	/// <summary>
	/// Makes sure the shared client exists, then, if the client hands out an item, fills it as a
	/// step-in entry with the class and function names and sends it. The first int of c has just
	/// been set to 0 and is passed by value, while its address goes to SendSequenceLogItem.
	/// </summary>
	internal static LogServer.SequenceLog* EnterSequenceLog(LogServer.SequenceLog* c, sbyte* className, sbyte* funcName)
	{
		InitializeSequenceLog(c);
		LogServer.SequenceLogItem* item = GetSequenceLogItem(SequenceLogClientInstance);
		if (item != null)
		{
			InitializeStepInItem(item, (uint)*(int*)c, className, funcName);
			SendSequenceLogItem(SequenceLogClientInstance, item, (uint*)c);
		}
		return c;
	}

	/// <summary>
	/// Creates the single shared client on first use: a 104-byte block is built by
	/// InitializeSequenceLogClient, stored in SequenceLogClientInstance and started. The flag is
	/// set before construction, so creation is attempted at most once, even if it throws.
	/// </summary>
	internal static void InitializeSequenceLog(LogServer.SequenceLog* c)
	{
		if (!SequenceLogClientCreated)
		{
			SequenceLogClientCreated = true;
			LogServer.SequenceLogClient* memory = (LogServer.SequenceLogClient*)@new(104UL);
			LogServer.SequenceLogClient* client = null;
			bool constructed = false;
			try
			{
				if (memory != null)
				{
					client = InitializeSequenceLogClient(memory);
				}
				constructed = true;
			}
			finally
			{
				if (!constructed)
				{
					// Frees the raw block only when the build threw; on success the block stays in
					// use as the client.
					delete(memory);
				}
			}
			SequenceLogClientInstance = client;
			StartSequenceLogClient(client);
		}
		*(int*)c = 0;
	}

	internal static void FreeHead(NativeInterop.SequenceLogListValue* c)
	{
		delete(*(void**)c);
	}

	internal static void FreeNode(NativeInterop.SequenceLogListValue* c, NativeInterop.SequenceLogListNode* node)
	{
		delete(node);
	}

	/// <summary>
	/// Each size helper returns a fixed value: 20 here, 32 for WebSocketSizes and 16 for TimeSizes.
	/// </summary>
	internal static int GetSize(LogServer.SocketSizes* c)
	{
		return 20;
	}

	internal static int GetSize(LogServer.WebSocketSizes* c)
	{
		return 32;
	}

	/// <summary>
	/// Three entry points share CreateSessionCore, where -1 marks an absent user id and null marks
	/// an absent id, ip or user agent. This one needs a user id and a user agent and passes the ip
	/// as null.
	/// </summary>
	internal static LogServer.Session* CreateSessionByUser(int userId, LogServer.CoreString* userAgent)
	{
		if (userId != -1 && userAgent != null)
		{
			return CreateSessionCore(null, userId, null, userAgent);
		}
		return null;
	}

	/// <summary>
	/// Needs a user id and an ip and passes the user agent as null.
	/// </summary>
	internal static LogServer.Session* CreateSessionByIp(int userId, LogServer.CoreString* ip)
	{
		if (userId != -1 && ip != null)
		{
			return CreateSessionCore(null, userId, ip, null);
		}
		return null;
	}

	/// <summary>
	/// Needs an ip and a user agent, passes -1 as the user id, and forwards id even when it is
	/// null.
	/// </summary>
	internal static LogServer.Session* CreateSession(LogServer.CoreString* id, LogServer.CoreString* ip, LogServer.CoreString* userAgent)
	{
		if (ip != null && userAgent != null)
		{
			return CreateSessionCore(id, -1, ip, userAgent);
		}
		return null;
	}

	internal static void FreeHead(NativeInterop.SessionListValue* c)
	{
		delete(*(void**)c);
	}

	internal static void FreeNode(NativeInterop.SessionListValue* c, NativeInterop.SessionListNode* node)
	{
		delete(node);
	}

	internal static NativeInterop.SessionListIterator* InitIterator(NativeInterop.SessionListIterator* c, NativeInterop.SessionListNode* node, NativeInterop.SessionListData* list)
	{
		*(NativeInterop.SessionListNode**)c = node;
		return c;
	}

	/// <summary>
	/// Both DestroyElement overloads have empty bodies and release nothing.
	/// </summary>
	internal static void DestroyElement(NativeInterop.SessionListAllocator* c, NativeInterop.SessionListNode** pointer)
	{
	}

	internal static void DestroyElement(NativeInterop.SessionListAllocator* c, LogServer.Session** pointer)
	{
	}

	/// <summary>
	/// Allocates a 20-byte digest buffer, the SHA-1 output size, into the first field. The pointer
	/// is null if malloc fails.
	/// </summary>
	internal static LogServer.SHA1* InitializeSha1(LogServer.SHA1* c)
	{
		*(byte**)c = (byte*)@new(20UL);
		return c;
	}

	internal static void FreeSha1(LogServer.SHA1* c)
	{
		delete(*(void**)c);
	}

	internal static byte* GetSha1Value(LogServer.SHA1* c)
	{
		return *(byte**)c;
	}

	internal static int GetSha1Length(LogServer.SHA1* c)
	{
		return 20;
	}

	/// <summary>
	/// Allocates 32 bytes, the SHA-256 output size, into the first field.
	/// </summary>
	internal static LogServer.SHA256* InitializeSha256(LogServer.SHA256* c)
	{
		*(byte**)c = (byte*)@new(32UL);
		return c;
	}

	internal static void FreeSha256(LogServer.SHA256* c)
	{
		delete(*(void**)c);
	}

	internal static byte* GetSha256Value(LogServer.SHA256* c)
	{
		return *(byte**)c;
	}

	internal static int GetSha256Length(LogServer.SHA256* c)
	{
		return 32;
	}

	/// <summary>
	/// Reinterprets the int as a uint through the pointer cast, so -1 reaches the uint overload as
	/// 4294967295.
	/// </summary>
	internal static void SetReceiveBufferSize(LogServer.Socket* c, int* value)
	{
		SetReceiveBufferSize(c, (uint*)value);
	}

	internal static void SetSendBufferSize(LogServer.Socket* c, int* value)
	{
		SetSendBufferSize(c, (uint*)value);
	}

	/// <summary>
	/// Counterpart to WSAStartup; its return value is dropped.
	/// </summary>
	internal static void CleanupWinsock()
	{
		WSACleanup();
	}

	internal static int GetSize(LogServer.TimeSizes* c)
	{
		return 16;
	}

	internal static uint GetCurrentThreadIdentifier()
	{
		return GetCurrentThreadId();
	}

	/// <summary>
	/// Waits on the current-thread pseudo-handle, which becomes signaled only when the thread ends,
	/// so the wait simply times out after ms milliseconds. Passing uint.MaxValue would never
	/// return.
	/// </summary>
	internal static void SleepCurrentThread(uint ms)
	{
		WaitForSingleObjectEx(GetCurrentThread(), ms, 0);
	}

	/// <summary>
	/// TimeSpan holds one long in its first field, and set, add and subtract work directly on it
	/// without overflow checks.
	/// </summary>
	internal static void SetTimeSpanTicks(LogServer.TimeSpan* c, long ms)
	{
		*(long*)c = ms;
	}

	/// <summary>
	/// Example: a stored 1000 plus 250 leaves 1250.
	/// </summary>
	internal static void AddTimeSpanTicks(LogServer.TimeSpan* c, long value)
	{
		*(long*)c += value;
	}

	/// <summary>
	/// Returns c minus timeSpan; stored values 1500 and 200 give 1300.
	/// </summary>
	internal static long SubtractTimeSpan(LogServer.TimeSpan* c, LogServer.TimeSpan* timeSpan)
	{
		return *(long*)c - *(long*)timeSpan;
	}

	internal static void DestroyRecord(NativeInterop.RecordVector* c)
	{
		ReleaseRecord(c);
	}

	/// <summary>
	/// Like the header map version: the tree's first pointer becomes the iterator's node.
	/// </summary>
	internal static NativeInterop.EntryMapIterator* CopyIterator(NativeInterop.EntryMapTree* c, NativeInterop.EntryMapIterator* result)
	{
		*(void**)result = *(void**)c;
		return result;
	}

	internal static bool IteratorEquals(NativeInterop.EntryMapConstIterator* c, NativeInterop.EntryMapConstIterator* right)
	{
		return *(void**)c == *(void**)right;
	}

	internal static void FreeHead(NativeInterop.EntryMapValue* c)
	{
		delete(*(void**)c);
	}

	internal static NativeInterop.EntryMapNodeIterator* InitIterator(NativeInterop.EntryMapNodeIterator* c, NativeInterop.EntryMapNode* node, NativeInterop.EntryMapData* list)
	{
		*(NativeInterop.EntryMapNode**)c = node;
		return c;
	}

	/// <summary>
	/// Same scheme as AllocateNodes with 72-byte entries. A count of 0 returns null, while a count
	/// above ulong.MaxValue / 72 or a null from malloc aborts the process. Example: 10 entries
	/// request 720 bytes.
	/// </summary>
	internal static NativeInterop.EntryMapNode* AllocateEntries(ulong count, NativeInterop.EntryMapNode* unused)
	{
		if (count == 0UL)
		{
			return null;
		}
		void* entries = count <= ulong.MaxValue / 72UL ? @new(count * 72UL) : null;
		if (entries == null)
		{
			AbortProcess();
			return null;
		}
		return (NativeInterop.EntryMapNode*)entries;
	}

	/// <summary>
	/// Converts text in the system default ANSI code page (code page 0) to UTF-16. The first call
	/// gets the length in characters including the terminator, the byte count doubles it with a
	/// guard that saturates instead of overflowing, and the second call fills the buffer. The
	/// temporary buffer is freed right after AssignCoreString, so it is valid only during that
	/// call.
	/// </summary>
	internal static void SetCoreStringFromSjis(LogServer.CoreString* str, sbyte* sjis)
	{
		int length = MultiByteToWideChar(0u, 0u, sjis, -1, null, 0);
		ulong count = (ulong)length;
		ulong bytes = count <= ulong.MaxValue / 2UL ? count * 2UL : ulong.MaxValue;
		char* unicode = (char*)@new(bytes);
		MultiByteToWideChar(0u, 0u, sjis, -1, unicode, length);
		AssignCoreString(str, unicode);
		delete(unicode);
	}

	/// <summary>
	/// Builds a UTF16LE on the stack with a null buffer, fills it from the UTF-8 text, assigns it
	/// to str, and then frees the buffer.
	/// </summary>
	internal static void SetCoreStringFromUtf8(LogServer.CoreString* str, sbyte* utf8)
	{
		LogServer.UTF16LE unicode;
		*(char**)&unicode = null;
		AssignUtf8ToUtf16(&unicode, utf8);
		AssignCoreString(str, GetUtf16Buffer(&unicode));
		FreeUtf16(&unicode);
	}

	/// <summary>
	/// With a source length of -1 the count includes the terminator, so 1 is subtracted: "abc"
	/// returns 3. A failed conversion returns 0 from the call, so this returns -1.
	/// </summary>
	internal static int ConvertUtf8ToUtf16(char* unicode, int size, sbyte* utf8)
	{
		return MultiByteToWideChar(65001u, 0u, utf8, -1, unicode, size) - 1;
	}

	internal static void FreeHead(NativeInterop.ValidateListValue* c)
	{
		delete(*(void**)c);
	}

	internal static void FreeNode(NativeInterop.ValidateListValue* c, NativeInterop.ValidateListNode* node)
	{
		delete(node);
	}

	internal static void OnWebServerResponse(LogServer.WebServer* c, LogServer.WebServerResponse* response)
	{
	}

	internal static void FreeHead(NativeInterop.ResponseListValue* c)
	{
		delete(*(void**)c);
	}

	internal static void FreeNode(NativeInterop.ResponseListValue* c, NativeInterop.ResponseListNode* node)
	{
		delete(node);
	}

	internal static NativeInterop.ResponseListIterator* InitIterator(NativeInterop.ResponseListIterator* c, NativeInterop.ResponseListNode* node, NativeInterop.ResponseListData* list)
	{
		*(NativeInterop.ResponseListNode**)c = node;
		return c;
	}

	/// <summary>
	/// Receives through the Socket at the start of the WebSocket.
	/// </summary>
	internal static LogServer.ByteBuffer* ReceiveBuffer(LogServer.WebSocket* c, LogServer.ByteBuffer* dataBuffer)
	{
		return ReceiveBuffer((LogServer.Socket*)c, dataBuffer);
	}

	internal static void FreeHead(NativeInterop.WebSocketListValue* c)
	{
		delete(*(void**)c);
	}

	/// <summary>
	/// True while the reason still holds uint.MaxValue, the unset marker, and also for any reason
	/// other than 0 or 1, the process detach and attach codes.
	/// </summary>
	internal static bool IsDllMainReasonUnset()
	{
		if (__native_dllmain_reason == uint.MaxValue)
		{
			return true;
		}
		return __native_dllmain_reason != 1u && __native_dllmain_reason != 0u;
	}

	/// <summary>
	/// Wraps both the original load failure and the failure raised while cleaning up after it.
	/// </summary>
	internal static void ThrowNestedModuleLoadError(Exception innerException, Exception nestedException)
	{
		throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
	}

	internal static void ThrowModuleLoadError(string errorMessage)
	{
		throw new ModuleLoadException(errorMessage);
	}

	internal static void ThrowModuleLoadError(string errorMessage, Exception innerException)
	{
		throw new ModuleLoadException(errorMessage, innerException);
	}

	/// <summary>
	/// Adds handler to the handlers that ModuleUninitializer runs.
	/// </summary>
	internal static void AddUnloadHandler(EventHandler handler)
	{
		ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
	}

	/// <summary>
	/// Does not read cookie. GC.KeepAlive receives a boxed constant, and the result is 0 on every
	/// call.
	/// </summary>
	[SecuritySafeCritical]
	internal static int KeepCookieAlive(void* cookie)
	{
		GC.KeepAlive(int.MaxValue);
		return 0;
	}

	/// <summary>
	/// Startup is needed when per-domain init is required and not yet done, or when default-domain
	/// init is required, not done, and native startup has not begun.
	/// </summary>
	[SecuritySafeCritical]
	internal static bool ShouldRunStartup()
	{
		return NeedsAppDomainInit() && !AppDomainInitialized
			|| NeedsDefaultDomainInit() && !DefaultDomainInitialized && __native_startup_state == __enative_startup_state.__uninitialized;
	}

	internal static bool IsModuleInitialized()
	{
		return ModuleInitialized;
	}

	/// <summary>
	/// The reset methods below each restore one shared field to its starting value: 0, false or
	/// NotStarted.
	/// </summary>
	internal static void ResetUnloadCount()
	{
		UnloadCount = 0;
	}

	internal static void ResetUnloadGuard()
	{
		UnloadGuard = 0;
	}

	internal static void ResetUnloadPending()
	{
		UnloadPending = false;
	}

	internal static void ResetStartupState()
	{
		StartupState = Progress.State.NotStarted;
	}

	internal static void ResetUnloadState()
	{
		UnloadState = Progress.State.NotStarted;
	}

	internal static void ResetInitState()
	{
		InitState = Progress.State.NotStarted;
	}

	internal static void ResetShutdownState()
	{
		ShutdownState = Progress.State.NotStarted;
	}

	/// <summary>
	/// Sets the message before the work, so a throw from InitializeDefaultDomain is reported by
	/// InitializeLanguageSupport as a default appdomain failure.
	/// </summary>
	[SecurityCritical]
	internal static void InitializeAppDomain(LanguageSupport* c)
	{
		SetGcHandleMessage((GcHandleRoot*)c, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		InitializeDefaultDomain();
	}

	/// <summary>
	/// Same pattern: the message names the registration stage, then OnDomainUnload is added as an
	/// unload handler.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void RegisterUnloadEvents(LanguageSupport* c)
	{
		SetGcHandleMessage((GcHandleRoot*)c, "The C++ module failed to load during registration for the unload events.\n");
		AddUnloadHandler(new EventHandler(OnDomainUnload));
	}

	/// <summary>
	/// Shared by OnDomainUnload and FinalizeLanguageSupport, so both paths run the same exit
	/// callback.
	/// </summary>
	[SecurityCritical]
	internal static void RunAppExitCallback()
	{
		_app_exit_callback();
	}

	/// <summary>
	/// Runs the exit callback and clears both init flags. Only the owner of native startup runs
	/// _cexit and resets the native startup state, so that teardown happens once, and
	/// ShouldRunStartup can afterwards report native startup as needed again.
	/// </summary>
	[SecurityCritical]
	internal static int ExitModuleCallback(void* cookie)
	{
		_exit_callback();
		AppDomainInitialized = false;
		if (NativeStartupOwned)
		{
			_cexit();
			__native_startup_state = __enative_startup_state.__uninitialized;
			NativeStartupOwned = false;
		}
		DefaultDomainInitialized = false;
		return 0;
	}

	/// <summary>
	/// Acts only when UnloadCount is nonzero and this call is the first to swap UnloadGuard from 0
	/// to 1. It drops one module reference, runs the app exit callback, and releases the module
	/// only if that reference was the last. Example: with ModuleRefCount at 2, the decrement gives
	/// 1, so the module is kept.
	/// </summary>
	[PrePrepareMethod]
	[SecurityCritical]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal static void OnDomainUnload(object source, EventArgs arguments)
	{
		if (UnloadCount != 0 && Interlocked.Exchange(ref UnloadGuard, 1) == 0)
		{
			bool released = Interlocked.Decrement(ref ModuleRefCount) == 0;
			RunAppExitCallback();
			if (released)
			{
				ReleaseModule();
			}
		}
	}

	/// <summary>
	/// Undo path for a failed load: drops the reference InitializeLanguageSupport took and runs the
	/// same exit steps as OnDomainUnload. Anything thrown here is rethrown as a nested load error
	/// that keeps innerException, the failure that started the cleanup.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal static void FinalizeLanguageSupport(LanguageSupport* c, Exception innerException)
	{
		try
		{
			bool released = Interlocked.Decrement(ref ModuleRefCount) == 0;
			RunAppExitCallback();
			if (released)
			{
				ReleaseModule();
			}
		}
		catch (Exception nestedException)
		{
			ThrowNestedModuleLoadError(innerException, nestedException);
		}
		catch
		{
			ThrowNestedModuleLoadError(innerException, null);
		}
	}

	/// <summary>
	/// Treats c as a GcHandleRoot whose first field stores the handle.
	/// </summary>
	[SecurityCritical]
	internal static LanguageSupport* CreateLanguageSupportHandle(LanguageSupport* c)
	{
		AllocGcHandle((GcHandleRoot*)c);
		return c;
	}

	[SecurityCritical]
	internal static void DisposeLanguageSupportHandle(LanguageSupport* c)
	{
		FreeGcHandle((GcHandleRoot*)c);
	}

	/// <summary>
	/// Loads the module in stages. The GC handle carries a message for the current stage, which
	/// InitializeAppDomain and RegisterUnloadEvents overwrite. The ModuleRefCount increment sits in
	/// the finally of an empty try inside a constrained region, so a thread abort cannot split it
	/// from setting referenced. On failure the reference is dropped only if it was taken, and the
	/// last stage message becomes the ModuleLoadException text.
	/// </summary>
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void InitializeLanguageSupport(LanguageSupport* c)
	{
		bool referenced = false;
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			SetGcHandleMessage((GcHandleRoot*)c, "The C++ module failed to load.\n");
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				Interlocked.Increment(ref ModuleRefCount);
				referenced = true;
			}
			// Whatever message the handle holds when this throws becomes the error text.
			InitializeModule(c);
		}
		catch (Exception exception)
		{
			if (referenced)
			{
				FinalizeLanguageSupport(c, exception);
			}
			ThrowModuleLoadError(GetGcHandleMessage((GcHandleRoot*)c), exception);
		}
		catch
		{
			if (referenced)
			{
				FinalizeLanguageSupport(c, null);
			}
			ThrowModuleLoadError(GetGcHandleMessage((GcHandleRoot*)c), null);
		}
	}

	/// <summary>
	/// Allocates a normal GCHandle with no target and stores its IntPtr form in the first field, so
	/// native memory can reach it. FreeGcHandle has to be called once to release it.
	/// </summary>
	[DebuggerStepThrough]
	[SecuritySafeCritical]
	internal static GcHandleRoot* AllocGcHandle(GcHandleRoot* c)
	{
		IntPtr handle = GCHandle.ToIntPtr(GCHandle.Alloc(null));
		*(void**)c = handle.ToPointer();
		return c;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void FreeGcHandle(GcHandleRoot* c)
	{
		// Rebuilds the GCHandle from the stored pointer, frees it, and then nulls the field.
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(void**)c));
		handle.Free();
		*(void**)c = null;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static GcHandleRoot* SetGcHandleMessage(GcHandleRoot* c, string message)
	{
		// Setting Target keeps the message string alive through the handle.
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(void**)c));
		handle.Target = message;
		return c;
	}

	[SecuritySafeCritical]
	internal static string GetGcHandleMessage(GcHandleRoot* c)
	{
		// Target is cast to string, so this returns null while no message is set, and a non-string
		// target would throw InvalidCastException.
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(void**)c));
		return (string)handle.Target;
	}

	/// <summary>
	/// Returns the GCHandle boxed as a ValueType, or null when no handle pointer is stored.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal static ValueType GetThreadValue()
	{
		if (ThreadValueHandle != null)
		{
			return GCHandle.FromIntPtr(new IntPtr(ThreadValueHandle));
		}
		return null;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void SetThreadValue(object value)
	{
		// Clears the handle pointer, then passes value to StoreThreadValue.
		ThreadValueHandle = null;
		StoreThreadValue(value);
	}

	/// <summary>
	/// Presence is judged by GetThreadLockObject, not by ThreadValueHandle.
	/// </summary>
	[DebuggerStepThrough]
	[SecuritySafeCritical]
	internal static bool HasThreadValue()
	{
		return GetThreadLockObject() != null;
	}

	/// <summary>
	/// On first use it creates a fresh object as the value and resets the depth, so the first call
	/// leaves the depth at 1; nested calls only count up. Example: three calls in a row give 3.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void IncrementThreadDepth()
	{
		if (!HasThreadValue())
		{
			SetThreadValue(new object());
			ThreadCookieDepth = 0;
		}
		ThreadCookieDepth++;
	}

	/// <summary>
	/// Clears the value when the count returns to 0. Example: after two increments, the second
	/// decrement clears it. A decrement with no matching increment leaves the depth at -1 and
	/// clears nothing.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void DecrementThreadDepth()
	{
		ThreadCookieDepth--;
		if (ThreadCookieDepth == 0)
		{
			ClearThreadValue();
		}
	}

	/// <summary>
	/// Enter and Exit both lock on the object returned by GetThreadLockObject, so that object must
	/// stay the same between the two calls.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void EnterThreadLock()
	{
		Monitor.Enter(GetThreadLockObject());
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void ExitThreadLock()
	{
		Monitor.Exit(GetThreadLockObject());
	}

	/// <summary>
	/// Locks only when a value exists and returns whether it did, so a caller knows whether a
	/// matching exit is owed.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal static bool TryEnterThreadLock()
	{
		bool entered = false;
		if (HasThreadValue())
		{
			EnterThreadLock();
			entered = true;
		}
		return entered;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static bool TryExitThreadLock()
	{
		bool exited = false;
		if (HasThreadValue())
		{
			ExitThreadLock();
			exited = true;
		}
		return exited;
	}

	/// <summary>
	/// Counts up, then reports whether a value exists. The _initatexit functions allocate only when
	/// this is true.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal static bool AcquireThreadDepth()
	{
		IncrementThreadDepth();
		return HasThreadValue();
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void ReleaseThreadDepth()
	{
		DecrementThreadDepth();
	}

	/// <summary>
	/// Allocates 256 bytes of unmanaged memory as the module exit table, stores its start encoded,
	/// sets the end equal to the start so the table is empty, and records 32 entries; 256 bytes
	/// over 32 entries leaves 8 bytes each, a pointer in a 64-bit process. Returns 1 after
	/// allocating and 0 when no thread value exists.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal static int _initatexit_m()
	{
		int result = 0;
		if (AcquireThreadDepth())
		{
			IntPtr block = Marshal.AllocHGlobal(256);
			AtExitBegin = EncodePointer(block.ToPointer());
			AtExitEnd = AtExitBegin;
			AtExitListSize = 32UL;
			result = 1;
		}
		return result;
	}

	/// <summary>
	/// Same allocation for the per-domain table, stored in the fields declared at the top. Unlike
	/// _initatexit_m, it returns 1 even when nothing was allocated.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal static int _initatexit_app_domain()
	{
		if (AcquireThreadDepth())
		{
			IntPtr block = Marshal.AllocHGlobal(256);
			__onexitbegin_app_domain = EncodePointer(block.ToPointer());
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32UL;
		}
		return 1;
	}

	/// <summary>
	/// Resolves through the type ThisModule, so the handle is that of the module defining
	/// ThisModule.
	/// </summary>
	[DebuggerStepThrough]
	internal static ModuleHandle GetThisModuleHandle()
	{
		return typeof(ThisModule).Module.ModuleHandle;
	}

	/// <summary>
	/// Does not call the incoming function pointer. Its value is narrowed to an int metadata token,
	/// resolved against this module, and the method's native entry point is returned. Example: a
	/// value of 0x06000012 resolves method definition row 0x12.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal static delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
	{
		ModuleHandle module = GetThisModuleHandle();
		RuntimeMethodHandle method = module.ResolveMethodHandle((int)(nint)methodToken);
		IntPtr pointer = method.GetFunctionPointer();
		return (delegate*<void*>)pointer.ToPointer();
	}
}

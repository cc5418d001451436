using System;
using System.Runtime.InteropServices;
using NativeModule;

internal unsafe partial class Module1
{
	/// <summary>
	/// The log service listens on this port of the loopback address.
	/// </summary>
	internal const ushort SequenceLogServicePort = 59106;

	internal static LogServer.SequenceLogClient* SequenceLogClientInstance;

	internal static bool SequenceLogClientCreated;

	/// <summary>
	/// The 104-byte client holds its socket at 0 (~0 while closed), its mutex at 8 and the last
	/// sequence number given out at 16.
	/// </summary>
	internal static LogServer.SequenceLogClient* InitializeSequenceLogClient(LogServer.SequenceLogClient* c)
	{
		*(ulong*)c = ulong.MaxValue;
		*(void**)((byte*)c + 8) = CreateMutexW(null, 0, null);
		*(uint*)((byte*)c + 16) = 0u;
		return c;
	}

	/// <summary>
	/// Connects to the log service over TCP. When the service is not there the socket stays
	/// closed, and the items sent later are dropped.
	/// </summary>
	internal static void StartSequenceLogClient(LogServer.SequenceLogClient* c)
	{
		if (c == null)
		{
			return;
		}
		WSAData data;
		WSAStartup(514, &data);
		// AF_INET, SOCK_STREAM and IPPROTO_TCP.
		ulong s = socket(2, 1, 6);
		if (s == ulong.MaxValue)
		{
			return;
		}
		// sockaddr_in: the family at 0, the port at 2 and the address at 4, both in network order.
		sockaddr address;
		*(ulong*)((byte*)&address + 8) = 0UL;
		*(ushort*)&address = 2;
		*(ushort*)((byte*)&address + 2) = htons(SequenceLogServicePort);
		IntPtr host = Marshal.StringToHGlobalAnsi("127.0.0.1");
		*(uint*)((byte*)&address + 4) = inet_addr((sbyte*)host);
		Marshal.FreeHGlobal(host);
		if (connect(s, &address, 16) != 0)
		{
			closesocket(s);
			return;
		}
		*(ulong*)c = s;
	}

	/// <summary>
	/// Closes the socket, ends Winsock and closes the mutex, then frees the client, so a step-in
	/// after this sends nothing.
	/// </summary>
	internal static void ReleaseSequenceLogClient()
	{
		LogServer.SequenceLogClient* c = SequenceLogClientInstance;
		if (c != null)
		{
			SequenceLogClientInstance = null;
			if (*(ulong*)c != ulong.MaxValue)
			{
				closesocket(*(ulong*)c);
			}
			CleanupWinsock();
			CloseMutex((LogServer.Mutex*)((byte*)c + 8));
			delete(c);
		}
	}

	/// <summary>
	/// The 32-byte item holds its kind at 0 (1 for a step-in, 2 for a step-out), the sequence
	/// number at 4, the thread id at 8 and, for a step-in, the class and function names at 16 and
	/// 24. It is null when there is no client.
	/// </summary>
	internal static LogServer.SequenceLogItem* GetSequenceLogItem(LogServer.SequenceLogClient* client)
	{
		return client != null ? (LogServer.SequenceLogItem*)@new(32UL) : null;
	}

	internal static void InitializeSequenceLogItem(LogServer.SequenceLogItem* item, int kind, uint seq)
	{
		*(int*)item = kind;
		*(uint*)((byte*)item + 4) = seq;
		*(uint*)((byte*)item + 8) = GetCurrentThreadIdentifier();
	}

	internal static void InitializeStepInItem(LogServer.SequenceLogItem* item, uint seq, sbyte* className, sbyte* funcName)
	{
		InitializeSequenceLogItem(item, 1, seq);
		*(sbyte**)((byte*)item + 16) = className;
		*(sbyte**)((byte*)item + 24) = funcName;
	}

	internal static void ExitSequenceLog(LogServer.SequenceLog* c)
	{
		LogServer.SequenceLogItem* item = GetSequenceLogItem(SequenceLogClientInstance);
		if (item != null)
		{
			InitializeSequenceLogItem(item, 2, *(uint*)c);
			SendSequenceLogItem(SequenceLogClientInstance, item, null);
		}
	}

	/// <summary>
	/// Under the client's mutex, a step-in (seq given) takes the next sequence number, which is
	/// written to seq and to the item. The item goes out as one UTF-8 line and is freed.
	/// </summary>
	internal static void SendSequenceLogItem(LogServer.SequenceLogClient* c, LogServer.SequenceLogItem* item, uint* seq)
	{
		LogServer.ScopedLock scope;
		LockScope(&scope, (LogServer.Mutex*)((byte*)c + 8), true);
		try
		{
			if (seq != null)
			{
				*seq = ++*(uint*)((byte*)c + 16);
				*(uint*)((byte*)item + 4) = *seq;
			}
			LogServer.CoreString text;
			CopyCoreString(&text, null);
			fixed (char* unicode = (*(int*)item == 1 ? "IN\t" : "OUT\t") + *(uint*)((byte*)item + 4) + "\t" + *(uint*)((byte*)item + 8))
			{
				AssignCoreString(&text, unicode);
			}
			if (*(int*)item == 1)
			{
				AppendSequenceLogField(&text, *(sbyte**)((byte*)item + 16));
				AppendSequenceLogField(&text, *(sbyte**)((byte*)item + 24));
			}
			sbyte newline = 10;
			AppendCoreString(&text, &newline, 1);
			if (*(ulong*)c != ulong.MaxValue)
			{
				send(*(ulong*)c, *(sbyte**)&text, *(int*)((byte*)&text + 12), 0);
			}
			delete(*(void**)&text);
		}
		finally
		{
			ReleaseMutexLock(*(LogServer.Mutex**)&scope);
			UnlockScope(&scope);
			delete(item);
		}
	}

	/// <summary>
	/// Appends a tab and the 0-terminated UTF-8 text as it is.
	/// </summary>
	internal static void AppendSequenceLogField(LogServer.CoreString* text, sbyte* field)
	{
		sbyte tab = 9;
		AppendCoreString(text, &tab, 1);
		// strchr with 0 finds the terminator, so the difference is the length in bytes.
		AppendCoreString(text, field, (int)(strchr(field, 0) - field));
	}

	/// <summary>
	/// JNI_VERSION_1_6 is the JNI version that the module needs.
	/// </summary>
	internal static int slog_JNI_OnLoad(JavaVM_* vm, void* reserved)
	{
		return 0x00010006;
	}
}

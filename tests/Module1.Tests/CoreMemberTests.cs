/*
 * Calls Module1's native helpers directly through pointers and checks the bytes they leave behind.
 * Text builds a 16-byte CoreString header in unmanaged memory. Read decodes the length bytes from
 * the pointer at 0, so it also reads a ByteBuffer, a Buffer or a session's string fields, since
 * they share that layout.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Xunit;

public unsafe class CoreMemberTests
{
	/// <summary>
	/// A new 16-byte string header holding the UTF-8 form of text.
	/// </summary>
	private static LogServer.CoreString* Text(string text)
	{
		// AllocHGlobal leaves the bytes uninitialized. CopyCoreString with null nulls the pointer
		// and zeroes capacity and length with one 8-byte write, so the first ReserveCoreString
		// sees capacity 0 and allocates a block.
		LogServer.CoreString* c = (LogServer.CoreString*)Marshal.AllocHGlobal(16);
		Module1.CopyCoreString(c, null);
		fixed (char* unicode = text)
		{
			// For "..block" the measured size is 8 bytes with the terminator, so the capacity
			// becomes 8 and the length 7.
			Module1.AssignCoreString(c, unicode);
		}
		return c;
	}

	private static string Read(void* c)
	{
		// A length of 0 returns "" without reading the data pointer, which stays null for a string
		// copied from null, such as a session's missing ip.
		return *(int*)((byte*)c + 12) == 0 ? "" : Encoding.UTF8.GetString(*(byte**)c, *(int*)((byte*)c + 12));
	}

	[Fact]
	public void Utf8AndShiftJisTextConvert()
	{
		LogServer.UTF16LE unicode;
		*(char**)&unicode = null;
		// The trailing \0 is the terminator the conversion reads up to. The expected text does not
		// include it.
		fixed (byte* utf8 = Encoding.UTF8.GetBytes("a\u00e9\u65e5\0"))
		{
			Module1.AssignUtf8ToUtf16(&unicode, (sbyte*)utf8);
		}
		Assert.Equal("a\u00e9\u65e5", new string(Module1.GetUtf16Buffer(&unicode)));

		// The 31-byte text comes first, so the shorter result that follows must end with its own
		// terminator inside a block that held more.
		LogServer.CoreString* str = Text("a longer text than the next one");
		fixed (byte* sjis = new byte[] { 0x93, 0xFA, 0x96, 0x7B, 0x41, 0 })
		{
			Module1.SetCoreStringFromSjis(str, (sbyte*)sjis);
		}
		Assert.Equal("\u65e5\u672cA", Read(str));
		// The expected text is 3 + 3 + 1 = 7 UTF-8 bytes, so index 7 must hold the 0 byte and not
		// a leftover byte of the longer text.
		Assert.Equal(0, (*(sbyte**)str)[7]);
		fixed (byte* utf8 = Encoding.UTF8.GetBytes("\u00e9t\u00e9\0"))
		{
			Module1.SetCoreStringFromUtf8(str, (sbyte*)utf8);
		}
		Assert.Equal("\u00e9t\u00e9", Read(str));
		// A byte that is not UTF-8 becomes the replacement character, as Windows converts it.
		fixed (byte* latin1 = new byte[] { 0x63, 0x61, 0x66, 0xE9, 0 })
		{
			Module1.SetCoreStringFromUtf8(str, (sbyte*)latin1);
		}
		Assert.Equal("caf\ufffd", Read(str));

		// The lead bytes of a 1-, 2-, 3- and 4-byte character, and a stray continuation byte.
		fixed (byte* text = Encoding.UTF8.GetBytes("a\u00e9\u65e5\U0001F600"))
		{
			// The 1-, 2-, 3- and 4-byte characters start at offsets 0, 1, 3 and 6. Offset 2 is the
			// second byte of the 2-byte character.
			Assert.Equal(1, Module1.GetUtf8SequenceLength((sbyte*)text));
			Assert.Equal(2, Module1.GetUtf8SequenceLength((sbyte*)text + 1));
			Assert.Equal(3, Module1.GetUtf8SequenceLength((sbyte*)text + 3));
			Assert.Equal(4, Module1.GetUtf8SequenceLength((sbyte*)text + 6));
			Assert.Equal(1, Module1.GetUtf8SequenceLength((sbyte*)text + 2));
		}
	}

	[Fact]
	public void DateTimePacksIntoOneValue()
	{
		LogServer.DateTime dateTime;
		LogServer.DateTime* c = Module1.ClearDateTime(&dateTime);
		Module1.SetYear(c, 2024u);
		Module1.SetMonth(c, 3u);
		Module1.SetDay(c, 5u);
		Module1.SetHour(c, 13u);
		Module1.SetMinute(c, 45u);
		Module1.SetSecond(c, 30u);
		Module1.SetMilliseconds(c, 999u);
		// The low 16 bits hold 999 as 0x03E7. The bytes above them hold 30, 45, 13 and 5 as 0x1E,
		// 0x2D, 0x0D and 0x05.
		Assert.Equal(0x7C03050D2D1E03E7UL, Module1.GetRawDateTime(c));
		Assert.Equal(999u, Module1.GetMilliseconds(c));
		Module1.SetDay(c, 28u);
		// Setting day 28 changes only the day byte, from 0x05 to 0x1C.
		Assert.Equal(0x7C031C0D2D1E03E7UL, Module1.GetRawDateTime(c));
	}

	/// <summary>
	/// Waits 50 ms for the mutex on another thread, and releases it there when it was taken.
	/// </summary>
	private static uint WaitElsewhere(void* handle)
	{
		uint result = 0u;
		// The wait runs on a new thread because a Win32 mutex already owned by the waiting thread
		// is granted to it again at once. A result of 0 means the mutex was taken, and it is
		// released so it is free again.
		Thread thread = new Thread(() =>
		{
			result = Module1.WaitForSingleObjectEx(handle, 50u, 0);
			if (result == 0u)
			{
				Module1.ReleaseMutex(handle);
			}
		});
		thread.Start();
		thread.Join();
		return result;
	}

	[Fact]
	public void MutexIsHeldUntilReleasedAndSleepWaits()
	{
		LogServer.Mutex mutex;
		*(void**)&mutex = Module1.CreateMutexW(null, 0, null);
		void* handle = *(void**)&mutex;
		LogServer.ScopedLock scope;
		Module1.LockScope(&scope, &mutex, true);
		// 0x102 is WAIT_TIMEOUT: while the scope holds the mutex, another thread cannot take it
		// within 50 ms.
		Assert.Equal(0x102u, WaitElsewhere(handle));
		Module1.UnlockScope(&scope);
		// After UnlockScope the mutex is still expected to be held. Only ReleaseMutexLock frees it
		// for the next wait.
		Assert.Equal(0x102u, WaitElsewhere(handle));
		Module1.ReleaseMutexLock(&mutex);
		Assert.Equal(0u, WaitElsewhere(handle));
		DateTime start = DateTime.UtcNow;
		Module1.SleepCurrentThread(100u);
		// Allows 10 ms less than the 100 ms asked for, to absorb clock resolution.
		Assert.True(DateTime.UtcNow - start >= TimeSpan.FromMilliseconds(90));
		Module1.CloseMutex(&mutex);
	}

	[Fact]
	public void FileBlockIsWrittenAndReadBack()
	{
		string path = Path.Combine(Path.GetTempPath(), "module1-block.bin");
		LogServer.Buffer* data = (LogServer.Buffer*)Text("..block");
		LogServer.File file;
		fixed (char* name = path)
		{
			// GENERIC_WRITE with CREATE_ALWAYS, then GENERIC_READ with OPEN_EXISTING.
			*(void**)&file = Module1.CreateFileW(name, 0x40000000u, 0u, null, 2u, 0u, null);
			// Position 2 and count 5 write only "block" and skip the two dots.
			Module1.WriteFileBlock(&file, data, 2L, 5L);
			Module1.CloseHandle(*(void**)&file);
			*(void**)&file = Module1.CreateFileW(name, 0x80000000u, 0u, null, 3u, 0u, null);
		}
		LogServer.Buffer* read = (LogServer.Buffer*)Text("0123456789");
		// Ten bytes are asked for but the file holds 5, so 5 come back into the start of the
		// buffer. Its length stays 10, which gives "block" followed by "56789".
		Assert.Equal(5L, Module1.ReadFileBlock(&file, read, 10L));
		Module1.CloseHandle(*(void**)&file);
		Assert.Equal("block56789", Read(read));
		File.Delete(path);
	}

	[Fact]
	public void HtmlTextIsAppendedFromThePosition()
	{
		LogServer.HtmlGenerator* generator = (LogServer.HtmlGenerator*)Text("<div>");
		LogServer.CoreString* html = Text("<p>hello</p>");
		// From position 3 of the 12-byte html, the 9 bytes "hello</p>" are appended to "<div>",
		// and the returned position is the html length, 12.
		Assert.Equal(12, Module1.ParseHtml(generator, html, 3));
		Assert.Equal("<div>hello</p>", Read(Module1.GetHtmlText(generator)));
	}

	[Fact]
	public void HeaderMapOrdersStringsByBytesThenLength()
	{
		Func<string, string, bool> less = (left, right) => Module1.CompareStrings(null, (LogServer.String*)Text(left), (LogServer.String*)Text(right));
		// On a shared prefix the shorter string comes first, and equal strings are not less than
		// each other.
		Assert.True(less("Accept", "Accept-Language"));
		Assert.False(less("Accept-Language", "Accept"));
		Assert.False(less("Host", "Host"));
		// strncmp orders bytes as unsigned, so 0xC3, the first UTF-8 byte of é, sorts after "Z",
		// 0x5A.
		Assert.True(less("Zoo", "\u00e9"));
		// The first differing byte decides before the lengths do, so "b" comes after "abc".
		Assert.False(less("b", "abc"));
		// With an empty side the common length is 0, strncmp is skipped and the lengths alone
		// decide.
		Assert.True(less("", "a"));
	}

	[Fact]
	public void NodeAndEntryAllocationGivesNullForZero()
	{
		// A count of 0 is expected to give null rather than a block, for nodes and entries alike.
		Assert.True(Module1.AllocateNodes(0UL, null) == null);
		Assert.True(Module1.AllocateEntries(0UL, null) == null);
		NativeInterop.HeaderMapNode* nodes = Module1.AllocateNodes(2UL, null);
		Assert.True(nodes != null);
		Module1.delete(nodes);
	}

	[Fact]
	public void SocketReceivesIntoBufferAndTakesBufferSizes()
	{
		// Port 0 lets the system choose a free port, which is read back through LocalEndpoint.
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		using (TcpClient peer = new TcpClient())
		{
			peer.Connect((IPEndPoint)listener.LocalEndpoint);
			using (Socket accepted = listener.AcceptSocket())
			{
				LogServer.Socket socket;
				*(ulong*)&socket = (ulong)accepted.Handle.ToInt64();
				// The block of 11 bytes (ten digits and the terminator) is recv's limit, so the 5
				// bytes of "hello" fit and set the length to 5.
				LogServer.ByteBuffer* buffer = (LogServer.ByteBuffer*)Text("0123456789");
				peer.GetStream().Write(Encoding.ASCII.GetBytes("hello"), 0, 5);
				Assert.True(Module1.ReceiveBuffer((LogServer.WebSocket*)&socket, buffer) == buffer);
				Assert.Equal("hello", Read(buffer));
				peer.Close();
				Module1.ReceiveBuffer(&socket, buffer);
				Assert.Equal(0, *(int*)((byte*)buffer + 12));

				int receive = 40000;
				int send = 50000;
				Module1.SetReceiveBufferSize(&socket, &receive);
				Module1.SetSendBufferSize(&socket, &send);
				// Linux keeps twice the size that is asked for.
				Assert.Equal(80000, accepted.ReceiveBufferSize);
				Assert.Equal(100000, accepted.SendBufferSize);
			}
		}
		listener.Stop();
	}

	[Fact]
	public void SessionsCopyTheirStringsAndNeedTheirArguments()
	{
		LogServer.CoreString* agent = Text("curl/8");
		LogServer.CoreString* ip = Text("::1");
		// No id is given, so a fresh 32-digit hexadecimal id is made. No ip is given, so the field
		// at 24 is an empty copy.
		byte* byUser = (byte*)Module1.CreateSessionByUser(7, agent);
		Assert.Matches("^[0-9a-f]{32}$", Read(byUser));
		Assert.Equal(7, *(int*)(byUser + 16));
		Assert.Equal("", Read(byUser + 24));
		Assert.Equal("curl/8", Read(byUser + 40));
		// The agent is copied, so the session's data pointer differs from the argument's.
		Assert.True(*(sbyte**)(byUser + 40) != *(sbyte**)agent);
		// Two sessions made with the same arguments get different random ids.
		Assert.NotEqual(Read(byUser), Read(Module1.CreateSessionByUser(7, agent)));

		byte* byIp = (byte*)Module1.CreateSessionByIp(8, ip);
		Assert.Equal("::1", Read(byIp + 24));
		Assert.Equal("", Read(byIp + 40));

		byte* session = (byte*)Module1.CreateSession(Text("given-id"), ip, agent);
		Assert.Equal("given-id", Read(session));
		// CreateSession takes no user, and its user id is expected to be -1.
		Assert.Equal(-1, *(int*)(session + 16));

		// A user id of -1, a null ip, or a null id with a null agent is each expected to give no
		// session.
		Assert.True(Module1.CreateSessionByUser(-1, agent) == null);
		Assert.True(Module1.CreateSessionByIp(8, null) == null);
		Assert.True(Module1.CreateSession(null, ip, null) == null);
	}
}

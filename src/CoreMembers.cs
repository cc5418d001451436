using System;

internal unsafe partial class Module1
{
	/// <summary>
	/// The string becomes the UTF-8 form of the 0-terminated UTF-16 text. The measured size counts
	/// the terminator, which stays after the length.
	/// </summary>
	internal static void AssignCoreString(LogServer.CoreString* c, char* unicode)
	{
		int size = WideCharToMultiByte(65001u, 0u, unicode, -1, null, 0, null, null);
		*(int*)((byte*)c + 12) = 0;
		ReserveCoreString(c, size);
		WideCharToMultiByte(65001u, 0u, unicode, -1, *(sbyte**)c, size, null, null);
		*(int*)((byte*)c + 12) = size - 1;
	}

	/// <summary>
	/// Grows the block to at least size bytes when the capacity is short, keeping the bytes in use.
	/// </summary>
	internal static void ReserveCoreString(LogServer.CoreString* c, int size)
	{
		if (size > *(int*)((byte*)c + 8))
		{
			void* data = @new((ulong)size);
			if (*(void**)c != null)
			{
				memmove(data, *(void**)c, (ulong)*(int*)((byte*)c + 12));
				delete(*(void**)c);
			}
			*(void**)c = data;
			*(int*)((byte*)c + 8) = size;
		}
	}

	/// <summary>
	/// Appends count bytes of text and keeps the 0 byte after the new length.
	/// </summary>
	internal static void AppendCoreString(LogServer.CoreString* c, sbyte* text, int count)
	{
		int length = *(int*)((byte*)c + 12);
		ReserveCoreString(c, length + count + 1);
		memmove(*(sbyte**)c + length, text, (ulong)count);
		*(*(sbyte**)c + length + count) = 0;
		*(int*)((byte*)c + 12) = length + count;
	}

	/// <summary>
	/// Frees the old buffer and makes room for length characters and the terminator.
	/// </summary>
	internal static void ReserveUtf16(LogServer.UTF16LE* c, int length)
	{
		delete(*(void**)c);
		*(char**)c = (char*)@new((ulong)(length + 1) * 2UL);
	}

	internal static long ReadFileBlock(LogServer.File* c, LogServer.Buffer* buffer, long position, long count)
	{
		uint read = 0u;
		ReadFile(*(void**)c, *(byte**)buffer + position, (uint)count, &read, null);
		return read;
	}

	internal static void WriteFileBlock(LogServer.File* c, LogServer.Buffer* buffer, long position, long count)
	{
		uint written = 0u;
		WriteFile(*(void**)c, *(byte**)buffer + position, (uint)count, &written, null);
	}

	internal static void DestroyFileInfoData(LogServer.FileInfo.Data* c)
	{
		delete(*(void**)((byte*)c + 16));
		delete(*(void**)((byte*)c + 296));
	}

	/// <summary>
	/// Appends the text of readHtml from pos to its end, and returns the position after the last
	/// character read. Nothing sets variables, so nothing is substituted.
	/// </summary>
	internal static int ParseHtml(LogServer.HtmlGenerator* c, LogServer.CoreString* readHtml, int pos, int depth)
	{
		int length = *(int*)((byte*)readHtml + 12);
		AppendCoreString(GetHtmlText(c), *(sbyte**)readHtml + pos, length - pos);
		return length;
	}

	/// <summary>
	/// Ordinal byte order. On a common prefix the shorter string comes first.
	/// </summary>
	internal static bool IsStringLess(LogServer.String* left, LogServer.String* right)
	{
		int leftLength = *(int*)((byte*)left + 12);
		int rightLength = *(int*)((byte*)right + 12);
		int common = Math.Min(leftLength, rightLength);
		int order = common != 0 ? strncmp(*(sbyte**)left, *(sbyte**)right, (ulong)common) : 0;
		return order < 0 || order == 0 && leftLength < rightLength;
	}

	/// <summary>
	/// The vector holds three pointers into one block of storage: its first element, the end of its
	/// elements and the end of the block.
	/// </summary>
	internal static void ReleaseRecord(NativeInterop.RecordVector* c)
	{
		delete(*(void**)c);
		*(void**)c = null;
		*(void**)((byte*)c + 8) = null;
		*(void**)((byte*)c + 16) = null;
	}

	/// <summary>
	/// The exception owns nothing else, so only its own block is freed.
	/// </summary>
	internal static void DeleteException(LogServer.Exception* c, bool free)
	{
		if (free)
		{
			delete(c);
		}
	}

	internal static void DestroyByteBuffer(LogServer.ByteBuffer* c)
	{
		delete(*(void**)c);
		*(void**)c = null;
		*(ulong*)((byte*)c + 8) = 0UL;
	}

	internal static void DestroyWebSocket(LogServer.WebSocket* c)
	{
		if (*(ulong*)c != ulong.MaxValue)
		{
			closesocket(*(ulong*)c);
			*(ulong*)c = ulong.MaxValue;
		}
	}

	/// <summary>
	/// Receives up to the buffer's capacity. The length is the count received, 0 when the peer
	/// closed.
	/// </summary>
	internal static LogServer.ByteBuffer* ReceiveBuffer(LogServer.Socket* c, LogServer.ByteBuffer* dataBuffer)
	{
		*(int*)((byte*)dataBuffer + 12) = recv(*(ulong*)c, *(sbyte**)dataBuffer, *(int*)((byte*)dataBuffer + 8), 0);
		return dataBuffer;
	}

	/// <summary>
	/// SOL_SOCKET and SO_RCVBUF: the receive buffer size.
	/// </summary>
	internal static void SetReceiveBufferSize(LogServer.Socket* c, uint* value)
	{
		setsockopt(*(ulong*)c, 0xFFFF, 0x1002, (sbyte*)value, 4);
	}

	/// <summary>
	/// SOL_SOCKET and SO_SNDBUF: the send buffer size.
	/// </summary>
	internal static void SetSendBufferSize(LogServer.Socket* c, uint* value)
	{
		setsockopt(*(ulong*)c, 0xFFFF, 0x1001, (sbyte*)value, 4);
	}

	/// <summary>
	/// The 56-byte session holds the id string at 0, the user id at 16, the ip string at 24 and
	/// the user agent string at 40, each a copy (empty for null). A null id gives a new one of 32
	/// hexadecimal digits.
	/// </summary>
	internal static LogServer.Session* CreateSessionCore(LogServer.CoreString* id, int userId, LogServer.CoreString* ip, LogServer.CoreString* userAgent)
	{
		byte* session = (byte*)@new(56UL);
		CopyCoreString((LogServer.CoreString*)session, id);
		*(int*)(session + 16) = userId;
		CopyCoreString((LogServer.CoreString*)(session + 24), ip);
		CopyCoreString((LogServer.CoreString*)(session + 40), userAgent);
		if (id == null)
		{
			sbyte* digits = stackalloc sbyte[32];
			for (int i = 0; i < 32; i++)
			{
				digits[i] = (sbyte)"0123456789abcdef"[rand() & 15];
			}
			AppendCoreString((LogServer.CoreString*)session, digits, 32);
		}
		return (LogServer.Session*)session;
	}

	internal static void CopyCoreString(LogServer.CoreString* c, LogServer.CoreString* source)
	{
		*(void**)c = null;
		*(ulong*)((byte*)c + 8) = 0UL;
		if (source != null)
		{
			AppendCoreString(c, *(sbyte**)source, *(int*)((byte*)source + 12));
		}
	}
}

/*
 * Declares empty value types for the native log server's data, which Module1 reaches only through
 * pointers and byte offsets. Where StructLayout gives a Size, that many bytes are reserved, so a
 * local of the type or a step of its pointer matches the native layout. Types without a size carry
 * no fields and are used through pointers. The LogServer types name the server's objects, and the
 * NativeInterop types name parts of its containers.
 */
using System.Runtime.InteropServices;

namespace LogServer
{
	/// <summary>
	/// ReadFileBlock and WriteFileBlock take the byte pointer at offset 0 and add the position to
	/// it. A CoreString, which has the same pointer at 0, can be passed here.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 16)]
	internal struct Buffer
	{
	}

	/// <summary>
	/// Laid out like CoreString, with the data pointer at 0. ReceiveBuffer passes the capacity int
	/// at 8 to recv as its limit and stores recv's result in the length int at 12.
	/// DestroyByteBuffer zeroes both ints with one 8-byte write.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 16)]
	internal struct ByteBuffer
	{
	}

	/// <summary>
	/// Holds the data pointer at 0, the capacity at 8 and the length at 12. The byte after the
	/// length is kept 0, so once a block exists its capacity is at least the length plus 1. An
	/// all-null, all-zero header counts as an empty string.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 16)]
	internal struct CoreString
	{
	}

	/// <summary>
	/// The tests set its date and time fields one at a time and read all eight bytes back as one
	/// packed value.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct DateTime
	{
	}

	internal struct Exception
	{
	}

	/// <summary>
	/// Holds at 0 the Win32 file handle that ReadFile and WriteFile receive.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct File
	{
	}

	internal struct FileFindListener
	{
	}

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct FileInfo
	{
		/// <summary>
		/// Owns the two blocks pointed to at offsets 16 and 296, which DestroyFileInfoData frees.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Size = 576)]
		internal struct Data
		{
		}
	}

	internal struct FileSystemLimits
	{
	}

	internal struct HtmlGenerator
	{
	}

	internal struct HttpRequest
	{
	}

	internal struct HttpRequestListener
	{
	}

	/// <summary>
	/// Holds at 0 the handle from CreateMutexW. The sequence-log client keeps one of these at its
	/// offset 8.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct Mutex
	{
	}

	internal struct NameLimits
	{
	}

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct Process
	{
	}

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct SHA1
	{
	}

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct SHA256
	{
	}

	/// <summary>
	/// Holds the Mutex pointer at 0, which SendSequenceLogItem reads back to release the lock
	/// before UnlockScope.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct ScopedLock
	{
	}

	/// <summary>
	/// Holds the uint sequence number that the step-out item carries and that the example prints on
	/// entry and exit.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct SequenceLog
	{
	}

	internal struct SequenceLogByteBuffer
	{
	}

	[StructLayout(LayoutKind.Sequential, Size = 104)]
	internal struct SequenceLogClient
	{
	}

	[StructLayout(LayoutKind.Sequential, Size = 32)]
	internal struct SequenceLogItem
	{
	}

	[StructLayout(LayoutKind.Sequential, Size = 56)]
	internal struct Session
	{
	}

	/// <summary>
	/// Holds the SOCKET value at 0. All bits set (~0) means no socket, and DestroyWebSocket and the
	/// client test for that value.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct Socket
	{
	}

	internal struct SocketSizes
	{
	}

	/// <summary>
	/// Read like CoreString: IsStringLess takes the byte pointer at 0 and the length at 12.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 16)]
	internal struct String
	{
	}

	internal struct Thread
	{
	}

	internal struct ThreadListener
	{
	}

	internal struct TimeSizes
	{
	}

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct TimeSpan
	{
	}

	/// <summary>
	/// Holds a char pointer at 0 to a block of length + 1 chars, which ReserveUtf16 replaces as a
	/// whole.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct UTF16LE
	{
	}

	internal struct Variant
	{
	}

	internal struct WebServer
	{
	}

	internal struct WebServerResponse
	{
	}

	internal struct WebSocket
	{
	}

	internal struct WebSocketClient
	{
	}

	internal struct WebSocketListener
	{
	}

	internal struct WebSocketSizes
	{
	}
}

namespace NativeInterop
{
	internal struct CookieListData
	{
	}

	internal struct CookieListIterator
	{
	}

	internal struct CookieListNode
	{
	}

	internal struct CookieListValue
	{
	}

	internal struct EntryMapConstIterator
	{
	}

	internal struct EntryMapData
	{
	}

	internal struct EntryMapIterator
	{
	}

	internal struct EntryMapNode
	{
	}

	internal struct EntryMapNodeIterator
	{
	}

	internal struct EntryMapTree
	{
	}

	internal struct EntryMapValue
	{
	}

	internal struct FileListValue
	{
	}

	internal struct HandleListNode
	{
	}

	internal struct HandleListValue
	{
	}

	internal struct HeaderMapConstIterator
	{
	}

	internal struct HeaderMapData
	{
	}

	internal struct HeaderMapIterator
	{
	}

	internal struct HeaderMapLess
	{
	}

	internal struct HeaderMapNode
	{
	}

	internal struct HeaderMapNodeIterator
	{
	}

	internal struct HeaderMapNodeValue
	{
	}

	internal struct HeaderMapTree
	{
	}

	internal struct HeaderMapValue
	{
	}

	internal struct NameListData
	{
	}

	internal struct NameListIterator
	{
	}

	internal struct NameListNode
	{
	}

	internal struct NameListValue
	{
	}

	[StructLayout(LayoutKind.Sequential, Size = 24)]
	internal struct RecordVector
	{
	}

	internal struct ResponseListData
	{
	}

	internal struct ResponseListIterator
	{
	}

	internal struct ResponseListNode
	{
	}

	internal struct ResponseListValue
	{
	}

	internal struct SequenceLogListNode
	{
	}

	internal struct SequenceLogListValue
	{
	}

	internal struct SessionListAllocator
	{
	}

	internal struct SessionListData
	{
	}

	internal struct SessionListIterator
	{
	}

	internal struct SessionListNode
	{
	}

	internal struct SessionListValue
	{
	}

	internal struct ValidateListNode
	{
	}

	internal struct ValidateListValue
	{
	}

	internal struct VariableListNode
	{
	}

	internal struct VariableListValue
	{
	}

	internal struct WebSocketListValue
	{
	}

	internal struct _Container_base0
	{
	}
}

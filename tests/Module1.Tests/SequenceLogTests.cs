/*
 * Tests that each step-in and step-out sends one tab-separated line over TCP to a loopback
 * listener on the service port. The lines arrive in call order and carry the nesting depth and the
 * thread identifier. Receive gets a fresh client to connect to a test listener and collects what
 * it sends. The last test checks that steps still work when nothing is listening.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;

public unsafe class SequenceLogTests
{
	/// <summary>
	/// Starts a listener on the client's port and a new client, as the first step-in of a process
	/// does, runs the steps, then releases the client and gives the lines that the listener got.
	/// </summary>
	internal static string[] Receive(Action steps)
	{
		// The listener must be listening before the steps run, because the first step-in connects.
		// AcceptTcpClient then takes that connection from the backlog.
		TcpListener listener = new TcpListener(IPAddress.Loopback, Module1.SequenceLogServicePort);
		listener.Start();
		try
		{
			// Releasing any earlier client and clearing the created flag makes the next step-in
			// build a new client aimed at this listener.
			Module1.ReleaseSequenceLogClient();
			Module1.SequenceLogClientCreated = false;
			steps();
			// ReadToEnd returns only at end of stream, so the client is released before reading.
			Module1.ReleaseSequenceLogClient();
			using (TcpClient client = listener.AcceptTcpClient())
			{
				string text = new StreamReader(client.GetStream(), Encoding.UTF8).ReadToEnd();
				// RemoveEmptyEntries drops the empty piece after the final newline, so "A\nB\n"
				// gives two lines.
				return text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
			}
		}
		finally
		{
			listener.Stop();
		}
	}

	private static void* StepIn(string className, string funcName)
	{
		// Each name goes in as a null-terminated ANSI copy in unmanaged memory, the form
		// _slog_stepIn takes.
		return Module1._slog_stepIn((sbyte*)Marshal.StringToHGlobalAnsi(className), (sbyte*)Marshal.StringToHGlobalAnsi(funcName));
	}

	[Fact]
	public void NestedStepsReachTheServiceInOrder()
	{
		uint thread = Module1.GetCurrentThreadIdentifier();
		string[] lines = Receive(() =>
		{
			void* outer = StepIn("Parser", "Parse");
			void* inner = StepIn("Lexer", "Next");
			Module1._slog_stepOut(inner);
			Module1._slog_stepOut(outer);
		});
		// IN lines give depth, thread, class and function. OUT lines give depth and thread only.
		Assert.Equal(new[]
		{
			"IN\t1\t" + thread + "\tParser\tParse",
			"IN\t2\t" + thread + "\tLexer\tNext",
			"OUT\t2\t" + thread,
			"OUT\t1\t" + thread
		}, lines);
	}

	[Fact]
	public void JavaReleaseSendsItsStepOutAndIgnoresZero()
	{
		string[] lines = Receive(() =>
		{
			void* log = StepIn("Main", "run");
			// A zero handle sends nothing, so only the IN line and this OUT arrive.
			Module1.ReleaseSequenceLog(null, null, 0L);
			Module1.ReleaseSequenceLog(null, null, (long)log);
		});
		Assert.Equal(2, lines.Length);
		Assert.StartsWith("OUT\t1\t", lines[1]);
		// 0x00010006 is JNI_VERSION_1_6.
		Assert.Equal(0x00010006, Module1.JNI_OnLoad(null, null));
	}

	[Fact]
	public void StepsWorkWithNoServiceListening()
	{
		Module1.ReleaseSequenceLogClient();
		Module1.SequenceLogClientCreated = false;
		void* log = StepIn("Main", "run");
		// With no listener, step-in still returns a record whose first uint is depth 1.
		Assert.Equal(1u, *(uint*)log);
		Assert.Equal(ulong.MaxValue, *(ulong*)Module1.SequenceLogClientInstance);
		Module1._slog_stepOut(log);
		Module1.ReleaseSequenceLogClient();
	}
}

/*
 * Tests module startup, the exit-function list and domain unload. The exit-function list holds
 * encoded pointers, and _exit_callback runs its entries newest first. The startup tests check the
 * initialized state and a list holding exactly one entry, the client release. The exit-list test
 * swaps in a fresh list and restores the old one afterwards. The unload test checks that unload
 * tears the module down and that a new language-support start brings it back.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using NativeModule;
using Xunit;

public unsafe class StartupTests
{
	private static readonly List<string> Ran = new List<string>();

	private static void First()
	{
		Ran.Add("first");
	}

	private static void Middle()
	{
		Ran.Add("middle");
	}

	private static void Last()
	{
		Ran.Add("last");
	}

	[Fact]
	public void StartLeavesModuleInitializedWithClientReleaseRegistered()
	{
		Assert.True(Module1.IsModuleInitialized());
		Assert.Equal(__enative_startup_state.__initialized, Module1.__native_startup_state);
		Assert.True(Module1.UnloadCount > 0);
		// The begin and end pointers are stored encoded, so both are decoded before taking their
		// difference.
		void** begin = (void**)Module1.DecodePointer(Module1.AtExitBegin);
		Assert.Equal(1L, (void**)Module1.DecodePointer(Module1.AtExitEnd) - begin);
		delegate*<void> release = &Module1.ReleaseSequenceLogClient;
		Assert.True(Module1.DecodePointer(*begin) == (void*)release);
	}

	[Fact]
	public void ExitFunctionsRunLastFirstAndOncePastTheFirstBlock()
	{
		// The list is saved here and restored in finally, so later tests still find the registered
		// client release.
		void* begin = Module1.AtExitBegin;
		void* end = Module1.AtExitEnd;
		ulong size = Module1.AtExitListSize;
		try
		{
			Ran.Clear();
			// This starts an empty list, which then gets First, forty Middle entries and Last: 42
			// in all.
			Module1._initatexit_m();
			Assert.Equal(0, Module1._atexit_m(&First));
			for (int i = 0; i < 40; i++)
			{
				Module1._atexit_m(&Middle);
			}
			Assert.Equal(0, Module1._atexit_m(&Last));
			Module1._exit_callback();
			// The second callback runs nothing more, so the count stays 42.
			Module1._exit_callback();
			Assert.Equal(42, Ran.Count);
			Assert.Equal("last", Ran[0]);
			Assert.Equal("first", Ran[41]);
			// The thread value is still set after the exit callback and is cleared only by unload.
			Assert.True(Module1.HasThreadValue());
		}
		finally
		{
			Module1.AtExitBegin = begin;
			Module1.AtExitEnd = end;
			Module1.AtExitListSize = size;
		}
	}

	[Fact]
	public void DomainUnloadRunsTheExitListsAndReleasesTheClient()
	{
		string[] lines = SequenceLogTests.Receive(() =>
		{
			sbyte* name = (sbyte*)Marshal.StringToHGlobalAnsi("Main");
			Module1._slog_stepOut(Module1._slog_stepIn(name, name));
			// Unload runs the exit lists, which releases the client and closes the connection.
			// Receive therefore gets just the IN and OUT lines.
			Module1.OnDomainUnload(null, EventArgs.Empty);
			Assert.True(Module1.SequenceLogClientInstance == null);
			Assert.Equal(__enative_startup_state.__uninitialized, Module1.__native_startup_state);
			Assert.False(Module1.HasThreadValue());
		});
		Assert.Equal(2, lines.Length);

		// A later load starts the module again.
		LanguageSupport languageSupport;
		// The handle lives on the stack and is disposed right after initialization. Initialization
		// alone puts the module back in the initialized state.
		Module1.CreateLanguageSupportHandle(&languageSupport);
		Module1.InitializeLanguageSupport(&languageSupport);
		Module1.DisposeLanguageSupportHandle(&languageSupport);
		Assert.Equal(__enative_startup_state.__initialized, Module1.__native_startup_state);
	}
}

using System;
using System.Runtime.InteropServices;

/// <summary>
/// Steps in and out of a few nested functions, as a C caller marks each function's entry and
/// exit. The module's exit at the end of the process releases the client.
/// </summary>
internal static unsafe class Program
{
	private static void Main()
	{
		Run("Main", () => Run("Parse", () => Run("ReadToken", null)));
		Run("Print", null);
	}

	private static void Run(string funcName, Action body)
	{
		sbyte* className = (sbyte*)Marshal.StringToHGlobalAnsi("Program").ToPointer();
		sbyte* name = (sbyte*)Marshal.StringToHGlobalAnsi(funcName).ToPointer();
		void* log = Module1._slog_stepIn(className, name);
		Console.WriteLine("step in  Program.{0}: sequence {1}", funcName, *(uint*)log);
		body?.Invoke();
		Console.WriteLine("step out Program.{0}: sequence {1}", funcName, *(uint*)log);
		Module1._slog_stepOut(log);
		Marshal.FreeHGlobal(new IntPtr(className));
		Marshal.FreeHGlobal(new IntPtr(name));
	}
}

// Stand-in for the log service that the sequence-log client sends to: it listens on the
// client's loopback port, prints each line that a client sends, and says when a client's
// connection closes.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

internal static class Program
{
	/// <summary>
	/// The client's port, Module1.SequenceLogServicePort.
	/// </summary>
	private const int Port = 59106;

	private static void Main()
	{
		TcpListener listener = new TcpListener(IPAddress.Loopback, Port);
		listener.Start();
		Console.WriteLine("listening on 127.0.0.1:{0}", Port);
		while (true)
		{
			TcpClient client = listener.AcceptTcpClient();
			new Thread(() => Receive(client)).Start();
		}
	}

	private static void Receive(TcpClient client)
	{
		EndPoint peer = client.Client.RemoteEndPoint;
		Console.WriteLine("{0} connected", peer);
		using (StreamReader reader = new StreamReader(client.GetStream(), new UTF8Encoding(false)))
		{
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				Console.WriteLine(line);
			}
		}
		client.Close();
		Console.WriteLine("{0} closed the connection", peer);
	}
}

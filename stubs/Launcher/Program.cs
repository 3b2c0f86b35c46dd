// Stand-in for the kiosk launcher: a TCP server that the kiosk's NetworkClient connects to.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

class Program
{
	static NetworkStream stream;
	static readonly object sendLock = new object();

	static void Main(string[] args)
	{
		int port = args.Length > 0 ? int.Parse(args[0]) : 44444;
		var listener = new TcpListener(IPAddress.Loopback, port);
		listener.Start();
		Console.WriteLine("Launcher listening on 127.0.0.1:" + port);
		new Thread(() => Serve(listener)) { IsBackground = true }.Start();
		string line;
		while ((line = Console.ReadLine()) != null)
			Send("launcher;" + line + ";@");
		listener.Stop();
	}

	static void Serve(TcpListener listener)
	{
		var buffer = new byte[4096];
		while (true)
		{
			TcpClient client;
			try { client = listener.AcceptTcpClient(); } catch (SocketException) { return; }
			Console.WriteLine("Kiosk connected");
			stream = client.GetStream();
			string pending = "";
			try
			{
				int n;
				while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
				{
					string[] packets = (pending + Encoding.ASCII.GetString(buffer, 0, n)).Split('@');
					pending = packets[packets.Length - 1];
					for (int i = 0; i < packets.Length - 1; i++)
					{
						string[] parts = packets[i].Split(';');
						if (parts.Length > 1 && parts[1] == "PING")
							Send("launcher;PING;@");
						else if (packets[i].Length > 0)
							Console.WriteLine(packets[i]);
					}
				}
			}
			catch (Exception) { }
			lock (sendLock) stream = null;
			client.Close();
			Console.WriteLine("Kiosk disconnected");
		}
	}

	static void Send(string packet)
	{
		lock (sendLock)
		{
			if (stream == null)
			{
				Console.WriteLine("No kiosk connected");
				return;
			}
			byte[] data = Encoding.ASCII.GetBytes(packet);
			try { stream.Write(data, 0, data.Length); } catch (Exception) { }
		}
	}
}

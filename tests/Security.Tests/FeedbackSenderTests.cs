using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

public class FeedbackSenderTests
{
	// The machine's setting that points web requests at the feedback stand-in. The runtime reads
	// it once, at the process's first web request, so every test shares this one listener.
	private static readonly TcpListener proxy = StartProxy();

	private static TcpListener StartProxy()
	{
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + ((IPEndPoint) listener.LocalEndpoint).Port);
		return listener;
	}

	/// <summary>
	/// Receives one request (head lines, then Content-Length bytes of body) and answers 200 with a
	/// body, as a server does.
	/// </summary>
	internal static Task<string> Receive()
	{
		return Task.Run(() =>
		{
			using (TcpClient client = proxy.AcceptTcpClient())
			{
				NetworkStream stream = client.GetStream();
				stream.ReadTimeout = 20000;
				StreamReader reader = new StreamReader(stream, Encoding.ASCII);
				string request = string.Empty;
				int length = 0;
				for (string line = reader.ReadLine(); line.Length > 0; line = reader.ReadLine())
				{
					request += line + "\n";
					if (line.StartsWith("Content-Length:"))
					{
						length = int.Parse(line.Substring(15));
					}
				}
				char[] body = new char[length];
				for (int read = 0; read < length; )
				{
					read += reader.Read(body, read, length - read);
				}
				byte[] response = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nConnection: close\r\nContent-Length: 2\r\n\r\nOK");
				stream.Write(response, 0, response.Length);
				return request + new string(body);
			}
		});
	}

	// A failure would show a message box, so the sender runs apart and the wait is bounded.
	private static Thread Send(string email, string subject, string message)
	{
		Thread sender = new Thread(() => FeedbackSender.SendFeedback(email, subject, message));
		sender.IsBackground = true;
		sender.Start();
		return sender;
	}

	[Fact]
	public void FeedbackReachesTheProxyWithEncodedFields()
	{
		Task<string> received = Receive();
		Thread sender = Send("a@b.example", "Tree & view", "x<y");
		Assert.True(received.Wait(30000));
		string request = received.Result;
		Assert.StartsWith("POST http://feedback.example/dotnet/feedback.aspx HTTP/1.1\n", request);
		Assert.Contains("\nContent-Type: application/x-www-form-urlencoded\n", request);
		Assert.Contains("\nsource=Security%2C+Version%3D4.0.0.0%2C+", request);
		// XML-escaped, then URL-encoded with upper-case hex.
		Assert.EndsWith("&email=a%40b.example&subject=Tree+%26amp%3B+view&message=x%26lt%3By", request);
		Assert.True(sender.Join(30000));
	}

	[Fact]
	public void EachSendFreesItsConnectionForTheNext()
	{
		// The runtime opens at most two connections to one server; an unclosed response keeps
		// its connection, so a third send would wait for one until it timed out.
		for (int i = 0; i < 3; i++)
		{
			Task<string> received = Receive();
			Thread sender = Send(null, null, "send " + i);
			Assert.True(received.Wait(30000));
			Assert.EndsWith("&message=send+" + i, received.Result);
			Assert.True(sender.Join(10000));
		}
	}
}

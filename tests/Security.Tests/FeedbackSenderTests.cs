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
	// Reads one request (head lines, then Content-Length bytes of body) and answers 200.
	private static string Receive(TcpListener listener)
	{
		using (TcpClient client = listener.AcceptTcpClient())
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
			byte[] response = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 0\r\n\r\n");
			stream.Write(response, 0, response.Length);
			return request + new string(body);
		}
	}

	[Fact]
	public void FeedbackReachesTheProxyWithEncodedFields()
	{
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		// The machine's setting that points web requests at the feedback stand-in.
		Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
		Task<string> received = Task.Run(() => Receive(listener));
		// A failure would show a message box, so the sender runs apart and the wait is bounded.
		Thread sender = new Thread(() => FeedbackSender.SendFeedback("a@b.example", "Tree & view", "x<y"));
		sender.IsBackground = true;
		sender.Start();
		Assert.True(received.Wait(30000));
		listener.Stop();
		string request = received.Result;
		Assert.StartsWith("POST http://feedback.example/dotnet/feedback.aspx HTTP/1.1\n", request);
		Assert.Contains("\nContent-Type: application/x-www-form-urlencoded\n", request);
		Assert.Contains("\nsource=Security%2C+Version%3D4.0.0.0%2C+", request);
		// XML-escaped, then URL-encoded with upper-case hex.
		Assert.EndsWith("&email=a%40b.example&subject=Tree+%26amp%3B+view&message=x%26lt%3By", request);
		Assert.True(sender.Join(30000));
	}
}

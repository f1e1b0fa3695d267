// Starts the stand-in servers (stubs/Services) once for all tests, on free loopback ports, with a
// copy of the sample mailbox, and points the program's settings and HOME at them.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MacMBoxExport.Tests
{
	[CollectionDefinition("stand-ins")]
	public class StandInsCollection : ICollectionFixture<StandIns> { }

	public class StandIns : IDisposable
	{
		public const string SourceEmail = "user@example.com", SourceToken = "source-token", TargetEmail = "target@example.com", TargetToken = "target-token";
		public readonly string Root, Home, Url;
		public readonly HttpClient Http = new HttpClient { DefaultRequestHeaders = { Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", "test") } };
		readonly Process service;

		public StandIns()
		{
			Root = AppContext.BaseDirectory;
			// Walks up one parent directory at a time from the test binaries until it reaches the
			// directory that holds MacMBoxExport/MacMBoxExport.csproj. TrimEnd removes a trailing
			// slash so that GetDirectoryName climbs a level instead of only dropping the slash.
			while (!File.Exists(Path.Combine(Root, "MacMBoxExport/MacMBoxExport.csproj"))) { Root = Path.GetDirectoryName(Root.TrimEnd('/')); }
			Home = Directory.CreateTempSubdirectory("macmbox-home").FullName;
			string mailbox = Path.Combine(Home, "mailbox");
			CopyDir(Path.Combine(Root, "stubs/Services/mailbox"), mailbox);
			// A folder over the demo limit of 25 messages.
			Directory.CreateDirectory(Path.Combine(mailbox, "Bulk"));
			// Writes 27 files, 01.eml to 27.eml, which is two past the limit of 25. The D2 format
			// keeps the names sorting in numeric order.
			for (int i = 1; i <= 27; i++) { File.WriteAllText(Path.Combine(mailbox, "Bulk", $"{i:D2}.eml"), $"From: a@example.org\r\nTo: {SourceEmail}\r\nSubject: Bulk {i:D2}\r\nDate: Mon, 02 Jun 2025 09:00:00 +0000\r\n\r\nBulk message.\r\n"); }
			string cert = Environment.GetEnvironmentVariable("SSL_CERT_FILE");
			Directory.CreateDirectory(Path.GetDirectoryName(cert));
			// SSL_CERT_FILE must be set. If it is not, GetDirectoryName(null) returns null and
			// CreateDirectory throws. Any file already at that path is deleted before the service
			// is started with --cert naming it.
			File.Delete(cert);
			int port = FreePort(), tls = FreePort();
			Url = "http://127.0.0.1:" + port;
			// Url is the plain HTTP port. The second port goes to the service as --tlsport and is
			// later exported through ZACCOUNTS.
			service = Process.Start(new ProcessStartInfo("dotnet", $"\"{Path.Combine(Root, "stubs/Services/bin/Debug/net10.0/Services.dll")}\" --mailbox \"{mailbox}\" --port {port} --tlsport {tls} --cert \"{cert}\" --token {SourceToken} --account {SourceEmail}") { RedirectStandardOutput = true });
			// Standard output is redirected and read by an empty handler, so the child's output is
			// read and thrown away.
			service.OutputDataReceived += (s, e) => { };
			service.BeginOutputReadLine();
			// Polls /probe and sleeps 100 ms after each exception. Exceptions are caught only
			// while i < 300, so roughly 30 seconds of failed connections lets the exception escape
			// and the fixture fails. A reply with a non-success status does not sleep and does not
			// end the loop.
			for (int i = 0; ; i++)
			{
				try { if (Http.GetAsync(Url + "/probe").Result.IsSuccessStatusCode) { break; } }
				catch (Exception) when (i < 300) { Thread.Sleep(100); }
			}
			// The variables are set only after the service answers. PATH gets stubs/bin in front,
			// so executables in that directory are found before system ones.
			Environment.SetEnvironmentVariable("HOME", Home);
			Environment.SetEnvironmentVariable("ZSERVER", Url);
			Environment.SetEnvironmentVariable("ZACCOUNTS", "127.0.0.1:" + tls);
			Environment.SetEnvironmentVariable("GRAPHURL", Url + "/v1.0");
			Environment.SetEnvironmentVariable("MSNURL", Url + "/probe");
			Environment.SetEnvironmentVariable("PATH", Path.Combine(Root, "stubs/bin") + ":" + Environment.GetEnvironmentVariable("PATH"));
		}

		/// <summary>
		/// Blocks on .Result and returns the response body whatever the status code. Get, by
		/// contrast, throws on a non-success status.
		/// </summary>
		public string Post(string path) => Http.PostAsync(Url + path, null).Result.Content.ReadAsStringAsync().Result;

		public string Get(string path) => Http.GetStringAsync(Url + path).Result;

		static int FreePort()
		{
			// Port 0 lets the OS choose an unused loopback port. The listener is stopped so that
			// the service can bind that port.
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		static void CopyDir(string from, string to)
		{
			Directory.CreateDirectory(to);
			// File.Copy does not overwrite, so the destination tree must not already contain these
			// files.
			foreach (string f in Directory.GetFiles(from)) { File.Copy(f, Path.Combine(to, Path.GetFileName(f))); }
			foreach (string d in Directory.GetDirectories(from)) { CopyDir(d, Path.Combine(to, Path.GetFileName(d))); }
		}

		public void Dispose()
		{
			// Kills the service process and deletes the temporary home directory, together with
			// its copied mailbox, recursively.
			service.Kill();
			Directory.Delete(Home, true);
		}
	}
}

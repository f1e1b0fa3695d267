using System.ComponentModel;
using System.Text.Json;
using System.Threading;
using Xunit;

namespace MacMBoxExport.Tests
{
	[Collection("stand-ins")]
	public class ExportTests
	{
		readonly StandIns s;

		public ExportTests(StandIns s) { this.s = s; }

		static ViewController Run(ViewController vc, params string[] args)
		{
			BackgroundWorker worker = vc.StartExport(args);
			while (worker.IsBusy) { Thread.Sleep(50); }
			return vc;
		}

		[Fact]
		public void CopiesTheSampleMailbox()
		{
			ViewController vc = Run(new ViewController(), StandIns.SourceEmail, StandIns.SourceToken, StandIns.TargetEmail, StandIns.TargetToken);
			Assert.Equal(5, vc.iTotConvertedEmailsCount);
			Assert.Equal(0, vc.iTotFailedEmailsCount);
			Assert.Equal(1, vc.iTotFoldersSkippedCount);
			string inbox = s.Get("/v1.0/users/" + StandIns.TargetEmail + "/mailFolders/inbox/messages");
			System.Console.WriteLine(inbox);
		}
	}
}

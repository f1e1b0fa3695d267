// Stands in for AppKit (Xamarin.Mac), headless: the main loop runs queued actions on the thread that calls
// NSApplication.Main; no window is drawn; an alert prints its texts to standard output and takes its first button
// (or the one a test sets in NSAlert.Answer).
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Foundation;

namespace AppKit
{
	public class NSApplicationDelegate : NSObject
	{
		public virtual void DidFinishLaunching(NSNotification notification) { }
	}

	public class NSApplication : NSObject
	{
		static BlockingCollection<Action> loop;
		static Thread mainThread;

		public static NSApplication SharedApplication { get; } = new NSApplication();

		public NSApplicationDelegate Delegate { get; set; }

		public static void Init() { }

		// Runs the main loop until Terminate.
		public static void Main(string[] args)
		{
			mainThread = Thread.CurrentThread;
			loop = new BlockingCollection<Action>();
			SharedApplication.Delegate?.DidFinishLaunching(new NSNotification());
			foreach (Action action in loop.GetConsumingEnumerable())
				action();
			loop = null;
		}

		// Queues the action on the main loop (waiting for it if asked); with no loop running, runs it here.
		internal static void Run(Action action, bool wait)
		{
			BlockingCollection<Action> q = loop;
			if (q == null || (wait && Thread.CurrentThread == mainThread))
			{
				action();
				return;
			}
			ManualResetEventSlim done = wait ? new ManualResetEventSlim() : null;
			try
			{
				q.Add(() => { try { action(); } finally { done?.Set(); } });
			}
			catch (InvalidOperationException)
			{
				action();
				return;
			}
			done?.Wait();
		}

		public void ActivateIgnoringOtherApps(bool flag) { }

		public void StopModal() { }

		public void Terminate(NSObject sender) => loop?.CompleteAdding();
	}

	public class NSViewController : NSObject { }

	public enum NSImageName { Network }

	public enum NSAlertStyle { Warning }

	public class NSImage : NSObject
	{
		public static NSImage ImageNamed(NSImageName name) => new NSImage();
	}

	public class NSWindow : NSObject
	{
		public void Close() { }
	}

	public class NSButton : NSObject
	{
		public bool Enabled { get; set; }
	}

	public class NSTextField : NSObject
	{
		public string StringValue { get; set; }
	}

	public class NSProgressIndicator : NSObject
	{
		public double DoubleValue { get; set; }
	}

	public class NSTableColumn : NSObject
	{
		public string Title { get; set; }
	}

	// With no storyboard, a table is made with its number of columns.
	public class NSTableView(int columnCount) : NSObject
	{
		readonly NSTableColumn[] columns = Enumerable.Range(0, columnCount).Select(i => new NSTableColumn()).ToArray();

		public NSTableColumn[] TableColumns() => columns;
	}

	public class NSAlert : NSObject
	{
		public NSImage Icon { get; set; }
		public NSAlertStyle AlertStyle { get; set; }
		public string MessageText { get; set; }
		public string InformativeText { get; set; }
		public NSWindow Window { get; } = new NSWindow();

		// The button every alert answers: the first (1000) unless a test sets another (1001, the second).
		public static nint Answer = 1000;

		public NSButton AddButton(string title) => new NSButton();

		public nint RunModal()
		{
			Console.WriteLine(MessageText);
			Console.WriteLine(InformativeText);
			return Answer;
		}
	}
}

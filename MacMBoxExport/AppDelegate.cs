using System;
using AppKit;
using Foundation;

namespace MacMBoxExport
{
	public class AppDelegate : NSApplicationDelegate
	{
		public override void DidFinishLaunching(NSNotification notification)
		{
			// There is no storyboard: the window's controller is made here and started with the
			// command line, which stands for what its other tabs would have collected.
			ViewController vc = new ViewController();
			vc.StartExport(Environment.GetCommandLineArgs()[1..]);
		}
	}
}

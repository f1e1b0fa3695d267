/*
 * Starts AppKit and installs the delegate before the main loop runs.
 */
using AppKit;

namespace MacMBoxExport
{
	static class MainClass
	{
		static void Main(string[] args)
		{
			NSApplication.Init();
			NSApplication.SharedApplication.Delegate = new AppDelegate();
			NSApplication.Main(args);
		}
	}
}

// The window's outlets. With no storyboard, the controller makes its own controls.
using AppKit;

namespace MacMBoxExport
{
	partial class ViewController
	{
		AppKit.NSTableView Tab4Table { get; set; }

		AppKit.NSButton StartBackupButton { get; set; }

		AppKit.NSTextField ExportStatusLabel { get; set; }

		AppKit.NSProgressIndicator ProgressBar { get; set; }

		AppKit.NSProgressIndicator IntermediateProgressBar { get; set; }
	}
}

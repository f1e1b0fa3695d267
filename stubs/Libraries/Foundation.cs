// Stands in for Foundation (Xamarin.Mac): the base object with main-thread dispatch, notifications and dates.
using System;
using AppKit;

namespace Foundation
{
	public class NSObject
	{
		public void BeginInvokeOnMainThread(Action action) => NSApplication.Run(action, false);

		public void InvokeOnMainThread(Action action) => NSApplication.Run(action, true);
	}

	public class NSNotification : NSObject { }

	public class NSDate : NSObject
	{
		DateTime value;

		public static explicit operator DateTime(NSDate date) => date.value;

		public static explicit operator NSDate(DateTime value) => new NSDate { value = value };
	}
}

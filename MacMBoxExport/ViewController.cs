/*
 * Copies one mailbox into another from the command line. StartExport reads the arguments into this
 * controller's public fields, checks the licence, and finds the source account id by its primary
 * e-mail. It then counts each folder's messages page by page, builds the Microsoft Graph client
 * from the target token and starts a BackgroundWorker. The worker, bkThreadTab4Next_DoWorkSZTO,
 * walks the folders in inputListFin order, using iForIndex as the shared index into the exporter's
 * parallel per-folder lists. For each message it downloads the raw source, parses it with
 * Aspose.Email, optionally filters or strips it, and creates it in the target through Graph.
 * Counters are written on the worker thread and shown through main-thread calls, and StartExport
 * must run first because it fills acId, the folder lists and the Graph client that the worker
 * reads.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.ComponentModel;
using System.Dynamic;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using System.Text;
using System.Globalization;
using System.Reflection;



using Aspose.Email;
using Aspose.Email.Mapi;
using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Abstractions.Authentication;
using Microsoft.Identity.Client;

namespace MacMBoxExport
{
	public partial class ViewController : NSViewController
	{

		// What the window's other tabs collect: export type, options, filter values and counters.
		public int iExportType = 16, iForIndex, iCurMsgFilesCount, iFileCountForDispaly, iCurThreadCount, iCurConvertedEMailsPerFolder, iTotalMessages, num, iTotFoldersSkippedCount, iTotFailedEmailsCount, iTotConvertedEmailsCount, iFlag1, iTotAttDeletedCount, NetNotAvlRes, iTab3Check1SizeCheckType;
		/// <summary>
		/// strDestFilePathTab3 becomes ConstantsDll.strDestRoot at the start of the worker. DFP is
		/// built only when bDF is false. A selectedLang equal to NINEONE turns folder-name
		/// translation off. IMAPDestPath holds the last folder path that CreateFolderOut accepted.
		/// </summary>
		public string strDestFilePathTab3 = "", DFP = "", selectedSource = "", Tab1SourceEmail = "", selectedLang = ConstantsDll.NINEONE, IMAPDestPath = "", strFromCtrl = "", strSubCtrl = "";
		/// <summary>
		/// bDF picks between mapping source folders onto the target's standard names and nesting
		/// them under a dated root. StopFlag is polled by every loop in the worker. SkipFile sets
		/// StopFlag just before the next message is created. T3C1 turns the CheckMessageSave filter
		/// on, and T3C2 with T3C22 strips content before upload.
		/// </summary>
		public bool bDF = true, StopFlag, EmptyFolderFlag, ChangeLangFlag, SkipFile, bMainThreadComplete, T3C1, T3C2, T3C22, T3C11, T3C12, T3C13, T3C14, T3C15, T3C16, T3C17, T3C18;
		/// <summary>
		/// ProgressValue is each folder's share of 100 percent. Progress and IntermediateProgress
		/// are computed on the worker and copied into the bars on the main thread.
		/// </summary>
		public double IntermediateProgress, ProgressValue, Progress, dTab3Check1SizeCheckDouble;
		/// <summary>
		/// Date bounds that are passed unchanged to CheckMessageSave when the filter is on.
		/// </summary>
		public NSDate nsDate1, nsDate2;
		// The choices that the start takes as NAME=VALUE.
		static readonly string[] Choices = { "bDF", "EmptyFolderFlag", "ChangeLangFlag", "selectedLang", "T3C1", "T3C11", "T3C12", "T3C13", "T3C14", "T3C15", "T3C16", "T3C17", "T3C18", "nsDate1", "nsDate2", "strFromCtrl", "strSubCtrl", "dTab3Check1SizeCheckDouble", "iTab3Check1SizeCheckType", "T3C2", "T3C22" };

		/// <summary>
		/// Creates the table, button, label and both progress bars in code, so the status and
		/// progress methods always have controls to write to when the controller is driven from
		/// StartExport.
		/// </summary>
		public ViewController()
		{
			Tab4Table = new NSTableView(4);
			StartBackupButton = new NSButton();
			ExportStatusLabel = new NSTextField();
			ProgressBar = new NSProgressIndicator();
			IntermediateProgressBar = new NSProgressIndicator();
		}

		/// <summary>
		/// The start: takes the source account e-mail and token, the target mailbox e-mail and
		/// token, the export type and the window's other choices from the command line, reads the
		/// licence, lists the account's folders and their message counts, builds the Graph client
		/// and runs the export.
		/// Returns the worker, or null when the arguments or the source account are wrong.
		/// </summary>
		public BackgroundWorker StartExport(string[] args)
		{
			// Four arguments alone are valid and keep the default type 16. A fifth argument must
			// parse to 16, 17 or 23, so "17" passes and "18" fails. TryParse writes iExportType
			// even when it fails, but an invalid call never reaches the worker.
			bool valid = args.Length >= 4 && (args.Length == 4 || (int.TryParse(args[4], out iExportType) && (iExportType == 16 || iExportType == 17 || iExportType == 23)));
			// The other choices of the window, NAME=VALUE, each set the field of that name.
			for (int i = 5; valid && i < args.Length; i++)
			{
				// The split stops at the first '=', so "strSubCtrl=a=b" gives the name strSubCtrl
				// and the value "a=b". An argument with no '=' leaves field null.
				string[] choice = args[i].Split('=', 2);
				// Only names listed in Choices are looked up, and the match is case-sensitive, so
				// no other public field can be set from the command line.
				FieldInfo field = choice.Length == 2 && Array.IndexOf(Choices, choice[0]) >= 0 ? typeof(ViewController).GetField(choice[0]) : null;
				// NSDate fields go through DateTime.Parse and every other field through
				// Convert.ChangeType. Both use the invariant culture, so doubles need a '.'
				// decimal point, and booleans take "True" or "false".
				try { field.SetValue(this, field.FieldType == typeof(NSDate) ? (NSDate)DateTime.Parse(choice[1], CultureInfo.InvariantCulture) : Convert.ChangeType(choice[1], field.FieldType, CultureInfo.InvariantCulture)); }
				catch (Exception) { valid = false; } // no field for an unknown name, or a value that doesn't convert
			}
			// Any bad argument prints the usage line and asks the application to terminate. Null
			// is returned so the caller starts nothing.
			if (!valid)
			{
				Console.WriteLine("Usage: MacMBoxExport SOURCE_EMAIL SOURCE_TOKEN TARGET_EMAIL TARGET_TOKEN [16|17|23 [NAME=VALUE ...]]");
				NSApplication.SharedApplication.Terminate(this);
				return null;
			}
			string type = "", email = "", lic = "";
			// Without a matching licence, strProdTypeG stays TWOFIVE. The worker compares against
			// that value to stop once a folder reaches 25 converted messages.
			ConstantsDll.strProdTypeG = ConstantsDll.TWOFIVE;
			// All four checks must pass: a licence was found, it is the full type, it is
			// non-empty, and it equals GetEncryptedEmail for the stored e-mail. Only then does
			// CheckProductType pick "3" or "2", which the worker uses to choose the product name
			// it logs.
			if (Constants.exporter.ReadLicFromConfigFile(ref type, ref email, ref lic) == ConstantsDll.LICFOUND && type == ConstantsDll.LIC_EMAIL_KEY_TYPE_FULL && lic.Length > 0 && lic == Constants.exporter.GetEncryptedEmail(email, ConstantsDll.LIC_TYPE_FULL))
			{
				ConstantsDll.strProdTypeG = Constants.exporter.CheckProductType() == ConstantsDll.PRODUCTSAVE ? "3" : "2";
			}
			// The chained assignment stores the source e-mail both on this controller and in
			// ConstantsDll.gUsedEmail.
			Tab1SourceEmail = ConstantsDll.gUsedEmail = args[0];
			ConstantsDll.ZATD = args[1];
			ConstantsDll.target_email = args[2];
			Constants.exporter.InitializeZD();
			// The call is blocked on synchronously, and only the first string of the returned
			// collection is parsed.
			string accounts = Constants.exporter.GetAccountsAsync(args[1], ConstantsDll.ZSERVER).GetAwaiter().GetResult()[0];
			ConstantsDll.acId = "";
			// Every account is compared by exact, case-sensitive equality. If two accounts share
			// the address, the last one wins.
			foreach (JsonElement account in JsonDocument.Parse(accounts).RootElement.GetProperty("data").EnumerateArray())
			{
				if (account.GetProperty("primaryEmailAddress").GetString() == args[0]) { ConstantsDll.acId = account.GetProperty("accountId").GetString(); }
			}
			// An empty acId means no account matched args[0], so the run ends here before any
			// folder is read.
			if (ConstantsDll.acId == "")
			{
				Console.WriteLine(args[0] + " is not an account of the source service.");
				NSApplication.SharedApplication.Terminate(this);
				return null;
			}
			string folders = Constants.exporter.ListFoldersAsync(args[1], ConstantsDll.acId, ConstantsDll.ZSERVER).GetAwaiter().GetResult();
			// These three lists are rebuilt together so that position i in inputListFin,
			// inputListFinFID and TotEMailsPerFolderCountList always describes the same folder.
			Constants.inputListFinFID = new List<string>();
			Constants.exporter.inputListFin.Clear();
			Constants.exporter.TotEMailsPerFolderCountList.Clear();
			foreach (JsonElement folder in JsonDocument.Parse(folders).RootElement.GetProperty("data").EnumerateArray())
			{
				string folderId = folder.GetProperty("folderId").GetString();
				int count = 0, page;
				// ConstantsDll.start is reset for each folder and moved forward by each page's
				// length. Paging stops at the first page shorter than pagesize. With a page size
				// of 200 and 450 messages, the pages are 200, 200 and 50, which gives count 450
				// and start 451. With exactly 400 messages, a last empty page ends the loop.
				ConstantsDll.start = 1;
				do
				{
					page = JsonDocument.Parse(Constants.exporter.ListMessagesDAsync(ConstantsDll.acId, folderId).GetAwaiter().GetResult()).RootElement.GetProperty("data").GetArrayLength();
					count += page;
					ConstantsDll.start += page;
				} while (page == ConstantsDll.pagesize);
				// The stored path keeps its first character; the worker drops it later with
				// Remove(0, 1).
				Constants.exporter.inputListFin.Add(folder.GetProperty("path").GetString());
				Constants.inputListFinFID.Add(folderId);
				Constants.exporter.TotEMailsPerFolderCountList.Add(count);
			}
			// The target token from args[3] is wrapped as an MSAL result whose expiry is
			// DateTimeOffset.MaxValue. CreateMSGraphObj is called after it, so the Graph client is
			// built from this result.
			ConstantsDll.result = new AuthenticationResult(args[3], false, null, DateTimeOffset.MaxValue, DateTimeOffset.MaxValue, null, null, null, null, Guid.Empty);
			Constants.exporter.CreateMSGraphObj();
			// With 4 folders each folder is worth 25 percent. Math.Max keeps an account with no
			// folders from dividing by zero.
			ProgressValue = 100.0 / Math.Max(1, Constants.exporter.inputListFin.Count);
			// RunWorkerAsync returns at once and the export runs on a pool thread. The caller gets
			// the worker to keep or observe.
			BackgroundWorker worker = new BackgroundWorker();
			worker.DoWork += bkThreadTab4Next_DoWorkSZTO;
			worker.RunWorkerAsync();
			return worker;
		}

		/// <summary>
		/// Resets the stop flags and the run totals and clears the exporter's per-folder lists, so
		/// a second run starts from zero.
		/// </summary>
		void ThreadInitializaion()
		{
			StopFlag = bMainThreadComplete = false;
			iTotConvertedEmailsCount = iTotFailedEmailsCount = iTotFoldersSkippedCount = 0;
			Constants.exporter.ClearFolderLists();
		}

		void DisableStartBackupButton() { StartBackupButton.Enabled = false; }

		void EnableStartBackupButton() { StartBackupButton.Enabled = true; }

		/// <summary>
		/// Reads counters that the worker writes, so it is only called through
		/// BeginInvokeOnMainThread, since the label must be set on the main thread.
		/// </summary>
		void UpdateExportStatus()
		{
			ExportStatusLabel.StringValue = ConstantsDll.EIGHTTWO + iTotConvertedEmailsCount + " " + ConstantsDll.EIGHTTHREE + iTotFailedEmailsCount;
		}

		void UpdateIntermediateProgressBar() { IntermediateProgressBar.DoubleValue = IntermediateProgress; }

		void UpdateProgressBar() { ProgressBar.DoubleValue = Progress; }

		/// <summary>
		/// Runs after the folder loop ends. It refreshes the label and then blocks the main thread
		/// with a modal alert that shows the converted, failed and skipped totals.
		/// </summary>
		void MainThreadCompleteProc()
		{
			UpdateExportStatus();
			NSAlert alert = new NSAlert { AlertStyle = NSAlertStyle.Warning, MessageText = ConstantsDll.SEVENFIVE, InformativeText = ConstantsDll.EIGHTTWO + iTotConvertedEmailsCount + "\n" + ConstantsDll.EIGHTTHREE + iTotFailedEmailsCount + "\n" + ConstantsDll.FOURNINE + iTotFoldersSkippedCount };
			alert.AddButton("OK");
			alert.RunModal();
		}

		/// <summary>
		/// Runs the whole export on the worker thread. It logs a header, prepares the destination
		/// root, then for each folder resolves a target folder and pages through its messages. Each
		/// message is downloaded, parsed, filtered, uploaded or counted as failed, and the folder's
		/// status and totals are logged. Exceptions at most steps are logged with a "VC.BSZTO" tag
		/// and the loop goes on.
		/// </summary>
		private void bkThreadTab4Next_DoWorkSZTO(object sender, DoWorkEventArgs eArgs)
		{
			string MacOSV = String.Empty;
			string MacHWM = String.Empty;
			string MacHWModel = String.Empty;
			string MacHWModelVersion = String.Empty;

			bool bsIsAppleSiliconHardware = false;

			// A failure reading machine details is ignored. The log then shows an empty OS string
			// and reports the hardware as Intel.
			try
            {
				bsIsAppleSiliconHardware = Constants.exporter.IsAppleSiliconHardware();

				Constants.exporter.GetMcInfoSw(ref MacOSV, ref MacHWM, ref MacHWModel,ref MacHWModelVersion);
			}
			catch (Exception)
            {			
			}
			// Writes the run header. A failure here is only logged and does not stop the export.
			try
            {
				LogDll.WriteLog(ConstantsDll.FIVE);
				LogDll.WriteLog(ConstantsDll.SIX);
				if (ConstantsDll.strProdTypeG == "2") { LogDll.WriteLog(ConstantsDll.STANDARD_PRODUCTNAME);}
				if (ConstantsDll.strProdTypeG == "3") { LogDll.WriteLog(ConstantsDll.PRO_PRODUCTNAME); }
				if (ConstantsDll.strProdTypeG == "1") { LogDll.WriteLog(ConstantsDll.PRODUCTNAMEDEMO); }

				LogDll.WriteLog("Mac OS: " + MacOSV);
				if (bsIsAppleSiliconHardware) { LogDll.WriteLog("Mac Hardware: Apple Silicon"); }
				else { LogDll.WriteLog("Mac Hardware: Intel"); }

				LogDll.WriteLog(ConstantsDll.FOUR);
	            LogDll.WriteLog(ConstantsDll.SEVEN + DateTime.Now.ToString());
				LogDll.WriteLog(ConstantsDll.SIX);
				LogDll.WriteLog(ConstantsDll.FOUR);
            }
			catch (Exception eLog1)
			{
				String strFExp = String.Format(ConstantsDll.TWELVE, eLog1);
				LogDll.WriteErrorLog(" " + strFExp + " in VC.BSZTO.001");
			}

			try
			{
				string selectedSourceType = Constants.exporter.GetExportTypeString(iExportType);
				LogDll.WriteLog(ConstantsDll.THREE + selectedSourceType);
				LogDll.WriteLog(ConstantsDll.FOUR);

				// Totals and per-folder lists are reset before any folder is handled, so the
				// counts and indexes below start at zero.
				ThreadInitializaion();
				ConstantsDll.iFileIndexForProgress = 0;
				ConstantsDll.iLastUpload = 0;
				ConstantsDll.lUploadFiles.Clear();

				// dateFormats[15] is the sixteenth pattern that GetDateTimeFormats gives for the
				// current culture. That text names the dated root folder and RootPathForDropBox,
				// so the folder name changes with the machine's culture.
				DateTime d = DateTime.Now;
				string[] dateFormats = d.GetDateTimeFormats();
				ConstantsDll.strDestRoot = strDestFilePathTab3;
				string parentFol = string.Empty;
				// When bDF is true, DFP keeps its earlier value and parentFol stays empty until
				// each folder's own CreateFolderOut call. When bDF is false, the dated root is
				// created first and each folder is nested under it.
				if (!bDF)
				{
					if (iExportType == 17 || iExportType == 23)
					{
						string rootFName = dateFormats[15];
						DFP = ConstantsDll.PRODUCTROOTDIR + ConstantsDll.NINE + rootFName;
						parentFol = Constants.exporter.CreateFolderOut(DFP);
					}
					if (iExportType == 16)
					{
						string rootFName = dateFormats[15];
						DFP = ConstantsDll.PRODUCTROOTDIR + ConstantsDll.NINE + rootFName;
						parentFol = Constants.exporter.CreateFolderOut(DFP);
					}
                }

				iForIndex = 0;
				IntermediateProgress = 0;
				iCurMsgFilesCount = 0;
				iFileCountForDispaly = 0;
				iCurThreadCount = 0;

				// The start button is disabled through the main thread for the whole run and
				// enabled again at the end or in the outer catch.
				BeginInvokeOnMainThread(() => {
					DisableStartBackupButton();
				});

				ConstantsDll.PathForDropBox = DFP;
				ConstantsDll.RootPathForDropBox = dateFormats[15];
				Constants.exporter.FromListF.Clear();
				Constants.exporter.ToListF.Clear();
				Constants.exporter.CcListF.Clear();
				Constants.exporter.BccListF.Clear();
				Constants.exporter.BodyList.Clear();
				Constants.exporter.BodyListF.Clear();

				if (iExportType == 12)
				{
					Constants.exporter.ClearFolderLists();
				}
				foreach (string selectedSourceF in Constants.exporter.inputListFin)
				{
					// bAdd marks a folder whose lowercased path ends in ConstantsDll.DF (five
					// characters) or ConstantsDll.DFS (six characters). Messages from such a
					// folder are created with CreateMessageMSGraphInDraft instead of
					// CreateMessageMSGraph.
					bool bAdd = false;
					if (selectedSourceF.Length >= 5)
					{
						if (selectedSourceF.Substring(selectedSourceF.Length - 5).ToLower() == ConstantsDll.DF)
						{
							bAdd = true;
						}
						else if (selectedSourceF.Length >= 6 && (selectedSourceF.Substring(selectedSourceF.Length - 6).ToLower() == ConstantsDll.DFS))
						{
							bAdd = true;
						}
					}
					// The address and body lists are cleared before each folder, so nothing
					// carries over from the previous folder.
					Constants.exporter.FromListF.Clear();
					Constants.exporter.ToListF.Clear();
					Constants.exporter.CcListF.Clear();
					Constants.exporter.BccListF.Clear();
					Constants.exporter.BodyList.Clear();
					Constants.exporter.BodyListF.Clear();
					Constants.exporter.BodyListSource.Clear();
					// Drops the first character of the stored path. An empty path would throw here
					// and end the whole run through the outer catch.
					string strSelecedPath = selectedSourceF.Remove(0, 1);

					ConstantsDll.iFileIndexForProgress = 0;
					if (StopFlag)
					{
						break;
					}
					// In trial mode, reaching 25 converted messages ends the whole folder loop,
					// not just this folder. On early passes the index may not exist yet, and that
					// exception is ignored.
					try
					{
						if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && Constants.exporter.ConvertedEMailsPerFolderCountList[iForIndex] >= 25)
						{
							break;
						}
					}
					catch (Exception)
					{
					}

					// A folder whose count from StartExport is zero is skipped unless
					// EmptyFolderFlag is set. It still moves iForIndex forward and adds to the
					// skipped total.
					if (!EmptyFolderFlag && Constants.exporter.TotEMailsPerFolderCountList[iForIndex] == 0)
					{
						Constants.exporter.AddSkippedFolder(iForIndex,iExportType);
						LogDll.WriteLog(ConstantsDll.FOUREIGHT + Constants.exporter.inputListFin[iForIndex]);
						if (iExportType == 24 || iExportType == 25 || iExportType == 27)
						{
							LogDll.WriteLog(ConstantsDll.ONEONETHREE);
						}
						else
						{
							LogDll.WriteLog(ConstantsDll.FOURNINE);
						}
						LogDll.WriteLog(ConstantsDll.FIFTY);
						LogDll.WriteLog(ConstantsDll.FIVEONE);
						LogDll.WriteLog(ConstantsDll.FOUR);
						iTotFoldersSkippedCount++;
						iFileCountForDispaly++;
					    iForIndex++;
					}
					else
					{
						// The table column names are changed on the main thread before a folder is
						// exported.
						BeginInvokeOnMainThread(() =>
						{
							ChangeColumnName(ConstantsDll.TWOSIX, ConstantsDll.TWOSEVEN);
						});
						// With bDF, a path ending in a known name is replaced whole by the
						// target's standard folder name, so "Archive/Sent" becomes just "Sent
						// Items". Paths that match none of the tests are kept as they are.
						if (iExportType == 17 || iExportType == 23)
						{
							string IMAPSrcPath = strSelecedPath;
							if (bDF)
							{
								if (strSelecedPath.ToLower().EndsWith("deleted items") || strSelecedPath.ToLower().EndsWith("trash")) { strSelecedPath = "Deleted Items"; }
								if (strSelecedPath.ToLower().EndsWith("drafts") || strSelecedPath.ToLower().EndsWith("draft")) { strSelecedPath = "Drafts"; }
								if (strSelecedPath.ToLower().EndsWith("sent items") || strSelecedPath.ToLower().EndsWith("sent") || strSelecedPath.ToLower().EndsWith("sent mail")) { strSelecedPath = "Sent Items"; }
								if (strSelecedPath.ToLower().EndsWith("spam")) { strSelecedPath = "Junk Email"; }
								IMAPSrcPath = strSelecedPath;
								// Translation splits the path on ConstantsDll.TEN, passes each
								// segment to ReturnLanguageText and keeps the original segment
								// when the result is empty. It then rejoins the segments with the
								// same separator. indIMAP starts at 1 only so that the loop runs
								// at least once, and the loop ends after the segment with no
								// separator left.
								if (ChangeLangFlag && selectedLang != ConstantsDll.NINEONE)
								{
									string IMAPSrcPathCur = IMAPSrcPath;
									string IMAPSrcPathCurF = String.Empty;
									int indIMAP = 1;
									while (indIMAP != -1)
									{
										indIMAP = IMAPSrcPathCur.IndexOf(ConstantsDll.TEN);
										if (indIMAP != -1)
										{
											string strFName = IMAPSrcPathCur.Substring(0, indIMAP);
											string strFNameF = String.Empty;
											strFNameF = Constants.exporter.ReturnLanguageText(ref strFName, selectedLang);
											if (strFNameF.Length > 0) { strFName = strFNameF; }
											if (IMAPSrcPathCurF.Length == 0)
											{
												IMAPSrcPathCurF = IMAPSrcPathCurF + strFName;
											}
											else
											{
												IMAPSrcPathCurF = IMAPSrcPathCurF + ConstantsDll.TEN + strFName;
											}
											IMAPSrcPathCur = IMAPSrcPathCur.Remove(0, indIMAP + 1);
										}
										else
										{
											string strFName = IMAPSrcPathCur;
											string strFNameF = String.Empty;
											strFNameF = Constants.exporter.ReturnLanguageText(ref strFName, selectedLang);
											if (strFNameF.Length > 0) { strFName = strFNameF; }
											if (IMAPSrcPathCurF.Length == 0)
											{
												IMAPSrcPathCurF = IMAPSrcPathCurF + strFName;
											}
											else
											{
												IMAPSrcPathCurF = IMAPSrcPathCurF + ConstantsDll.TEN + strFName;
											}
										}
									}
									if (IMAPSrcPathCurF.Length > 0)
									{
										IMAPSrcPath = IMAPSrcPathCurF;
									}
								}
							}
							else
							{
								// Without bDF, the folder is nested under the dated root by
								// joining DFP and the path with '/'.
								IMAPSrcPath = DFP + "/" + strSelecedPath;
							}
							// CreateFolderOut gives parentFol, which the Graph create calls
							// receive. If it throws, the error is logged and parentFol keeps its
							// earlier value.
							try
							{
								parentFol = Constants.exporter.CreateFolderOut(IMAPSrcPath);
								IMAPDestPath = IMAPSrcPath;
							}
							catch (Exception eIsdir)
							{
								string strFExp = String.Format(ConstantsDll.TWELVE, eIsdir);
								LogDll.WriteErrorLog(" " + strFExp + " in VC.BSZTO.002");
							}
						}

						// Type 16 resolves the folder the same way as types 17 and 23; only the
						// error tag of the catch differs.
						if (iExportType == 16)
						{
							string CPSrcPath = strSelecedPath;
							if (bDF)
							{
								if (strSelecedPath.ToLower().EndsWith("deleted items") || strSelecedPath.ToLower().EndsWith("trash")) { strSelecedPath = "Deleted Items"; }
								if (strSelecedPath.ToLower().EndsWith("drafts") || strSelecedPath.ToLower().EndsWith("draft")) { strSelecedPath = "Drafts"; }
								if (strSelecedPath.ToLower().EndsWith("sent items") || strSelecedPath.ToLower().EndsWith("sent") || strSelecedPath.ToLower().EndsWith("sent mail")) { strSelecedPath = "Sent Items"; }
								if (strSelecedPath.ToLower().EndsWith("spam")) { strSelecedPath = "Junk Email"; }
								CPSrcPath = strSelecedPath;
								if (ChangeLangFlag && selectedLang != ConstantsDll.NINEONE)
								{
									string CPSrcPathCur = CPSrcPath;
									string CPSrcPathCurF = String.Empty;
									int indIMAP = 1;
									while (indIMAP != -1)
									{
										indIMAP = CPSrcPathCur.IndexOf(ConstantsDll.TEN);
										if (indIMAP != -1)
										{
											string strFName = CPSrcPathCur.Substring(0, indIMAP);
											string strFNameF = String.Empty;
											strFNameF = Constants.exporter.ReturnLanguageText(ref strFName, selectedLang);
											if (strFNameF.Length > 0) { strFName = strFNameF; }
											if (CPSrcPathCurF.Length == 0)
											{
												CPSrcPathCurF = CPSrcPathCurF + strFName;
											}
											else
											{
												CPSrcPathCurF = CPSrcPathCurF + ConstantsDll.TEN + strFName;
											}
											CPSrcPathCur = CPSrcPathCur.Remove(0, indIMAP + 1);
										}
										else
										{
											string strFName = CPSrcPathCur;
											string strFNameF = String.Empty;
											strFNameF = Constants.exporter.ReturnLanguageText(ref strFName, selectedLang);
											if (strFNameF.Length > 0) { strFName = strFNameF; }
											if (CPSrcPathCurF.Length == 0)
											{
												CPSrcPathCurF = CPSrcPathCurF + strFName;
											}
											else
											{
												CPSrcPathCurF = CPSrcPathCurF + ConstantsDll.TEN + strFName;
											}
										}
									}
									if (CPSrcPathCurF.Length > 0)
									{
										CPSrcPath = CPSrcPathCurF;
									}
								}
							}
							else
							{
								CPSrcPath = DFP + "/" + strSelecedPath;
							}
							try
							{
								parentFol = Constants.exporter.CreateFolderOut(CPSrcPath);
								IMAPDestPath = CPSrcPath;
							}
							catch (Exception eIsdir)
							{
								string strFExp = String.Format(ConstantsDll.TWELVE, eIsdir);
								LogDll.WriteErrorLog(" " + strFExp + " in VC.BSZTO.003");
							}

						}
						// iFileCountForDispaly counts both skipped and exported folders.
						iFileCountForDispaly++;
						iCurConvertedEMailsPerFolder = 0;
						try
						{
							// The per-folder lists are filled with Insert at iForIndex rather than
							// Add. A folder skipped earlier as empty never gets an entry here, so
							// later indexes depend on AddSkippedFolder() having already filled that slot. An
							// exception is swallowed, which leaves the lists out of line with
							// iForIndex.
							Constants.exporter.ConvertedEMailsPerFolderCountList.Insert(iForIndex, 0);
							Constants.exporter.DeletedAttPerFolderCountList.Insert(iForIndex, 0);
							Constants.exporter.FailedEMailsPerFolderCountList.Insert(iForIndex, 0);
							Constants.exporter.FailedFilesNamesPerFolderList.Insert(iForIndex, "");
							Constants.exporter.ExportedStatusList.Insert(iForIndex, ConstantsDll.FOURTWO);
						}
						catch (Exception) { }

						try
						{
							BeginInvokeOnMainThread(() =>
							{
								UpdateExportStatus();
							});
						}
						catch (Exception eMS11)
						{
							String strFExp = String.Format(ConstantsDll.TWELVE, eMS11);
							LogDll.WriteErrorLog(" " + strFExp + " in VC.BSZTO.004");
						}

						// START : EXPORT

						iTotalMessages = 0;
						num = 0;

						iFlag1 = 0;
						ConstantsDll.start = 1;
						// iCurMsgCount counts messages across every page of this folder and feeds
						// the progress calculation.
						int iCurMsgCount = 0;
						String sclist = string.Empty;

						while (true)
						{
							if (StopFlag)
							{
								break;
							}

							try
							{
								if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && Constants.exporter.ConvertedEMailsPerFolderCountList[iForIndex] >= 25)
								{
									break;
								}
							}
							catch (Exception) { }

							// Each page request is made from ConstantsDll.acId and the folder's id
							// at the same index in inputListFinFID. The call blocks this worker
							// thread until the request finishes. If the result is empty, the
							// folder loop ends with no error status set; if the request fails,
							// the folder is marked interrupted and the next folder goes on.
							try
							{
								var task = Task.Run(() =>
										Constants.exporter.ListMessagesDAsync(ConstantsDll.acId, Constants.inputListFinFID[iForIndex]));
								sclist = task.GetAwaiter().GetResult();
							}
							catch (Exception ePage)
							{
								String strFExp = String.Format(ConstantsDll.TWELVE, ePage);
								LogDll.WriteErrorLog(" " + strFExp + " in VC.BSZTO.025");
								iFlag1 = 2;
								break;
							}
							if (String.IsNullOrEmpty(sclist))
							{
								LogDll.WriteErrorLog("sclist is empty VC.BSZTO.005");
								break;
							}
							// Only the "data" array of each page is read. A missing property
							// throws and is caught by the outer catch, which ends the run.
							using (JsonDocument doc = JsonDocument.Parse(sclist))
							{
								JsonElement root = doc.RootElement;
								root = root.GetProperty("data");
								JsonElement.ArrayEnumerator elements = root.EnumerateArray();
								int num1 = 0;

								foreach (JsonElement element in elements)
								{
									// A status of "1" later marks the created message as read. A
									// missing status keeps "0", which means unread.
									string mailBoxEmRead = "0";
									

									if (StopFlag)
									{
										break;
									}
									try
									{
										if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && Constants.exporter.ConvertedEMailsPerFolderCountList[iForIndex] >= 25)
										{
											break;
										}
									}
									catch (Exception) { }

									num1++;
									iCurMsgCount++;

									root = element.GetProperty("messageId");
									string mId = root.GetString();

									try
									{
										root = element.GetProperty("status");
										mailBoxEmRead = root.GetString();
									}
									catch(Exception){ }

									string strEML = string.Empty;
									// msg starts as an empty message so that the failure paths
									// below can still save it and read its Subject.
									Aspose.Email.MailMessage msg = new Aspose.Email.MailMessage();
									try
									{
										// The download is blocked on synchronously. A failure
										// counts the message as failed and moves on to the next
										// one.
										var task2 = Task.Run(() => Constants.exporter.DownloadOriginalMessageAsync(ConstantsDll.acId, mId));
										strEML = task2.GetAwaiter().GetResult();
									}
									catch (Exception eEML)
                                    {
										String strFExp = String.Format(ConstantsDll.TWELVE, eEML);
										LogDll.WriteErrorLog(" " + strFExp + " in VC.BSZTO.006");
										iTotFailedEmailsCount++;
										Constants.exporter.FailedEMailsPerFolderCountList[iForIndex]++;
										BeginInvokeOnMainThread(() =>
										{
											UpdateExportStatus();
										});
										continue;
									}
									// A null source is counted as failed. Without a continue, the
									// else branch is skipped and the loop goes on to the next
									// element.
									if (strEML == null)
									{
										iTotFailedEmailsCount++;
										Constants.exporter.FailedEMailsPerFolderCountList[iForIndex]++;
										BeginInvokeOnMainThread(() =>
										{
											UpdateExportStatus();
										});
									}
									else
									{
										// The downloaded text is encoded as UTF-8, and the same
										// bytes feed both the Aspose stream and MailBee.
										byte[] byteArray = Encoding.UTF8.GetBytes(strEML);
										if (byteArray == null)
										{
											iTotFailedEmailsCount++;
											Constants.exporter.FailedEMailsPerFolderCountList[iForIndex]++;
											BeginInvokeOnMainThread(() =>
											{
												UpdateExportStatus();
											});
										}
										else
										{
											var stream = new MemoryStream(byteArray);
											if (stream == null)
											{
												iTotFailedEmailsCount++;
												Constants.exporter.FailedEMailsPerFolderCountList[iForIndex]++;
												BeginInvokeOnMainThread(() =>
												{
													UpdateExportStatus();
												});
											}
											else
											{
												try
												{
													// If Aspose cannot parse the source, the message is
													// counted as failed and skipped without being saved.
													msg = Aspose.Email.MailMessage.Load(stream);
												}
												catch(Exception eL4m)
                                                {
													string strExp = String.Format(ConstantsDll.TWELVE, eL4m);
													LogDll.WriteErrorLog(" " + strExp + " in VC.BSZTO.007");
													iTotFailedEmailsCount++;
													Constants.exporter.FailedEMailsPerFolderCountList[iForIndex]++;
													BeginInvokeOnMainThread(() =>
													{
														UpdateExportStatus();
													});
													continue;
												}
												Aspose.Email.Mapi.MapiMessage mapiMsg = new Aspose.Email.Mapi.MapiMessage();
												try
												{
													// MailMessage.Load has already read this stream to
													// its end, so it is read again from the start. If
													// this load fails, the catch below rebuilds the MAPI
													// message from msg.
													stream.Position = 0;
													mapiMsg = Aspose.Email.Mapi.MapiMessage.Load(stream);
												}
												catch(Exception e44M)
                                                {
													string strFExp = String.Format(ConstantsDll.TWELVE, e44M);
													LogDll.WriteErrorLog(" " + strFExp + " in VC.BSZTO.008");
													try
													{
														MapiConversionOptions mco = new MapiConversionOptions();
														mapiMsg = MapiMessage.FromMailMessage(msg, mco);
													}
													catch(Exception e44C)
                                                    {
														String strFExp1 = String.Format(ConstantsDll.TWELVE, e44C);
														LogDll.WriteErrorLog(" " + strFExp1 + " in VC.BSZTO.009");
														iTotFailedEmailsCount++;
														Constants.exporter.FailedEMailsPerFolderCountList[iForIndex]++;
														BeginInvokeOnMainThread(() =>
														{
															UpdateExportStatus();
														});
														// The message that failed to convert is saved with
														// SaveMessage. Its subject is appended to the
														// folder's failure list, with
														// ConstantsDll.PRODUCTROOTDIR as the separator that
														// the summary later splits on.
														SaveMessage(msg);
														if (Constants.exporter.FailedFilesNamesPerFolderList[iForIndex].Length == 0)
														{
															Constants.exporter.FailedFilesNamesPerFolderList[iForIndex] = msg.Subject;
														}
														else
														{
															Constants.exporter.FailedFilesNamesPerFolderList[iForIndex] = Constants.exporter.FailedFilesNamesPerFolderList[iForIndex] + ConstantsDll.PRODUCTROOTDIR + msg.Subject;
														}
														continue;
													}
												}
												// A MailBee load failure is only logged; the message
												// still goes through the upload steps below.
												MailBee.Mime.MailMessage message = new MailBee.Mime.MailMessage();
												try
												{
													message.LoadMessage(byteArray);
												}
												catch(Exception eLMB)
                                                {
													string strFExp = String.Format(ConstantsDll.TWELVE, eLMB);
													LogDll.WriteErrorLog(" " + strFExp + " in VC.BSZTO.010");
												}

												// A break inside this try leaves the loop over the
												// page's messages. The page-level checks after that
												// loop then decide whether the folder ends.
												try
												{
													if (StopFlag)
													{
														break;
													}

													// Types 24, 25 and 27 use a trial cap of 20 deleted
													// attachments. Every other type uses the per-folder
													// cap of 25 converted messages.
													if (iExportType == 24 || iExportType == 25 || iExportType == 27)
													{
														if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && iTotAttDeletedCount >= 20)
														{
															break;
														}
													}
													else
													{
														try
														{
															if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && Constants.exporter.ConvertedEMailsPerFolderCountList[iForIndex] >= 25)
															{
																break;
															}
														}
														catch (Exception) { }
													}

													// The folder index is captured once, so the counters
													// for this message are written to the folder it came
													// from.
													int CurFolderIndexForWork = iForIndex;
													if (mapiMsg == null)
													{
														iTotFailedEmailsCount++;
														try
														{
															Constants.exporter.FailedEMailsPerFolderCountList[iForIndex]++;
															BeginInvokeOnMainThread(() =>
															{
																UpdateExportStatus();
															});
														}
														catch(Exception eEE)
                                                        {
															string strFExp = String.Format(ConstantsDll.TWELVE, eEE);

															LogDll.WriteErrorLog(" " + strFExp + " in VC.BSZTO.011");
														}
														SaveMessage(msg);
														if (Constants.exporter.FailedFilesNamesPerFolderList[iForIndex].Length == 0)
														{
															Constants.exporter.FailedFilesNamesPerFolderList[iForIndex] = msg.Subject;
														}
														else
														{
															Constants.exporter.FailedFilesNamesPerFolderList[iForIndex] = Constants.exporter.FailedFilesNamesPerFolderList[iForIndex] + ConstantsDll.PRODUCTROOTDIR + msg.Subject;
														}
														continue;
													}
													BeginInvokeOnMainThread(() =>
													{
														UpdateExportStatus();
													});
													// With the filter off, every message passes. If
													// CheckMessageSave throws, passesFilter stays true
													// and the message is exported anyway.
													bool passesFilter = true;
													if(T3C1)
                                                    {
														try
														{
															passesFilter = Constants.exporter.CheckMessageSave(msg, T3C11, nsDate1, nsDate2, T3C12, strFromCtrl, T3C13, T3C14, T3C15, T3C16, T3C17, T3C18, strSubCtrl, dTab3Check1SizeCheckDouble, iTab3Check1SizeCheckType);
														}
														catch (Exception) { }
													}
													if (passesFilter)
													{
														try
														{
															msg.BodyEncoding = Encoding.UTF8;
															// With both options set, the body, HTML body,
															// attachments and linked resources are removed
															// before upload, so only the headers are created in
															// the target.
															if (T3C2 && T3C22)
															{
																msg.Body = "";
																msg.HtmlBody = "";
																try
																{
																	if (msg.Attachments != null && msg.Attachments.Count > 0)
																		msg.Attachments.Clear();
																}
																catch (Exception eCAtt)
                                                                {
																	string strEXP = String.Format(ConstantsDll.TWELVE, eCAtt);
																	LogDll.WriteErrorLog(" " + strEXP + " in VC.BSZTO.012");
																}
																try
																{
																	if (msg.LinkedResources != null && msg.LinkedResources.Count > 0)
																		msg.LinkedResources.Clear();
																}
                                                                catch (Exception eCImg)
                                                                {
																	string strEXP = String.Format(ConstantsDll.TWELVE, eCImg);
																	LogDll.WriteErrorLog(" " + strEXP + " in VC.BSZTO.013");
																}
															}
															if (iExportType == 16)
															{
																try
																{
																	// A message that fails FitsSizeLimit is counted as
																	// failed, saved and listed by subject, and no create
																	// call is made for it.
																	bool fitsSizeLimit = Constants.exporter.FitsSizeLimit(msg);

																	if (!fitsSizeLimit)
																	{
																		Constants.exporter.FailedEMailsPerFolderCountList[CurFolderIndexForWork]++;
																		iTotFailedEmailsCount++;
																		BeginInvokeOnMainThread(() =>
																		{
																			UpdateExportStatus();
																		});
																		try
                                                                        {
																			SaveMessage(msg);
																		}
																		catch (Exception eExp) { }
																		if (Constants.exporter.FailedFilesNamesPerFolderList[iForIndex].Length == 0)
																		{
																			Constants.exporter.FailedFilesNamesPerFolderList[iForIndex] = msg.Subject;
																		}
																		else
																		{
																			Constants.exporter.FailedFilesNamesPerFolderList[iForIndex] = Constants.exporter.FailedFilesNamesPerFolderList[iForIndex] + ConstantsDll.PRODUCTROOTDIR + msg.Subject;
																		}
																		continue;
																	}
																	else
																	{
																		Microsoft.Graph.Models.Message MSGmsg = null;
																		try
																		{
																			// SkipFile turns into StopFlag here. The current
																			// message is still created, and the loops end after
																			// it.
																			if (SkipFile) { StopFlag = true; }
																			if (fitsSizeLimit)
																			{
																				bool blMailRead = false;
																				if (mailBoxEmRead == "1") { blMailRead = true; }
																				// Messages from a folder marked by bAdd go to
																				// CreateMessageMSGraphInDraft, and all others to
																				// CreateMessageMSGraph. Both get the read state and
																				// parentFol.
																				if (bAdd == true)
																				{
																					MSGmsg = Task.Run(() => Constants.exporter.CreateMessageMSGraphInDraft(msg, blMailRead, parentFol)).GetAwaiter().GetResult();
																				}
																				else
																				{
																					MSGmsg = Task.Run(() => Constants.exporter.CreateMessageMSGraph(msg, blMailRead, parentFol)).GetAwaiter().GetResult();
																				}
																				// Creation is retried only once, and only when the
																				// failure was marked as a lost network. If the user
																				// cancelled the prompt (NetNotAvlRes equal to 2),
																				// the job stops instead of retrying.
																				if (MSGmsg == null && ConstantsDll.NetNotAvl == true)
																				{
																					// The wait for the network blocks this worker. A
																					// true result retries the create once with the same
																					// arguments.
																					bool status = RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult();

																					if (status || NetNotAvlRes == 2)
																					{
																						if (NetNotAvlRes == 2) { StopFlag = true; }
																						else
                                                                                        {
																							if (bAdd == true)
																							{
																								MSGmsg = Task.Run(() => Constants.exporter.CreateMessageMSGraphInDraft(msg, blMailRead, parentFol)).GetAwaiter().GetResult();
																							}
																							else
                                                                                            {
																								MSGmsg = Task.Run(() => Constants.exporter.CreateMessageMSGraph(msg, blMailRead, parentFol)).GetAwaiter().GetResult();
																							}
																						}
																					}
																				}
																				// Only a non-null Graph message counts as converted.
																				// The count goes to the folder captured in
																				// CurFolderIndexForWork.
																				if (MSGmsg != null)
																				{
																					try
																					{
																						Constants.exporter.ConvertedEMailsPerFolderCountList[CurFolderIndexForWork]++;
																						iTotConvertedEmailsCount++;
																						BeginInvokeOnMainThread(() =>
																						{
																							UpdateExportStatus();
																						});
																					}
																					catch (Exception eC10)
																					{
																						string strFExp = String.Format(ConstantsDll.TWELVE, eC10);
																						LogDll.WriteErrorLog(" " + strFExp + " in VC.BSZTO.014");
																					}
																				}
																			}
																		}
																		catch (Exception eC9)
																		{
																			string strFExp = String.Format(ConstantsDll.TWELVE, eC9);

																			LogDll.WriteErrorLog(" " + strFExp + " in VC.BSZTO.015");
																		}
																		// A null result, from a failed create, a throw or a
																		// cancelled retry, is counted as failed. The message
																		// is saved and its subject added to the folder's
																		// failure list.
																		if (MSGmsg == null)
																		{
																			Constants.exporter.FailedEMailsPerFolderCountList[CurFolderIndexForWork]++;
																			iTotFailedEmailsCount++;
																			BeginInvokeOnMainThread(() =>
																			{
																				UpdateExportStatus();
																			});
																			SaveMessage(msg);
																			if (Constants.exporter.FailedFilesNamesPerFolderList[iForIndex].Length == 0)
																			{
																				Constants.exporter.FailedFilesNamesPerFolderList[iForIndex] = msg.Subject;
																			}
																			else
																			{
																				Constants.exporter.FailedFilesNamesPerFolderList[iForIndex] = Constants.exporter.FailedFilesNamesPerFolderList[iForIndex] + ConstantsDll.PRODUCTROOTDIR + msg.Subject;
																			}
																		}
																	}
																}
																catch (Exception eC8)
																{
																	string strFExp = String.Format(ConstantsDll.TWELVE, eC8);
																	LogDll.WriteErrorLog(" " + strFExp + " in VC.BSZTO.016");
																}
															}
															// Types 17 and 23 follow the same size check,
															// create, retry and counting steps as type 16, with
															// their own error tags.
															if (iExportType == 17 || iExportType == 23)
															{
																try
																{
																	bool fitsSizeLimit = Constants.exporter.FitsSizeLimit(msg);

																	if (!fitsSizeLimit)
																	{
																		Constants.exporter.FailedEMailsPerFolderCountList[CurFolderIndexForWork]++;
																		iTotFailedEmailsCount++;
																		BeginInvokeOnMainThread(() =>
																		{
																			UpdateExportStatus();
																		});
																		try
                                                                        {
																			SaveMessage(msg);
																		}
																		catch (Exception eExp) { }
																		if (Constants.exporter.FailedFilesNamesPerFolderList[iForIndex].Length == 0)
																		{
																			Constants.exporter.FailedFilesNamesPerFolderList[iForIndex] = msg.Subject;
																		}
																		else
																		{
																			Constants.exporter.FailedFilesNamesPerFolderList[iForIndex] = Constants.exporter.FailedFilesNamesPerFolderList[iForIndex] + ConstantsDll.PRODUCTROOTDIR + msg.Subject;
																		}
																		continue;
																	}
																	else
																	{
																		Microsoft.Graph.Models.Message MSGmsg = null;
																		try
																		{
																			if (SkipFile) { StopFlag = true; }
																			if (fitsSizeLimit)
																			{
																				bool blMailRead = false;
																				if(mailBoxEmRead=="1") { blMailRead = true; }
																			    if (bAdd == true)
																			    {
																				    MSGmsg = Task.Run(() => Constants.exporter.CreateMessageMSGraphInDraft(msg, blMailRead, parentFol)).GetAwaiter().GetResult();
																			    }
																			    else
																			    {
																				    MSGmsg = Task.Run(() => Constants.exporter.CreateMessageMSGraph(msg, blMailRead, parentFol)).GetAwaiter().GetResult();
																			    }
																			    if (MSGmsg == null && ConstantsDll.NetNotAvl == true)
																				{
																					bool status = RetryUntilNetworkRestoredAsync().GetAwaiter().GetResult();

																					if (status || NetNotAvlRes == 2)
																					{
																						if (NetNotAvlRes == 2) { StopFlag = true; }
																						else
																						{
																							if (bAdd == true)
																							{
																								MSGmsg = Task.Run(() => Constants.exporter.CreateMessageMSGraphInDraft(msg, blMailRead, parentFol)).GetAwaiter().GetResult();
																							}
																							else
																							{
																								MSGmsg = Task.Run(() => Constants.exporter.CreateMessageMSGraph(msg, blMailRead, parentFol)).GetAwaiter().GetResult();
																							}
																						}
																					}
																				}
																				if (MSGmsg != null)
																				{
																					try
																					{
																						Constants.exporter.ConvertedEMailsPerFolderCountList[CurFolderIndexForWork]++;
																						iTotConvertedEmailsCount++;
																						BeginInvokeOnMainThread(() =>
																						{
																							UpdateExportStatus();
																						});
																					}
																					catch (Exception eC7)
																					{
																						string strFExp = String.Format(ConstantsDll.TWELVE, eC7);
																						LogDll.WriteErrorLog(" " + strFExp + " in VC.BSZTO.017");
																					}
																				}
																			}
																		}
																		catch (Exception eC6)
																		{
																			string strFExp = String.Format(ConstantsDll.TWELVE, eC6);
																			LogDll.WriteErrorLog(" " + strFExp + " in VC.BSZTO.018");
																		}
																		if (MSGmsg == null)
																		{
																			Constants.exporter.FailedEMailsPerFolderCountList[CurFolderIndexForWork]++;
																			iTotFailedEmailsCount++;
																			BeginInvokeOnMainThread(() =>
																			{
																				UpdateExportStatus();
																			});
																			SaveMessage(msg);
																			if (Constants.exporter.FailedFilesNamesPerFolderList[iForIndex].Length == 0)
																			{
																				Constants.exporter.FailedFilesNamesPerFolderList[iForIndex] = msg.Subject;
																			}
																			else
																			{
																				Constants.exporter.FailedFilesNamesPerFolderList[iForIndex] = Constants.exporter.FailedFilesNamesPerFolderList[iForIndex] + ConstantsDll.PRODUCTROOTDIR + msg.Subject;
																			}
																		}
																	}
																}
																catch (Exception eC5)
																{
																	string strFExp = String.Format(ConstantsDll.TWELVE, eC5);

																	LogDll.WriteErrorLog(" " + strFExp + " in VC.BSZTO.019");
																}
															}

															//MESSAGES INTERMIDIATE PROGRESS

															try
															{
																// With ProgressValue 25 at folder index 1, and the
																// third of 10 messages, the bar reads 25 + 3 × 2.5 =
																// 32.5.
																IntermediateProgress = CurFolderIndexForWork * ProgressValue + (iCurMsgCount) * (ProgressValue / Constants.exporter.TotEMailsPerFolderCountList[CurFolderIndexForWork]);
																BeginInvokeOnMainThread(() =>
																{
																	UpdateIntermediateProgressBar();
																});
															}
															catch (Exception eSv)
                                                            {
																String strFExp = String.Format(ConstantsDll.TWELVE, eSv);
																LogDll.WriteErrorLog(" " + strFExp + " in VC.BSZTO.020");
															}
															if (StopFlag)
															{
																break;
															}
														}
														catch (Exception eSkipV)
														{
															string strFExp = String.Format(ConstantsDll.TWELVE, eSkipV);

															LogDll.WriteErrorLog(" " + strFExp + " in VC.BSZTO.021");
														}
													}
												}
												catch(Exception eSkip)
                                                {
													string strFExp = String.Format(ConstantsDll.TWELVE, eSkip);

													LogDll.WriteErrorLog(" " + strFExp + " in VC.BSZTO.022");
												}
												try
												{
													// This update runs for every parsed message,
													// filtered or not, using the live iForIndex.
													IntermediateProgress = iForIndex * ProgressValue + (iCurMsgCount) * (ProgressValue / Constants.exporter.TotEMailsPerFolderCountList[iForIndex]);
													BeginInvokeOnMainThread(() =>
													{
														UpdateIntermediateProgressBar();
													});
												}
												catch (Exception eSv)
												{
													String strFExp = String.Format(ConstantsDll.TWELVE, eSv);
													LogDll.WriteErrorLog(" " + strFExp + " in VC.BSZTO.023");
												}
											}
										}
									}

								}
								// Stopping ends paging for the folder, and the status block below
								// then records it as stopped.
								if (StopFlag)
								{
									break;
								}
								try
								{
									if (ConstantsDll.strProdTypeG == ConstantsDll.TWOFIVE && Constants.exporter.ConvertedEMailsPerFolderCountList[iForIndex] >= 25)
									{
										break;
									}
								}
								catch (Exception) { }
								// start moves forward by the number of messages read on this page.
								// A page shorter than pagesize means the folder has no more pages.
								ConstantsDll.start = ConstantsDll.start + num1;
								if (num1 < ConstantsDll.pagesize)
								{
									break;
								}
								iFlag1 = 0;
							}
						}

						// Status is chosen in order: stopped first, then a failed page request
						// (iFlag1 equal to 2), then completed. An empty page result also counts as
						// completed.
						if (StopFlag)
						{
							Constants.exporter.ExportedStatusList[iForIndex] = ConstantsDll.SEVENEIGHT;
						}
						else if (iFlag1 == 2)
						{
							Constants.exporter.ExportedStatusList[iForIndex] = ConstantsDll.SEVENNINE;
						}
						else
						{
							Constants.exporter.ExportedStatusList[iForIndex] = ConstantsDll.SEVENFIVE;
						}
						// The overall bar jumps to the end of this folder's share. With 4 folders,
						// finishing index 1 gives 50.
						Progress = ProgressValue * (iForIndex + 1);

						BeginInvokeOnMainThread(() =>
						{
							UpdateProgressBar();
						});

						LogDll.WriteLog(ConstantsDll.FOUREIGHT + Constants.exporter.inputListFin[iForIndex]);
						LogDll.WriteLog(ConstantsDll.EIGHTTWO + Constants.exporter.ConvertedEMailsPerFolderCountList[iForIndex]);
						LogDll.WriteLog(ConstantsDll.EIGHTTHREE + Constants.exporter.FailedEMailsPerFolderCountList[iForIndex]);
						if (Constants.exporter.FailedFilesNamesPerFolderList[iForIndex].Length > 0)
						{
							// Splits the joined subjects on the same separator used when they were
							// appended, and logs them numbered from 1.
							string[] files = Constants.exporter.FailedFilesNamesPerFolderList[iForIndex].Split(ConstantsDll.PRODUCTROOTDIR);
							LogDll.WriteLog("Failed Messages : ");
							int j = 1;
							foreach (var item in files)
							{
								LogDll.WriteLog(j + " : " + item);
								j++;
							}
							LogDll.WriteLog("\n");
						}
						LogDll.WriteLog(ConstantsDll.EIGHTFIVE + Constants.exporter.TotEMailsPerFolderCountList[iForIndex]);
						LogDll.WriteLog(ConstantsDll.SIX);
						LogDll.WriteLog(ConstantsDll.FOUR);
						// iCurMsgFilesCount counts folders that went through export and leaves out
						// skipped ones.
						iCurMsgFilesCount++;


						// END: EXPORT
						iForIndex++;
					}
				}

				// The two main-thread calls queued next run in order: the summary alert comes up
				// before the button is enabled.
				bMainThreadComplete = true;

				BeginInvokeOnMainThread(() =>
				{
					MainThreadCompleteProc();
				});

				BeginInvokeOnMainThread(() => {
					EnableStartBackupButton();
				});
			}
			catch (Exception e)
			{
				// An unexpected error ends the run with no summary alert. It is only logged, and
				// the start button is enabled again.
				String strFExp = String.Format(ConstantsDll.TWELVE, e);
				LogDll.WriteErrorLog(" " + strFExp + " in VC.BSZTO.024");

				BeginInvokeOnMainThread(() => {
					EnableStartBackupButton();
				});
			}
		}

	}
}

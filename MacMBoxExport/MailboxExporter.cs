/*
 * Holds shared state and helpers for a mail export run on macOS. It probes the host by running
 * system_profiler, loads the Aspose licences, hashes a character-masked string with MD5, and keeps
 * a product config file in which each line is stored encrypted. ActivateLic drives the config
 * helpers in a fixed order: CreateConfigFile creates or empties a file, AddEntryInToConfigFile
 * appends one encrypted line per call, and ReadEntryFromConfigFile decrypts the lines back until
 * it finds its key. A set of per-folder result lists shares one folder index; ClearFolderLists
 * resets them and AddSkippedFolder fills one slot. CheckMessageSave tests a message against the
 * enabled filter checks, and FitsSizeLimit tests it against a fixed cap; both use the estimate
 * from GetMessageSize.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Aspose.Email.Storage.Pst;
using Aspose.Email.Storage.Mbox;
namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        public List<string> ToList = new List<string>();
        public List<string> CcList = new List<string>();
        public List<string> BccList = new List<string>();
        public List<string> BodyList = new List<string>();
        public List<string> OfficeAdminUserList = new List<string>();
        /// <summary>
        /// FromListF through BccListF are cleared and refilled with lower-cased addresses on each
        /// CheckMessageSave call, so they only describe the message checked last.
        /// </summary>
        public List<string> FromListF = new List<string>();
        public List<string> ToListF = new List<string>();
        public List<string> CcListF = new List<string>();
        public List<string> BccListF = new List<string>();
        public List<string> BodyListF = new List<string>();
        public List<string> inputListFin = new List<string>();
        public List<string> inputListFinFIDDll = new List<string>();
        public List<int> inputListFinArchFlag = new List<int>();
        public List<string> inputListFinRoot = new List<string>();
        public List<string> inputListAEmail = new List<string>();
        public List<string> inputListFidAd = new List<string>();
        public List<int> TotEMailsPerFolderCountList = new List<int>();
        public List<string> inputListFinUserEmail = new List<string>();
        public List<string> strMailbox = new List<string>();
        public List<string> BodyListSource = new List<string>();
        /// <summary>
        /// ConvertedEMailsPerFolderCountList, DeletedAttPerFolderCountList,
        /// FailedEMailsPerFolderCountList, FailedFilesNamesPerFolderList and ExportedStatusList
        /// share one index: entry i belongs to folder i. Each of them therefore needs one entry per
        /// folder, or the lists drift out of line.
        /// </summary>
        public List<int> ConvertedEMailsPerFolderCountList = new List<int>();
        public List<string> FailedFilesNamesPerFolderList = new List<string>();
        public List<int> DeletedAttPerFolderCountList = new List<int>();
        public List<int> FailedEMailsPerFolderCountList = new List<int>();
        public List<string> ExportedStatusList = new List<string>();
        public List<FolderInfo> inputListFinPSTFolderInfo = new List<FolderInfo>();
        public List<string> inputListFinOLMFolderInfo = new List<string>();
        public List<MboxrdStorageWriter> inputListFinMBOXFileInfo = new List<MboxrdStorageWriter>();
        public List<String> inputListFinCSVFolderInfo = new List<string>();
        public List<String> inputListFinCSVAttFolderInfo = new List<string>();
        public List<MboxrdStorageWriter> inputListFinTBFileInfo = new List<MboxrdStorageWriter>();
        public string MailBeeDelimeterDest;
        public bool sourceLoginFlag;
        
        /// <summary>
        /// A header block for a UTF-8 HTML part with base64 transfer encoding. It ends after the
        /// last header line, so a blank line must come before the body, and the body must be base64
        /// encoded to match.
        /// </summary>
        public string strContentsDll = "Content-Type: text/html;charset=\"utf-8\"\r\nContent-Transfer-Encoding: base64\r\n";
        /// <summary>
        /// Opens an HTML document that declares UTF-8 and stops just after &lt;body&gt;. The
        /// content and the closing body and html tags have to be appended to it.
        /// </summary>
        public string bdyDll = "<html>\n<head>\n<meta http-equiv='Content-Type' content='text/html; charset=utf-8'>\n</head>\n<body>";
        /// <summary>
        /// A multipart body. After the preamble it opens a part on boundary ABCD, which nests a
        /// multipart/mixed with boundary ABCDE. That holds a base64 plain-text note and then the
        /// headers and blank line of a base64 text/calendar part. The encoded calendar data and the
        /// closing ABCDE and ABCD boundaries must follow, and ABCD must be declared in the message
        /// headers placed before it.
        /// </summary>
        public string strContentsCalDll = "This is a MIME encoded message\r\n\r\n--ABCD\r\nContent-Type: multipart/mixed;boundary=ABCDE\r\n\r\n--ABCDE\r\nContent-Type: text/plain;charset=\"utf-8\"\r\nContent-Transfer-Encoding: base64\r\n\r\nUGxlYXNlIHZpZXcgbWUgaW4gYSBjYWxlbmRhciB2aWV3ZXIgb3IgV2ViIGJyb3dzZXIgZm9yIHRoZSBiZXN0IHZpZXdpbmcgZXhwZXJpZW5jZS4gRG93bmxvYWQgYXR0YWNobWVudCB0byB2aWV3IGluIGEgY2FsZW5kYXIgdmlld2VyLg==\r\n\r\n--ABCDE\r\nContent-Type: text/calendar;charset=\"utf-8\";\r\nContent-Transfer-Encoding: base64\r\n\r\n";
        /// <summary>
        /// Same layout as the calendar block, with a text/vcard part in place of the calendar part.
        /// The base64 vCard data and both closing boundaries must follow it.
        /// </summary>
        public string strContentsConDll = "This is a MIME encoded message\r\n\r\n--ABCD\r\nContent-Type: multipart/mixed;boundary=ABCDE\r\n\r\n--ABCDE\r\nContent-Type: text/plain;charset=\"utf-8\"\r\nContent-Transfer-Encoding: base64\r\n\r\nUGxlYXNlIHZpZXcgbWUgaW4gYSBjb250YWN0IHZpZXdlciBvciBXZWIgYnJvd3NlciBmb3IgdGhlIGJlc3Qgdmlld2luZyBleHBlcmllbmNlLiBEb3dubG9hZCBhdHRhY2htZW50IHRvIHZpZXcgaW4gYSBjb250YWN0IHZpZXdlci4=\r\n\r\n--ABCDE\r\nContent-Type: text/vcard;charset=\"utf-8\";\r\nContent-Transfer-Encoding: base64\r\n\r\n";
        public bool IsAppleSiliconHardware()
        {
            // Any failure to start or read the tool lands in the catch and gives false, for
            // example where the path does not exist.
            try
            {
                var p = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = "/usr/sbin/system_profiler",
                        Arguments = "-detailLevel mini",
                        RedirectStandardOutput = true,
                        UseShellExecute = false,
                        CreateNoWindow = true
                    }
                };
                p.Start();
                // Output is read to the end before WaitForExit. Waiting first could hang, because
                // the child blocks once the redirected pipe buffer fills.
                string output = p.StandardOutput.ReadToEnd().Trim();
                p.WaitForExit();
                // The hardware overview names an Apple silicon chip on a line such as "Chip: Apple M1".
                return output.Contains("Chip: Apple M");
            }
            catch
            {
                //If anything fails, fail as safely as possible and assume Intel.
                return false;
            }
        }

        /// <summary>
        /// Returns 2 when system_profiler ran and its output was parsed, and 4 when any step threw.
        /// The four ref strings are cleared first, so on failure they stay empty. On success, a key
        /// missing from the output gives "" through GetValue.
        /// </summary>
        public int GetMcInfoSw(ref string OS, ref string BV, ref string CN, ref string UN)
        {
            OS = "";
            BV = "";
            CN = "";
            UN = "";
            int sMac = 0;
            try
            {
                //Run process to retrieve the hardware info
                Process process = Process.Start(new ProcessStartInfo()
                {
                    FileName = "/usr/sbin/system_profiler",
                    UseShellExecute = false,
                    Arguments = "-detailLevel mini -timeout 5",
                    RedirectStandardOutput = true,
                    StandardOutputEncoding = Encoding.UTF8
                });
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();

                var info = new Dictionary<string, string>();

                //Extract key-value pairs from the output
                foreach (string line in output.Split('\n'))
                {
                    if (line.Contains(":"))
                    {
                        // Splitting at the first colon only keeps any further colons inside the
                        // value. For example, "Time since boot: 1:02" gives the key "Time since
                        // boot" and the value "1:02". Both parts are trimmed, and a key seen twice
                        // keeps its last value because the indexer overwrites.
                        string[] parts = line.Split(new[] { ':' }, 2);
                        if (parts.Length == 2)
                        {
                            info[parts[0].Trim()] = parts[1].Trim();
                        }
                    }
                }

                //Store the hardware info of interest
                OS = GetValue(info, "Software Version");
                BV = GetValue(info, "Boot ROM Version");
                CN = GetValue(info, "Computer Name");
                UN = GetValue(info, "User Name");
                sMac = 2;
            }
            catch (Exception)
            {
                sMac = 4;
            }
            return sMac;
        }

        /// <summary>
        /// Maps a missing key to an empty string instead of letting the indexer throw
        /// KeyNotFoundException.
        /// </summary>
        public string GetValue(Dictionary<string, string> info, string key)
        {
            if (!info.ContainsKey(key))
                return "";
            return info[key];
        }

        public void ReadEncodedLic()
        {
            try
            {
                // The base64 text is decoded, read as a UTF-8 string, turned back into bytes and
                // handed to SetLicense as a stream. Each licence has its own try block, so an
                // error while loading the Email licence does not stop the Words licence from being
                // tried.
                byte[] decbuffLSCR = Convert.FromBase64String("ASPOSE_LICENSE_BASE64_PLACEHOLDER");
                string strDecLSCR = Encoding.UTF8.GetString(decbuffLSCR);
                Stream streamTextLSCR = new MemoryStream(Encoding.UTF8.GetBytes(strDecLSCR));
                Aspose.Email.License licens = new Aspose.Email.License();
                licens.SetLicense(streamTextLSCR);
            }
            catch (Exception e)
            {
            }
            try
            {
                byte[] decbuffLSCR = Convert.FromBase64String("ASPOSE_LICENSE_BASE64_PLACEHOLDER");
                string strDecLSCR = Encoding.UTF8.GetString(decbuffLSCR);
                Stream streamTextLSCR = new MemoryStream(Encoding.UTF8.GetBytes(strDecLSCR));
                Aspose.Words.License licens = new Aspose.Words.License();
                licens.SetLicense(streamTextLSCR);
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Gives the MD5 digest as 32 lowercase hex digits. "x2" pads each byte to two digits, so
        /// 0x0A becomes "0a" and the length stays fixed. On an exception, such as a null array, it
        /// logs the error and returns "".
        /// </summary>
        public string GetMD5Hash(byte[] byteInput)
        {
            try
            {

                byte[] tmpHash = new MD5CryptoServiceProvider().ComputeHash(byteInput);

                StringBuilder sb = new StringBuilder();
                //Hash is a single hexadecimal number.
                for (int i = 0; i < tmpHash.Length; i++)
                    sb = sb.Append(tmpHash[i].ToString("x2"));
                return sb.ToString();
            }
            catch (Exception ex)
            {
                string errMsg = string.Format("GetMD5Hash():An error occurred while trying to AddEntryInToConfigFile\n" +
                            "Message : {0}", ex);
                LogDll.WriteErrorLog(@"" + errMsg + ".");
                return "";
            }
        }

        /// <summary>
        /// String overload: the text becomes bytes through ASCII, so each character outside ASCII
        /// turns into '?'. Strings that differ only in such characters, like "é" and "ü", therefore
        /// hash alike.
        /// </summary>
        public string GetMD5Hash(string strInput)
        {
            try
            {
                Byte[] originalBytes = Encoding.ASCII.GetBytes(strInput);
                Byte[] tmpHash = new MD5CryptoServiceProvider().ComputeHash(originalBytes);
                StringBuilder sb = new StringBuilder();
                //Hash is a single hexadecimal number.
                for (int i = 0; i < tmpHash.Length; i++)
                    sb = sb.Append(tmpHash[i].ToString("x2"));

                //Return the MD5 hash.
                return sb.ToString();
            }
            catch (Exception ex)
            {
                string errMsg = string.Format("GetMD5Hash():An error occurred while trying to AddEntryInToConfigFile\n" +
                            "Message : {0}", ex);
                bool isLogWritten = LogDll.WriteErrorLog(@"" + errMsg + ".");
                return "";
            }
        }

        /// <summary>
        /// Masks each character, then hashes the result. Each char is XORed with iHashCode cast to
        /// char, so only its low 16 bits count, and then ConstantsDll.newKeyChar is added. For
        /// example, 'a' (97) with iHashCode 3 gives 97 ^ 3 = 98 before the addition. The masked
        /// chars are UTF-8 encoded and passed to GetMD5Hash.
        /// </summary>
        public string GetEncryptedEmail(string strEmailAdd, int iHashCode)
        {
            try
            {
                char key = (char)iHashCode;
                int length = strEmailAdd.Length;
                char[] passArray = new char[length];

                for (int count = 0; count < length; count++)
                {
                    int currentCharInASCII = strEmailAdd[count] ^ key;
                    currentCharInASCII = currentCharInASCII + ConstantsDll.newKeyChar;
                    passArray[count] = (char)currentCharInASCII;
                }

                byte[] inputByteArr = Encoding.UTF8.GetBytes(passArray);
                string sMD5 = GetMD5Hash(inputByteArr);

                // GetMD5Hash returns "" on failure and 32 characters otherwise, so this check
                // passes a failed hash on as "". A null address throws inside the loop and is
                // caught, which also gives "".
                if (sMD5.Length < 4)
                {
                    return "";
                }
                return sMD5;
            }
            catch (Exception ex)
            {
                string errMsg = string.Format("GetMD5Hash():An error occurred while trying to AddEntryInToConfigFile\n" +
                            "Message : {0}", ex);
                bool isLogWritten = LogDll.WriteErrorLog(@"" + errMsg + ".");
                return "";
            }
        }

        public bool ActivateLic(int iLicType, string em, string li)
        {
            // The config path is ApplicationData/PRODUCTROOTDIR/PRODUCTNAMEDIR/CONFIGFILE.
            // CreateConfigFile, AddEntryInToConfigFile and ReadEntryFromConfigFile build the same
            // folder on their own, so all of them must stay in step.
            string mainFolder = "";
            mainFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData, System.Environment.SpecialFolderOption.DoNotVerify) +
            "/" + ConstantsDll.PRODUCTROOTDIR +
            "/" + ConstantsDll.PRODUCTNAMEDIR;
            string fileFullPath = mainFolder + "/" + ConstantsDll.CONFIGFILE;


            // With no config yet, the new content is written straight under its final name.
            if (!System.IO.File.Exists(fileFullPath))
            {
                if (CreateNewConfigFileWithLicKey(ConstantsDll.CONFIGFILE, iLicType, em, li) == (int)UtilityExitCodes.exitOperationFailed)
                {
                    return false;
                }
            }
            else
            {
                // With a config present, the new content is first written under a free temporary
                // name, so the current file stays untouched until the copy is complete. The loop
                // starts on the existing config path, so its first pass always builds the
                // counter-1 name. It stops at the first counter whose file is missing; for
                // example, if 1 and 2 are taken, 3 is used.
                int iTmpCounter = 1;
                string filePathWithExtn = fileFullPath;
                string tmpCopyFile = "";
                while (System.IO.File.Exists(filePathWithExtn))
                {
                    // tmpCopyFile starts with "/", so the joined paths contain a double slash,
                    // which Unix path resolution treats as one.
                    tmpCopyFile = "/" + ConstantsDll.configFileBkpPfx + iTmpCounter.ToString() + ConstantsDll.configFileBkpExt;
                    filePathWithExtn = mainFolder + "/" + tmpCopyFile;
                    iTmpCounter = iTmpCounter + 1;
                }

                if (CreateNewConfigFileWithLicKey(tmpCopyFile, iLicType, em, li) == (int)UtilityExitCodes.exitOperationSucceeded)
                {
                    try
                    {
                        // Only one "_bkp" copy is kept. The old one is removed first because
                        // File.Move throws when its target already exists, and the rename below
                        // would then fail.
                        if (System.IO.File.Exists(fileFullPath + "_bkp"))
                        {
                            System.IO.File.Delete(fileFullPath + "_bkp");
                        }
                    }
                    catch (Exception ex)
                    {
                        string errMsg = string.Format("ClearAllPlugins():An error occurred while trying to DeletePluginData\n" +
                            "Message : {0}", ex);
                        bool isLogWritten = LogDll.WriteErrorLog("" + errMsg + "Ignored");
                        return false;
                    }
                    System.IO.File.Move(fileFullPath, fileFullPath + "_bkp");
                    // After the rename the config path should be free, and the temporary file is
                    // moved into it. If the path still exists, that file is deleted and the config
                    // is rebuilt in place under its final name.
                    if (!System.IO.File.Exists(fileFullPath))
                    {
                        System.IO.File.Move(mainFolder + "/" + tmpCopyFile, fileFullPath);
                    }
                    else
                    {
                        try
                        {
                            System.IO.File.Delete(fileFullPath);
                        }
                        catch (Exception ex)
                        {
                            string errMsg = string.Format("ClearAllPlugins():An error occurred while trying to DeletePluginData\n" +
                                "Message : {0}", ex);
                            bool isLogWritten = LogDll.WriteErrorLog("" + errMsg + "Couldnt access file.");
                            return false;
                        }

                        if (CreateNewConfigFileWithLicKey(ConstantsDll.CONFIGFILE, iLicType, em, li) != (int)UtilityExitCodes.exitOperationSucceeded)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Creates or empties strFile, then appends three encrypted lines in order. The first is
        /// PRODUCTDISPLAYLABEL joined to the licence-type keyword by COMMA_CHAR_STR, then em, then
        /// li. It returns exitApplicationWithError if an exception escapes.
        /// </summary>
        public int CreateNewConfigFileWithLicKey(string strFile, int iLicType, string em, string li)
        {
            try
            {
                if (CreateConfigFile(strFile) == (int)UtilityExitCodes.exitOperationFailed)
                {
                    return (int)UtilityExitCodes.exitOperationFailed;
                }

                string iLicTypeForEMail = "";
                // The demo check stands apart from the trial/full chain below. When iLicType
                // matches none of the constants, the keyword stays empty and the first line ends
                // in the comma.
                if (iLicType == ConstantsDll.LIC_TYPE_DEMO)
                {
                    iLicTypeForEMail = ConstantsDll.LIC_EMAIL_KEY_TYPE_DEMO;
                }
                if (iLicType == ConstantsDll.LIC_TYPE_TRIAL)
                {
                    iLicTypeForEMail = ConstantsDll.LIC_EMAIL_KEY_TYPE_TRIAL;
                }
                else if (iLicType == ConstantsDll.LIC_TYPE_FULL)
                {
                    iLicTypeForEMail = ConstantsDll.LIC_EMAIL_KEY_TYPE_FULL;
                }

                int iAddEntryLicTypeColSucceed = this.AddEntryInToConfigFile(strFile, ConstantsDll.PRODUCTDISPLAYLABEL + ConstantsDll.COMMA_CHAR_STR + iLicTypeForEMail);
                if (iAddEntryLicTypeColSucceed == (int)UtilityExitCodes.exitOperationFailed)
                {
                    return (int)UtilityExitCodes.exitOperationFailed;
                }

                int iAddEntryEmailSucceed = this.AddEntryInToConfigFile(strFile, em);
                int iAddEntryLicSucceed = this.AddEntryInToConfigFile(strFile, li);
                return (int)UtilityExitCodes.exitOperationSucceeded;
            }
            catch (Exception ex)
            {
                string errMsg = string.Format("CreateNewWenFileWithLicKey():An error occurred while trying to CreateLicFile\n" +
                    "Message : {0}", ex);
                bool isLogWritten = LogDll.WriteErrorLog("" + errMsg + ".");
                return (int)UtilityExitCodes.exitApplicationWithError;
            }
        }

        /// <summary>
        /// The product folder is created first when missing, since FileStream does not create
        /// directories. FileMode.Create then truncates an existing file to zero length, so any
        /// earlier entries in strFileName are lost.
        /// </summary>
        public int CreateConfigFile(string strFileName)
        {
            try
            {
                string mainFolder = "";
                mainFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData, System.Environment.SpecialFolderOption.DoNotVerify) +
                "/" + ConstantsDll.PRODUCTROOTDIR +
                "/" + ConstantsDll.PRODUCTNAMEDIR;
                if (!System.IO.Directory.Exists(mainFolder))
                {
                    System.IO.DirectoryInfo di = System.IO.Directory.CreateDirectory(mainFolder);
                }
                string fileFullPath = mainFolder + "/" + strFileName;
                FileStream fr = new System.IO.FileStream(fileFullPath, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                System.IO.StreamWriter sr = new System.IO.StreamWriter(fr);
                sr.Close();
                fr.Close();
            }
            catch (Exception ex)
            {
                string errMsg = string.Format("CreateConfigFile():An error occurred while trying to CreateConfigFile\n" +
                        "Message : {0}", ex);
                bool isLogWritten = LogDll.WriteErrorLog("" + errMsg + ".");
                return (int)UtilityExitCodes.exitOperationFailed;
            }
            return (int)UtilityExitCodes.exitOperationSucceeded;
        }

        /// <summary>
        /// this function appends the string given, encrypted, to the config file
        /// </summary>
        /// <param name="strFileName">name of the config file in the product folder</param>
        /// <param name="strData">string, which has to be put in config file</param>
        /// <returns>exitOperationSucceeded on success, exitOperationFailed on error</returns>
        public int AddEntryInToConfigFile(string strFileName, string strData)
        {
            try
            {
                string mainFolder = "";
                mainFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData, System.Environment.SpecialFolderOption.DoNotVerify) +
                "/" + ConstantsDll.PRODUCTROOTDIR +
                "/" + ConstantsDll.PRODUCTNAMEDIR;
                string fileFullPath = mainFolder + "/" + strFileName;
                // FileMode.Append creates the file if it is absent, but not its folder, so a
                // missing product folder makes this call fail. Each call adds exactly one line,
                // holding the text Security.Encrypt returns.
                FileStream fr = new System.IO.FileStream(fileFullPath, System.IO.FileMode.Append, System.IO.FileAccess.Write);
                System.IO.StreamWriter sr = new System.IO.StreamWriter(fr);
                string encryTxt = Security.Encrypt(strData, ConstantsDll.ENC_DEC_KEY);
                sr.WriteLine(encryTxt);
                sr.Close();
                fr.Close();
            }
            catch (Exception ex)
            {
                string errMsg = string.Format("AddEntryInToConfigFile():An error occurred while trying to AddEntryInToConfigFile\n" +
                        "Message : {0}", ex);
                LogDll.WriteErrorLog("" + errMsg + ".");
                return (int)UtilityExitCodes.exitOperationFailed;
            }
            return (int)UtilityExitCodes.exitOperationSucceeded;
        }

        /// <summary>
        /// reads the value stored after the key in the config file
        /// </summary>
        /// <returns>the value, or an empty string if the file or key is missing</returns>
        public string ReadEntryFromConfigFile()
        {
            string strDesiredKeyOnly = "pwd=";
            
            string mainFolder = "";
            // Despite its name, this variable holds the full config file path, not the folder.
            mainFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData, System.Environment.SpecialFolderOption.DoNotVerify) +
            "/" + ConstantsDll.PRODUCTROOTDIR +
            "/" + ConstantsDll.PRODUCTNAMEDIR + 
            "/" + ConstantsDll.CONFIGFILE;
            if (!System.IO.File.Exists(mainFolder))
            {
                return "";
            }
            string strLine = "";
            string strValue = "";
            try
            {
                string fileFullPath = mainFolder;
                StreamReader objStreamReader = new StreamReader(new System.IO.FileStream(fileFullPath, System.IO.FileMode.Open, System.IO.FileAccess.Read));
                while ((strLine = objStreamReader.ReadLine()) != null)
                {
                    // Lines are decrypted one by one, and the first one containing "pwd=" wins.
                    // Substring drops the first four characters, so a line "pwd=abc" gives "abc".
                    // A read or decryption error is logged and ends the search with "".
                    string strDecryptedLine = Security.Decrypt(strLine, ConstantsDll.ENC_DEC_KEY);
                    if (strDecryptedLine.Contains(strDesiredKeyOnly))
                    {
                        strValue = strDecryptedLine.Substring(strDesiredKeyOnly.Length);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                string errMsg = string.Format("ReadEntryFromConfigFile():An error occurred while trying to ReadEntryFromConfigFile\n" +
                        "Message : {0}", ex);
                LogDll.WriteErrorLog("" + errMsg + ".");
                strValue = "";
            }
            return strValue;
        }

        /// <summary>
        /// Names the export type for the log.
        /// </summary>
        public string GetExportTypeString(int exportType)
        {
            // For example, 16 gives "Microsoft 365 (16)" and 5 gives "Export (5)".
            return (exportType == 16 || exportType == 17 || exportType == 23 ? "Microsoft 365" : "Export") + " (" + exportType + ")";
        }

        /// <summary>
        /// Records folder i as skipped for being empty in every per-folder list, so the lists stay
        /// in line with the folder index.
        /// </summary>
        public void AddSkippedFolder(int i, int exportType)
        {
            // Insert shifts later entries up and throws ArgumentOutOfRangeException when i exceeds
            // the list's Count. Folders must therefore be recorded at positions the lists have
            // already reached.
            ConvertedEMailsPerFolderCountList.Insert(i, 0);
            DeletedAttPerFolderCountList.Insert(i, 0);
            FailedEMailsPerFolderCountList.Insert(i, 0);
            FailedFilesNamesPerFolderList.Insert(i, "");
            // Export types 24, 25 and 27 get ONEONETHREE as their status; all other types get
            // FOURNINE.
            ExportedStatusList.Insert(i, exportType == 24 || exportType == 25 || exportType == 27 ? ConstantsDll.ONEONETHREE : ConstantsDll.FOURNINE);
        }

        /// <summary>
        /// Empties the per-folder lists before a new export.
        /// </summary>
        public void ClearFolderLists()
        {
            // Only the five lists that AddSkippedFolder fills are cleared; the other fields keep
            // their contents across exports.
            ConvertedEMailsPerFolderCountList.Clear();
            DeletedAttPerFolderCountList.Clear();
            FailedEMailsPerFolderCountList.Clear();
            FailedFilesNamesPerFolderList.Clear();
            ExportedStatusList.Clear();
        }

        /// <summary>
        /// The filter: true when the message passes every check that is on: its date within
        /// nsDate1..nsDate2 (T3C11); the address strFromCtrl as its sender (T3C12) or among its
        /// To, Cc or Bcc (T3C13..T3C15); strSubCtrl in its subject (T3C16) or body (T3C17); its
        /// size at most dSize KB, MB or GB for iSizeType 0, 1 or 2 (T3C18).
        /// </summary>
        public bool CheckMessageSave(Aspose.Email.MailMessage msg, bool T3C11, Foundation.NSDate nsDate1, Foundation.NSDate nsDate2, bool T3C12, string strFromCtrl, bool T3C13, bool T3C14, bool T3C15, bool T3C16, bool T3C17, bool T3C18, string strSubCtrl, double dSize, int iSizeType)
        {
            // The window runs from midnight of nsDate1's day up to, but not including, midnight
            // after nsDate2's day, so the end day counts in full. With both dates on the same day,
            // all of that day passes.
            if (T3C11 && (msg.Date < ((DateTime)nsDate1).Date || msg.Date >= ((DateTime)nsDate2).Date.AddDays(1)))
                return false;
            // The address lists are rebuilt from this message before any address check runs.
            // Addresses are lower-cased as they are collected.
            FromListF.Clear();
            ToListF.Clear();
            CcListF.Clear();
            BccListF.Clear();
            if (msg.From != null)
                FromListF.Add(msg.From.Address.ToLower());
            foreach (Aspose.Email.MailAddress a in msg.To)
                ToListF.Add(a.Address.ToLower());
            foreach (Aspose.Email.MailAddress a in msg.CC)
                CcListF.Add(a.Address.ToLower());
            foreach (Aspose.Email.MailAddress a in msg.Bcc)
                BccListF.Add(a.Address.ToLower());
            // Each address check that is turned on must pass. One trimmed, lower-cased address is
            // used for the sender check and for each recipient check alike.
            string address = (strFromCtrl ?? "").Trim().ToLower();
            if ((T3C12 && !FindFileInFromFList(address)) || (T3C13 && !FindFileInToFList(address)) || (T3C14 && !FindFileInCcFList(address)) || (T3C15 && !FindFileInBccFList(address)))
                return false;
            string text = (strSubCtrl ?? "").Trim();
            // An empty search text matches every subject and body, since IndexOf returns 0 for "".
            if (T3C16 && (msg.Subject ?? "").IndexOf(text, StringComparison.OrdinalIgnoreCase) < 0)
                return false;
            // The body check searches the plain and HTML bodies joined into one string.
            if (T3C17 && ((msg.Body ?? "") + (msg.BodyHtml ?? "")).IndexOf(text, StringComparison.OrdinalIgnoreCase) < 0)
                return false;
            // The limit is dSize times 1024 to the power iSizeType + 1. For example, dSize 2 with
            // iSizeType 1 gives 2 × 1,048,576 = 2,097,152.
            return !T3C18 || GetMessageSize(msg) <= dSize * Math.Pow(1024, iSizeType + 1);
        }

        /// <summary>
        /// True when the message fits the 25 MB a target message may hold; a larger one is
        /// counted failed and saved instead.
        /// </summary>
        public bool FitsSizeLimit(Aspose.Email.MailMessage msg)
        {
            // 25 × 1024 × 1024 = 26,214,400. The comparison uses GetMessageSize's estimate, not
            // the size of the encoded message.
            return GetMessageSize(msg) <= 25L * 1024 * 1024;
        }

        long GetMessageSize(Aspose.Email.MailMessage msg)
        {
            // Adds the character counts of the plain and HTML bodies to each attachment's Size.
            // Headers and encoding overhead are not counted, and each body character counts as one
            // whatever its encoded byte length.
            long size = (msg.Body ?? "").Length + (msg.BodyHtml ?? "").Length;
            foreach (Aspose.Email.Attachment a in msg.Attachments)
                size += a.Size;
            return size;
        }
    }
}

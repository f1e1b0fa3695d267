/*
 * Reads and appends lines of an encrypted config file kept under the user's roaming
 * application-data folder, where each line is encrypted and decrypted on its own.
 * ReadLicFromConfigFile reads the first three lines by position as type, email and licence.
 * CheckProductType scans every line for the product-label prefix and maps the value after it to a
 * product code. AddEntryInToConfigFile encrypts one string and appends it as a new last line, so
 * the positional reader depends on the order of earlier appends. All three build the same path and
 * log exceptions instead of rethrowing.
 */
using System;
using System.IO;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        /// <summary>
        /// The three ref values are cleared before any file access, so callers see empty strings on
        /// every early return. Result is CONFIGFILENOTPRESENT when the file is missing, LICFOUND
        /// only when a type was read, and LICNOTFOUND otherwise, including after an exception.
        /// </summary>
        public int ReadLicFromConfigFile(ref string type, ref string email, ref string lic)
        {
            email = string.Empty;
            lic = string.Empty;
            type = string.Empty;
            // The type is whatever follows this "label," prefix. For a first line of label + "," +
            // "X", the cut at the prefix length leaves "X".
            string toCheckString = ConstantsDll.PRODUCTDISPLAYLABEL + ConstantsDll.COMMA_CHAR_STR;
            try
            {
                // DoNotVerify returns the path even when the folder does not exist, so a missing
                // folder shows up as a missing file below.
                string filePath = Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData, System.Environment.SpecialFolderOption.DoNotVerify) +
                    ConstantsDll.WINFWD_CHAR_STR + ConstantsDll.PRODUCTROOTDIR +
                    ConstantsDll.WINFWD_CHAR_STR + ConstantsDll.PRODUCTNAMEDIR + ConstantsDll.WINFWD_CHAR_STR + ConstantsDll.CONFIGFILE;

                if (!File.Exists(filePath)) //check if config file exists
                {
                    return ConstantsDll.CONFIGFILENOTPRESENT;
                }
                else
                {
                    FileStream configfilestream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                    StreamReader streamreader = new StreamReader(configfilestream);
                    string strLine = null;
                    // Counts lines read so far; lines after the third are still decrypted but
                    // change nothing.
                    int iHandle = 0;
                    while ((strLine = streamreader.ReadLine()) != null)
                    {
                        string strDecrptedLine = Security.Decrypt(
                                                    strLine, ConstantsDll.ENC_DEC_KEY);
                        if (iHandle == ConstantsDll.LINE_ZERO)
                        {
                            if (strDecrptedLine.Contains(toCheckString))
                            {
                                type = strDecrptedLine.Substring(toCheckString.Length);
                            }
                        }
                        if (iHandle == ConstantsDll.LINE_ONE)
                        {
                            email = strDecrptedLine;
                        }
                        if (iHandle == ConstantsDll.LINE_TWO)
                        {
                            lic = strDecrptedLine;
                        }
                        iHandle = iHandle + ConstantsDll.INCR_BY_ONE;
                    }
                    streamreader.Close();
                    // Success depends on the type alone; email and licence may still be empty.
                    if (type.Length > ConstantsDll.PZERO)
                    {
                        return ConstantsDll.LICFOUND;
                    }
                }
            }
            catch (Exception e)
            {
                string str = string.Format(ConstantsDll.EXCEPTION_MSG, e);
                bool bRet = LogDll.WriteErrorLog(ConstantsDll.CLASSDLLLOGHEAD + str + ConstantsDll.CONFIGFILEREAD);
            }
            return ConstantsDll.LICNOTFOUND;
        }

        /// <summary>
        /// Returns PRODUCTSAVE or PRODUCTSTR for the first labelled line whose value matches,
        /// CONFIGFILENOTPRESENT otherwise, and PRODUCTISNONE only after an exception.
        /// </summary>
        public int CheckProductType()
        {
            try
            {
                string filePath = Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData, System.Environment.SpecialFolderOption.DoNotVerify) +
                    ConstantsDll.WINFWD_CHAR_STR + ConstantsDll.PRODUCTROOTDIR +
                    ConstantsDll.WINFWD_CHAR_STR + ConstantsDll.PRODUCTNAMEDIR + ConstantsDll.WINFWD_CHAR_STR + ConstantsDll.CONFIGFILE;
                // Starting from CONFIGFILENOTPRESENT means an existing file with no matching line
                // returns the same code as a missing file.
                int retVal = ConstantsDll.CONFIGFILENOTPRESENT;
                if (!File.Exists(filePath)) //check if config file exists
                {
                    return retVal;
                }
                else
                {
                    FileStream configfilestream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                    StreamReader streamreader = new StreamReader(configfilestream);
                    string strLine = null;
                    while ((strLine = streamreader.ReadLine()) != null)
                    {
                        string strDecrptedLine = Security.Decrypt(
                                                    strLine, ConstantsDll.SECURITY_KEY);
                        if (strDecrptedLine.Contains(ConstantsDll.PRODUCTDISPLAYLABEL + ConstantsDll.COMMA_CHAR_STR))
                        {
                            // Takes the text after the first comma: for "L,V" the comma sits at
                            // index 1, and adding one skips it, leaving "V".
                            string productnameContacts = strDecrptedLine.Substring(
                                        strDecrptedLine.IndexOf(ConstantsDll.COMMA_CHAR_STR) + ConstantsDll.INCR_BY_ONE);
                            if (productnameContacts == ConstantsDll.PRODUCTDISPLAYLABELSAVE)
                            {
                                retVal = ConstantsDll.PRODUCTSAVE;
                                // Stops at the first recognised value, so later labelled lines
                                // cannot override it.
                                break;
                            }
                            else if (productnameContacts == ConstantsDll.PRODUCTDISPLAYLABELSTR)
                            {
                                retVal = ConstantsDll.PRODUCTSTR;
                                break;
                            }
                        }
                    }
                    streamreader.Close();
                    return retVal;
                }
            }
            catch (Exception e)
            {
                string str = string.Format(ConstantsDll.EXCEPTION_MSG, e);
                LogDll.WriteErrorLog(ConstantsDll.CLASSDLLLOGHEAD + str + ConstantsDll.CONFIGFILEREADPRODUCT);
            }
            return ConstantsDll.PRODUCTISNONE;
        }

        /// <summary>
        /// Appends one encrypted line; Append mode creates the file when absent, but a missing
        /// folder throws and is only logged.
        /// </summary>
        public void AddEntryInToConfigFile(string strData)
        {
            try
            {
                FileStream configfilestream = new FileStream(
                    Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData, System.Environment.SpecialFolderOption.DoNotVerify) +
                            ConstantsDll.WINFWD_CHAR_STR + ConstantsDll.PRODUCTROOTDIR +
                            ConstantsDll.WINFWD_CHAR_STR + ConstantsDll.PRODUCTNAMEDIR + ConstantsDll.WINFWD_CHAR_STR + ConstantsDll.CONFIGFILE,
                            FileMode.Append, FileAccess.Write);
                StreamWriter streamwriter = new StreamWriter(configfilestream);
                string strEncryptedLine = Security.Encrypt(strData, ConstantsDll.SECURITY_KEY);
                streamwriter.WriteLine(strEncryptedLine);
                // Closing the writer flushes the encrypted line to disk.
                streamwriter.Close();
                configfilestream.Close();
            }
            catch (Exception e)
            {
                // The caller gets no signal that the write failed; the failure only reaches the
                // error log.
                string str = string.Format(ConstantsDll.EXCEPTION_MSG, e);
                LogDll.WriteErrorLog(ConstantsDll.CLASSDLLLOGHEAD + str + ConstantsDll.ADDPAGECOUNTTOCONFIG);
            }
        }
    }
}

/*
 * Holds the update wizard's shared static state, plus helpers that load images, identify the
 * attached scanner and build an output byte buffer. GetScannerInfo reads GLOBALS values from the
 * INI file named by ScannerIniFile and opens the scanner through Init. It queries the scanner's
 * device strings and then matches its PID against the INI sections. Its results go into the static
 * properties here and into ScannerData, ScannerState and WizardState, so ScannerIniFile must be
 * set before the call and other pages read those fields after it. CyteRenStringToBufferOut packs a
 * string as a length byte, a STR_DESC type byte and UTF-16LE text.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using INIUtilities;
using CyteRen;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System;

namespace UpdateWizard
{
    public static class WizardData
    {
        /// <summary>
        /// Resolves path against the location of the application's resource assembly and shows a
        /// message box and returns null on any failure during initialisation.
        /// </summary>
        public static BitmapImage CreateBMImage(string path)
        {
            var bitmapImage = new BitmapImage();

            try
            {
                bitmapImage.BeginInit();
                bitmapImage.CacheOption = BitmapCacheOption.Default;

                // The assembly path is the base URI, so a relative path such as "img/a.png"
                // resolves to a file beside the executable rather than to the working directory.
                var myUri = new Uri(System.Windows.Application.ResourceAssembly.Location);
                bitmapImage.UriSource = new Uri(myUri, path);
                bitmapImage.EndInit();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message.ToString(), "Unable to display image");

                return null;
            }

            return bitmapImage;
        }

        public static Image CreateImage(string path)
        {
            // Source is null when CreateBMImage failed, which gives an empty 80x80 image rather
            // than an exception.
            var img = new Image { Width = 80, Height = 80, Source = CreateBMImage(path)};

            return img;
        }
        /// <summary>
        /// Cast to int and passed to GetDeviceInfo as the selector, so the order fixes the values:
        /// Manuf is 0 through Description 5, and reordering changes which string is queried.
        /// </summary>
        public enum DevInfo
        {
            Manuf,
            Product,
            Serial,
            ProducutID,
            Driver,
            Description
        };
        public static byte numBytesBufferOut { get; set; }
        public static bool IsProgrammed { get; set; }
        public static bool IsRestarted { get; set; }
        public static bool IsVerified { get; set; }
        public static bool IsListed { get; set; }
        public static bool Upgraded;
        public static ushort FoundScannerFamily { get; set; }
        public static ushort Language_Id;
        public static ushort Vend_Id;

        public static ushort SectionIndex { get; set; }
        public static ushort FWFileLength { get; set; }
        public static string SelectedSection { get; set; }
        public static string SelectedModel { get; set; }
        public static string FoundScannerPID { get; set; }
        public static string FoundScannerSerialNumber { get; set; }
        public static string FoundScannerString { get; set; }
        public static string FoundScannerSection { get; set; }
        public static string FoundScannerModel { get; set; }
        public static string SupportFile { get; set; }
        public static string I2CFile { get; set; }
        public static byte[] BufferOut = new byte[200];
        public static int BufferOutIndex;

        private static string scannerIniFile = string.Empty;

        public static string ScannerIniFile
        {
            get { return scannerIniFile; }
            set { scannerIniFile = value; }
        }

        public static string[] SectionList { get; set; }

        /// <summary>
        /// The value written as the second byte of every buffer from CyteRenStringToBufferOut,
        /// after the length byte.
        /// </summary>
        const byte STR_DESC = 3;
        public static int DataStringLength;

        public enum ParamInfo
        {
            DataStart,
            DataLength
        };

        public static byte[] I2CBuff;

        public static string[] FoundScannerKey { get; set; }

        public static List<KeyValuePair<string, string>> SectionKeys;
        public static List<KeyValuePair<string, string>> ModelSection;
         #region Get Scanner Information

        /// <summary>
        /// Returns false only when the scanner cannot be opened or reports no PID; an unlisted or
        /// unclassified scanner still returns true, with the outcome in ScannerState.
        /// </summary>
        public static bool GetScannerInfo()
        {
            IniFile myIni;
            Init myScanner = new Init();
            ushort sectionCounter = 0;

            if ((myIni = new IniFile(ScannerIniFile)) == null)
            {
                MessageBox.Show("Error loading INI file");
            }

            // Missing keys read as 0, and Language_Id is passed with every GetDeviceInfo query
            // below.
            Language_Id = (ushort)myIni.GetInt16("GLOBALS", "LANGUAGE_ID", 0);
            Vend_Id = (ushort)myIni.GetInt16("GLOBALS", "VEND_ID", 0);

            if(!myScanner.OpenScanner()) return false;

            try
            {
                // A missing PID closes the scanner and ends the search with false, before any
                // other device field or catalogue entry is read.
                ScannerData.PID = myScanner.GetDeviceInfo((int)DevInfo.ProducutID, Language_Id);

                if (String.IsNullOrEmpty(ScannerData.PID))
                {
                    throw new CyteRenException("Cant find an appropriate device driver");
                }
            }
            catch (CyteRenException)
            {
                myScanner.CloseScanner();
                return false;
            }

            ScannerData.Manf = myScanner.GetDeviceInfo((int)DevInfo.Manuf, Language_Id);
            ScannerData.Model = myScanner.GetDeviceInfo((int)DevInfo.Product, Language_Id);
            ScannerData.SN = myScanner.GetDeviceInfo((int)DevInfo.Serial, Language_Id);

            char[] splitter = {' ' };

            // The serial string is split on single spaces, so "AB12 rev 00123" gives model "AB12"
            // and serial "00123"; with fewer than three tokens the serial becomes empty, and
            // doubled spaces yield empty tokens that shift the positions.
            FoundScannerKey = myScanner.GetDeviceInfo((int)DevInfo.Serial, Language_Id).Split(splitter);


            FoundScannerModel = FoundScannerKey[0];
            
            try
            {
                FoundScannerSerialNumber = FoundScannerKey[2];

            }

             catch (IndexOutOfRangeException)
            {
                FoundScannerSerialNumber = string.Empty;
            }


            SectionList = myIni.GetSectionNames();

            //Attempt to identify the scanner by searching the 
            //.ini file for a matching PID from the inserted scanner
            foreach (string section in SectionList)
            {

                // Replaced for every section, so after the loop it holds the keys of the last
                // section visited; ModelSection keeps the matched one.
                SectionKeys = myIni.GetSectionValuesAsList(section);
                

                foreach (KeyValuePair<string, string> mykvp in SectionKeys)
                {
                  
                    //Identify the scanner by searching the 
                    //PID value found in the scanner ini file

                    if (mykvp.Key.StartsWith("PID") || mykvp.Key.StartsWith("OldPID"))
                    {

                        if (mykvp.Value == ScannerData.PID)
                        {
                            FoundScannerPID = ScannerData.PID;
                            IsListed = true;
                            FoundScannerSection = section;
                            ModelSection = myIni.GetSectionValuesAsList(section);
                            SectionIndex = sectionCounter;
                        }
                    }
                    else if (section != FoundScannerSection) continue;

                    // A key named exactly as the model token, and not a picture, firmware or Old
                    // entry, supplies the description string for the found scanner.
                    if (!mykvp.Key.StartsWith("PICTURE")
                        && !mykvp.Key.StartsWith("FIRMWARE")
                        & !mykvp.Key.Contains("Old")
                        && mykvp.Key == FoundScannerModel)
                    {
                        
                        FoundScannerString = mykvp.Value;
                    }
                }

                // Counted after the section is processed, so SectionIndex is the zero-based
                // position of the matching section in SectionList.
                ++sectionCounter;
                // Sections listed after GLOBALS are never searched.
                if (section == "GLOBALS") break;
                
            }

            ScannerState.Found = false;
            ScannerState.OldStyle = false;
            // Determine if we should look for WIN 2000/ XP or 
            // an XP/ Vista/ Win 7 scanner.
            foreach (string section in SectionList)
            {
                // Only sections that define both OldPID and PID take part; a match on either sets
                // Found and records both PIDs in WizardState, and the last matching section wins.
                string OldPID = myIni.GetString(section, "OldPID", "");
                string NewPID = myIni.GetString(section, "PID", "");

                if (string.IsNullOrEmpty(OldPID) || string.IsNullOrEmpty(NewPID)) continue;

                if (ScannerData.PID == OldPID)
                {
                    ScannerState.OldStyle = true;
                }
                else if (ScannerData.PID == NewPID) 
                {
                    ScannerState.OldStyle = false;
                }
                else continue;

                ScannerState.Found = true;
                WizardState.OldPID = OldPID;
                WizardState.NewPID = NewPID;
            }

            if (!ScannerState.Found)
            {
                // Fallback when no section defines both PIDs: the PID is read as hex, so "0045"
                // (69, below 0x60) or "8663" counts as old style, while "0060" does not.
                if (Int32.Parse(ScannerData.PID, NumberStyles.HexNumber) < 0x0060 ||
                    Int32.Parse(ScannerData.PID, NumberStyles.HexNumber) == 0x8663)
                {
                    ScannerState.OldStyle = true;
                }
            }
            

            

            // The four messages cover every combination of Found and OldStyle; FoundScannerSection
            // is appended only when Found is set.
            if (ScannerState.Found && ScannerState.OldStyle)
            {
                ScannerState.Message = "Found a Windows 2000 / Windows XP compatible " + 
                    FoundScannerSection;
            }
            else if (ScannerState.Found)
            {
                ScannerState.Message = "Found a Windows XP/ Windows Vista / Windows 7 compatible " +
                    FoundScannerSection;
            }
            else if (ScannerState.OldStyle )
            {
                ScannerState.Message = 
                    "Could not identify the type of Windows 2000 / Windows XP compatible scanner";
            }
            else
            {
                ScannerState.Message = 
                    "Could not identify the type of Windows XP/ Windows Vista / Windows 7 compatible scanner";
            }

            //Close the scanner driver
            myScanner.CloseScanner();

            return true;
            
        }
        #endregion

        
        #region Conversion Routines

        /// <summary>
        /// Example: "AB" gives 6 bytes: 6, STR_DESC, 0x41, 0, 0x42, 0. The length is stored as a
        /// byte, so a string of 127 characters gives 256, which wraps to 0.
        /// </summary>
        public static byte[] CyteRenStringToBufferOut(string StringIn)
        {
            byte[] myOut = new byte[(StringIn.Length * 2) + 2];

            // Encoding.Unicode is UTF-16LE with two bytes per char, so Length*2 copies the whole
            // encoding into the space after the two header bytes.
            Buffer.BlockCopy(Encoding.Unicode.GetBytes(StringIn), 
                0, myOut,2,StringIn.Length*2);
            myOut[0] = (byte)myOut.Length;
            // Records the packed length for later users of the buffer; it holds the same wrapped
            // byte value as myOut[0].
            DataStringLength = myOut[0];
            myOut[1] = STR_DESC;

            return myOut;
        }
        #endregion
    }
}

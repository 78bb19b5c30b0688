/*
 * Lists the models of the section chosen on page 2 and preselects one: the model picked earlier,
 * or else the model whose value matches the found scanner. The user also types a serial number
 * here. While the page is loaded, a one-second DispatcherTimer switches Program and Go Back on or
 * off from the serial text, ScannerState.OldStyle and WizardData.Upgraded. Program loads the
 * section's firmware file into WizardData.I2CBuff and builds a length-prefixed, checksummed block
 * in WizardData.BufferOut before opening PageFunction4. Go Back opens PageFunction4 with the old
 * PID and no buffer. Changing the selection updates WizardData, and reselecting the preselected
 * row restores the values read at load.
 */
namespace UpdateWizard
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Navigation;
    using System.Windows.Threading;

    /// <summary>
    /// Interaction logic for pagefunction3.xaml
    /// </summary>
    public partial class PageFunction3 : PageFunction<string>
    {
        /// <summary>
        /// Written as the type byte that follows the length byte of the language block.
        /// </summary>
        private const byte STR_DESC = 0x03;

        private CyteRen.Init Scanner;
        private INIUtilities.IniFile CyteRenIni;
        private ListBoxItem lbi;
        /// <summary>
        /// Number of non-model keys in ModelSection; added to a list row to find that model's entry
        /// in the section.
        /// </summary>
        private int FirstModelIndex;
        /// <summary>
        /// List row of the model preselected at load.
        /// </summary>
        private int IndexRead;
        /// <summary>
        /// Upgraded and SelectedModel as they were at load, restored when the preselected row is
        /// chosen again.
        /// </summary>
        private bool UpgradedRead;
        private string SelectedModelRead;
        /// <summary>
        /// File path from the section's FIRMWARE key, read when Program is clicked.
        /// </summary>
        private string Firmware;

        private DispatcherTimer polling;

        public PageFunction3()
        {
            this.InitializeComponent();
            this.DataContext = new UpdateWizard.ViewModel();

            Scanner = new CyteRen.Init();
            polling = new DispatcherTimer();
            polling.Tick += new EventHandler(polling_Tick);
            // Ticks every second while enabled; Loaded enables the timer and Unloaded disables it.
            polling.Interval = new TimeSpan(0, 0, 0, 1);
        }

        private void PageFunction3_Loaded(object sender, RoutedEventArgs e)
        {

            CurrentState.Text = ScannerState.Message;
            PlannedAction.Text = WizardState.Message;

            this.imgModel.Source = WizardData.CreateBMImage(@"Glyphs\SN-Plate-Ref.png");
            this.imgSerNum.Source = WizardData.CreateBMImage(@"Glyphs\SN-Plate-SerNum.png");

            // Resets the write position in the shared output buffer.
            WizardData.BufferOutIndex = 0;

            // Starts from the found scanner's PID; this is replaced by the section's PID below
            // when an upgrade is planned.
            ScannerData.PID = WizardData.FoundScannerPID;
            // Re-derives the section name from the index page 2 stored.
            WizardData.SelectedSection = WizardData.SectionList[WizardData.SectionIndex];

            //***   Load INI file
            if ((CyteRenIni = new INIUtilities.IniFile(WizardData.ScannerIniFile)) == null)
            {
                MessageBox.Show("Error loading INI file");
            }

            // Clear Models List
            FirstModelIndex = 0;
            if (this.listboxModels.HasItems)
            {
                this.listboxModels.Items.Clear();
            }


            polling.IsEnabled = true;

            // Load Models
            foreach (var kvp in WizardData.ModelSection)
            {
                // Keys with these prefixes are section settings, not models, so they are left out
                // of the list and counted in FirstModelIndex. For example, PICTURE, PID, FIRMWARE
                // and OldPID ahead of models A and B give FirstModelIndex 4, and row 1 (B) maps to
                // entry 5.
                if (!kvp.Key.StartsWith("PICTURE") && !kvp.Key.StartsWith("PID") && !kvp.Key.StartsWith("FIRMWARE") && !kvp.Key.StartsWith("Old"))
                {
                    lbi = new ListBoxItem();
                    lbi.Content = kvp.Key;

                    this.listboxModels.Items.Add(lbi);

                    // Main Line. Selected model overrules found model in database
                    if (!string.IsNullOrEmpty(WizardData.SelectedModel))
                    {
                        if (kvp.Key == WizardData.SelectedModel)
                        {
                            IndexRead = listboxModels.Items.IndexOf(lbi);

                            this.listboxModels.ScrollIntoView(lbi);
                        }
                    }
                    else
                    {
                        // With no earlier choice, the model whose value equals the found scanner's
                        // string is preselected.
                        if (kvp.Value == WizardData.FoundScannerString)
                        {
                            // Found scanner
                            IndexRead = listboxModels.Items.IndexOf(lbi);

                            this.listboxModels.ScrollIntoView(lbi);
                        }
                    }
                }
                else
                {
                    FirstModelIndex++;
                }
            }

            // If values are there in INI, relevant keys should be present. Otherwise default to ""
            WizardState.NewPID = CyteRenIni.GetString(WizardData.SelectedSection, "PID", "");
            WizardState.OldPID = CyteRenIni.GetString(WizardData.SelectedSection, "OldPID", "");

            if (WizardData.Upgraded)
            {
                ScannerData.PID = WizardState.NewPID;
            }


            Firmware = CyteRenIni.GetString(WizardData.SelectedSection, "FIRMWARE", "");

            // Holds the scanned serial, or the text kept by Back on an earlier visit.
            tbSerial.Text = WizardData.FoundScannerSerialNumber;
            tbSerial.SelectAll();
            tbSerial.Focus();

            // What choosing the model read again restores.
            UpgradedRead = WizardData.Upgraded;
            SelectedModelRead = WizardData.SelectedModel;

            this.listboxModels.SelectedIndex = IndexRead;

            // Initial button state; the polling timer reapplies these rules every second.
            if (ScannerState.OldStyle)
            {
                this.btnGoBack.IsEnabled = false;
                this.btnProgram.IsEnabled = true;
            }
            else
            {
                this.btnGoBack.IsEnabled = true;
                this.btnProgram.IsEnabled = false;
            }

        }

        #region Event Handlers
        // ===============================================================================
        // EVENT HANDLERS
        // ===============================================================================


        private void listboxModels_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A section without a PID leaves WizardData untouched whatever row is chosen.
            if (string.IsNullOrEmpty(WizardState.NewPID))
            {
                return;
            }

            // Any row other than the preselected one becomes the chosen model and counts as an
            // upgrade.
            if (this.listboxModels.SelectedIndex != IndexRead)
            {
                ListBoxItem foo = (ListBoxItem)listboxModels.SelectedItem;
                WizardData.SelectedModel = (string)foo.Content;
                WizardData.Upgraded = true;
            }
            else
            {
                WizardData.SelectedModel = SelectedModelRead;
                WizardData.Upgraded = UpgradedRead;
            }
        }

        private void PageFunction3_Unloaded(object sender, RoutedEventArgs e)
        {
            // Loaded starts the polling again when the page is shown once more.
            polling.IsEnabled = false;
        }

        private void listboxModels_MouseEnter(object sender, MouseEventArgs e)
        {
            this.imgModel.Visibility = Visibility.Visible;
            this.imgSerNum.Visibility = Visibility.Hidden;
        }

        private void tbSerial_MouseEnter(object sender, MouseEventArgs e)
        {
            this.imgModel.Visibility = Visibility.Hidden;
            this.imgSerNum.Visibility = Visibility.Visible;
        }

        private void tbSerial_GotFocus(object sender, RoutedEventArgs e)
        {
            this.imgModel.Visibility = Visibility.Hidden;
            this.imgSerNum.Visibility = Visibility.Visible;

            tbSerial.SelectAll();
        }


        /// <summary>
        /// Rules in order: an empty serial disables both buttons, and an old-style scanner always
        /// allows only Program. Otherwise a planned upgrade enables Program, and no upgrade enables
        /// Go Back.
        /// </summary>
        private void polling_Tick(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(tbSerial.Text))
            {
                this.btnProgram.IsEnabled = false;
                this.btnGoBack.IsEnabled = false;

                return;
            }

            if (ScannerState.OldStyle)
            {
                this.btnProgram.IsEnabled = true;
                this.btnGoBack.IsEnabled = false;
                return;
            }

            if (WizardData.Upgraded)
            {
                this.btnProgram.IsEnabled = true;
                this.btnGoBack.IsEnabled = false;
            }
            else
            {
                this.btnProgram.IsEnabled = false;
                this.btnGoBack.IsEnabled = true;
            }
        }

        private void btnProgram_Click(object sender, RoutedEventArgs e)
        {
            // Marks this run as writing new data; Go Back sets it to false instead.
            WizardState.Upgrade = true;

            WizardData.I2CFile = Firmware;

            FileStream FW = new FileStream(WizardData.I2CFile, FileMode.Open, FileAccess.Read);
            BinaryReader binReader = new BinaryReader(FW);
            WizardData.FWFileLength = (UInt16)new FileInfo(WizardData.I2CFile).Length;
            // Reads the whole firmware file into the shared buffer, with the length taken from
            // FileInfo.
            WizardData.I2CBuff = binReader.ReadBytes(WizardData.FWFileLength);
            binReader.Close();
            FW.Close();

            ScannerData.PID = WizardState.NewPID;

            // Builds BufferOut only on this path; Go Back navigates without it.
            SetBufferForUpgrade();

            PageFunction4 p4 = new PageFunction4();
            p4.Return += new ReturnEventHandler<string>(p4_Return);
            this.NavigationService.Navigate(p4);
        }

        private void SetBufferForUpgrade()
        {
            int BuffCount = 0;
            string[] ModelInfoArray = new string[2];

            // List row of the chosen model, mapped to its section entry through FirstModelIndex.
            int Index = listboxModels.SelectedIndex;

            // For selected model, get attributes
            string[] SectionKeys = CyteRenIni.GetKeyNames(WizardData.SelectedSection);
            WizardData.ModelSection = CyteRenIni.GetSectionValuesAsList(WizardData.SectionList[WizardData.SectionIndex]);
            // Entry = FirstModelIndex + row, which holds only when every setting key precedes the
            // models in the section.
            string foo = WizardData.ModelSection[FirstModelIndex + Index].Value;
            // The value is split on ';'; fields 1 and 2 are used as manufacturer and model.
            ModelInfoArray = foo.Split(';');
            ScannerData.Manf = ModelInfoArray[1];
            ScannerData.Model = ModelInfoArray[2];

            string temp = " SN " + tbSerial.Text;
            // Key name plus serial; for example, key M100 and serial 12345 give "M100 SN 12345".
            string temp2 = SectionKeys[FirstModelIndex + Index] + temp;
            ScannerData.SN = temp2;

            // Keeps the typed serial so a later visit shows it again.
            WizardData.FoundScannerSerialNumber = tbSerial.Text;

            // VID
            byte[] VID = BitConverter.GetBytes((short)WizardData.Vend_Id);
            // The two VID bytes, in machine byte order, go to offsets 2 and 3. Bytes 0 and 1 are
            // left for the count and 0x00 written at the end, so writing continues at offset 4.
            Buffer.BlockCopy(VID, 0, WizardData.BufferOut, VID.Length, VID.Length);
            BuffCount += VID.Length;
            WizardData.BufferOutIndex = VID.Length + 2;


            // PID
            Buffer.SetByte(WizardData.BufferOut, WizardData.BufferOutIndex++, Convert.ToByte(ScannerData.PID.Substring(2, 2), 16));
            BuffCount++;
            Buffer.SetByte(WizardData.BufferOut, WizardData.BufferOutIndex++, 0x00);
            BuffCount++;


            // Language string
            byte[] BlockCopyLanguage = BitConverter.GetBytes((short)WizardData.Language_Id);
            // Four-byte block: length 4, the STR_DESC byte, then the two language ID bytes. It
            // fills offsets 6 to 9 and sets DataStringLength to 4.
            byte[] DataToWrite = new byte[BlockCopyLanguage.Length + 2];
            DataToWrite[0] = (byte)DataToWrite.Length;
            WizardData.DataStringLength = DataToWrite[0];
            DataToWrite[1] = STR_DESC;
            Buffer.BlockCopy(BlockCopyLanguage, 0, DataToWrite, 2, 2);
            Buffer.BlockCopy(DataToWrite, 0, WizardData.BufferOut, WizardData.BufferOutIndex, WizardData.DataStringLength);
            BuffCount += WizardData.DataStringLength;
            WizardData.BufferOutIndex += WizardData.DataStringLength;

            // Manufacturer
            Buffer.BlockCopy(WizardData.CyteRenStringToBufferOut(ModelInfoArray[1]), 0, WizardData.BufferOut, WizardData.BufferOutIndex, WizardData.DataStringLength);
            BuffCount += WizardData.DataStringLength;
            WizardData.BufferOutIndex += WizardData.DataStringLength;

            // Model
            Buffer.BlockCopy(WizardData.CyteRenStringToBufferOut(ModelInfoArray[2]), 0, WizardData.BufferOut, WizardData.BufferOutIndex, WizardData.DataStringLength);
            BuffCount += WizardData.DataStringLength;
            WizardData.BufferOutIndex += WizardData.DataStringLength;

            // Section name
            Buffer.BlockCopy(WizardData.CyteRenStringToBufferOut(temp2), 0, WizardData.BufferOut, WizardData.BufferOutIndex, WizardData.DataStringLength);
            BuffCount += WizardData.DataStringLength;
            WizardData.BufferOutIndex += WizardData.DataStringLength;

            // BuffCount always equals BufferOutIndex - 2, the bytes written after the two-byte
            // header. The byte cast keeps only its low eight bits.
            Buffer.SetByte(WizardData.BufferOut, 0, (byte)BuffCount);
            Buffer.SetByte(WizardData.BufferOut, 1, 0x00);
            // Counts the checksum byte that follows the data.
            WizardData.numBytesBufferOut = (byte)(WizardData.BufferOutIndex + 1);

            byte checksum = 0;
            // Sums bytes 2 to BufferOutIndex - 1 modulo 256. The negation makes data plus checksum
            // total 0 modulo 256; for example, a sum of 0x37 gives ~0x37 = 0xC8, then 0xC9, and
            // 0x37 + 0xC9 = 0x100.
            for (int i = 0; i < (WizardData.BufferOutIndex - 2); i++)
            {
                checksum += WizardData.BufferOut[i + 2];
            }
            checksum = (byte)~checksum;
            checksum = (byte)(checksum + 1);

            // The checksum sits directly after the data; BufferOutIndex itself is not advanced.
            WizardData.BufferOut[WizardData.BufferOutIndex] = checksum;
        }

        private void btnGoBack_Click(object sender, RoutedEventArgs e)
        {
            WizardState.Upgrade = false;
            // Go Back returns the device to the section's old PID and skips building the buffer.
            ScannerData.PID = WizardState.OldPID;

            PageFunction4 p4 = new PageFunction4();
            p4.Return += new ReturnEventHandler<string>(p4_Return);
            this.NavigationService.Navigate(p4);
        }


        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            // Saving the serial lets page 3 show it again after the user comes back from page 2.
            WizardData.FoundScannerSerialNumber = tbSerial.Text;

            PageFunction2 p2 = new PageFunction2();
            this.NavigationService.Navigate(p2);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void p4_Return(object sender, ReturnEventArgs<string> e)
        {
            // Passes page 4's result on to this page's caller.
            this.OnReturn(e);
        }


        #endregion

    }
}

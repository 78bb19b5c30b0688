/*
 * Confirms and writes new settings to a scanner, reading the plan from the shared WizardState,
 * ScannerState, ScannerData and WizardData values that earlier pages fill. Commit builds the
 * settings buffer for a downgrade, opens the scanner and passes the writing to a background
 * worker, whose progress and completion handlers update this page on the UI thread. The worker
 * loads support firmware, then writes and verifies either the firmware file followed by the
 * settings buffer (upgrade) or only the settings buffer (downgrade), keeping the current target in
 * the shared Device field. After completion a one-second timer watches the restart flag and shows
 * the waiting and turn-on messages.
 */
using System;
using System.IO.Ports;
using System.Text;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.ComponentModel;
using System.Windows.Threading;


namespace UpdateWizard
{
	/// <summary>
	/// Interaction logic for PageFunction4.xaml
	/// </summary>
    public partial class PageFunction4 : PageFunction<string>
    {
        // Background worker thread
        BackgroundWorker worker;

//      Scanner
        CyteRen.Init Scanner;
        /// <summary>
        /// Target value passed to WriteI2C and VerifyI2C; the worker sets it, and the progress
        /// handler reads it to choose which message to show.
        /// </summary>
        UInt16 Device;

        // Timer for deciding on progress indicator when nothing happens
        DispatcherTimer timer1;
        /// <summary>
        /// Follows the timer's ticks until WizardData.IsRestarted turns true, then stays fixed as
        /// the base for the five-second check.
        /// </summary>
        protected DateTime LastTime;

        public PageFunction4()
        {
            InitializeComponent();

            worker = new BackgroundWorker();
            // Reporting must be on because the worker is handed to the scanner calls, and its
            // reports drive the progress bar.
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;

            worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);

            timer1 = new DispatcherTimer();
            timer1.Tick += new EventHandler(timer1_Tick);
            // With one-second ticks, the five-second check in timer1_Tick is met on about the
            // fifth tick after the restart flag is set.
            timer1.Interval = new TimeSpan(0, 0, 1);

            Scanner = new CyteRen.Init();
            // Cleared on each construction so results from an earlier pass through this page do
            // not carry over.
            WizardData.IsProgrammed = false;
            WizardData.IsRestarted = false;

        }

		private void PageFunction4_Loaded(object sender, RoutedEventArgs e)
		{
            PageCaption.Text = "Confirm new settings";
            CurrentState.Text = ScannerState.Message;
            tbModel.Text = ScannerData.Model;
            tbSernum.Text = ScannerData.SN;

            // A message from earlier pages takes precedence over the three built-in descriptions
            // of the planned action.
            if (!string.IsNullOrEmpty(WizardState.Message))
            {
                PlannedAction.Text = WizardState.Message;
            }
            else if (WizardState.Upgrade == false)
            {
                PlannedAction.Text = "Downgrading to become Windows 2000 / Windows XP compatible.";
                sbDetails.Visibility = Visibility.Collapsed;
            }
            else if (ScannerState.OldStyle == true)
            {
                PlannedAction.Text = "Upgrading to become Windows XP / Windows Vista / Windows 7 compatible.";
            }
            else    // new device
            {
                PlannedAction.Text = "Changing to a new Windows XP / Windows Vista / Windows 7 compatible model:";
            }

            statusParam.Text = string.Empty;
            pb.Visibility = Visibility.Hidden;

        }

        private void btnCommit_Click(object sender, RoutedEventArgs e)
        {
            // Cancel stays disabled until the timer sees the restart, because its handler shuts
            // down the whole application.
            btnCancel.IsEnabled = false;
            if (WizardState.Upgrade == false)
            {
                // The downgrade writes back the product ID from WizardState.OldPID, so it must be
                // set before the buffer is built from it.
                ScannerData.PID = WizardState.OldPID;
                SetBufferForDowngrade();
            }

            PageCaption.Text = "Commiting the changes to the scanner";
            // The worker starts only if the scanner opens. Hiding Back and Commit prevents a
            // second RunWorkerAsync call while the worker is busy, which would throw.
            if (Scanner.OpenScanner() == true)
            {
                btnBack.Visibility = Visibility.Hidden;
                btnCommit.Visibility = Visibility.Hidden;
                worker.RunWorkerAsync();
            }
        }

        private void SetBufferForDowngrade()
        {        
            WizardData.BufferOutIndex = 0;
            // Builds an 8-byte block: this byte, two vendor ID bytes, two product ID bytes with
            // the low byte first, then 1, 0, 0.
            Buffer.SetByte(WizardData.BufferOut, WizardData.BufferOutIndex++, (byte)192);
            // BitConverter follows the machine's byte order, which is little-endian on usual
            // Windows hardware, so the vendor ID's low byte comes first.
            byte[] arr = BitConverter.GetBytes((Int16)WizardData.Vend_Id);
            Buffer.BlockCopy(arr, 0, WizardData.BufferOut, WizardData.BufferOutIndex, arr.Length);
            WizardData.BufferOutIndex += arr.Length;
            // PID is read as four hex digits; for "1234" this writes 0x34 then 0x12. A shorter
            // string makes Substring throw, and non-hex text makes Convert.ToByte throw.
            Buffer.SetByte(WizardData.BufferOut, WizardData.BufferOutIndex++, Convert.ToByte(ScannerData.PID.Substring(2, 2), 16));
            Buffer.SetByte(WizardData.BufferOut, WizardData.BufferOutIndex++, Convert.ToByte(ScannerData.PID.Substring(0, 2), 16));
            Buffer.SetByte(WizardData.BufferOut, WizardData.BufferOutIndex++, (byte)1);
            Buffer.SetByte(WizardData.BufferOut, WizardData.BufferOutIndex++, (byte)0);
            Buffer.SetByte(WizardData.BufferOut, WizardData.BufferOutIndex++, (byte)0);
            // BufferOutIndex ends at 8, so the write and verify calls use 8 bytes.
            WizardData.numBytesBufferOut = (byte)WizardData.BufferOutIndex;
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            // The 8051 is held in reset while original memory is read and support firmware is
            // loaded, and released before any I2C write.
            Scanner.Reset8051(true);
            Scanner.DownloadOriginalMemory();
            Scanner.UploadSupportFirmware();
            Scanner.Reset8051(false);
            if (WizardState.Upgrade == true)
            {
                // The settings buffer is written to 32164 only if the firmware written to 32162
                // verifies.
                Device = 32162;
                Scanner.WriteI2C(Device, WizardData.I2CFile, (int)WizardData.FWFileLength, worker);
                e.Result = Scanner.VerifyI2C(Device, WizardData.FWFileLength, WizardData.I2CBuff, true, worker);
                if ((bool)e.Result == true)
                {
                    // Switched on the UI thread behind the firmware reports already queued there.
                    Dispatcher.Invoke(new Action(() => Device = 32164), DispatcherPriority.Normal);
                    Scanner.WriteI2C(Device, (Int16)WizardData.numBytesBufferOut, WizardData.BufferOut, worker);
                    e.Result = Scanner.VerifyI2C(Device, (UInt16)WizardData.numBytesBufferOut, WizardData.BufferOut, false, worker);
                }
            }
            else
            {
                // A downgrade writes only the buffer built by SetBufferForDowngrade, to target
                // 32162.
                Device = 32162;
                Scanner.WriteI2C(Device, (Int16)WizardData.numBytesBufferOut, WizardData.BufferOut, worker);
                e.Result = Scanner.VerifyI2C(Device, (UInt16)WizardData.numBytesBufferOut, WizardData.BufferOut, false, worker);
            }
        }

        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            pb.Visibility = Visibility.Visible;
            pb.Value = e.ProgressPercentage;
            // At 100 percent only the bar moves; the status text and messages are left unchanged.
            if (e.ProgressPercentage < 100)
            {
                statusParam.Text = (string)e.UserState;
                // Device tells whether firmware or settings are being written; the worker's switch
                // to settings reaches this thread after the firmware's reports.
                if (Device == 32162)
                {
                    msgFirmware.Visibility = Visibility.Visible;
                }
                else
                {
                    msgDetails.Visibility = Visibility.Visible;
                }
            }
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            statusParam.Text = string.Empty;
            pb.Visibility = Visibility.Hidden;
            if (WizardState.Upgrade == false)
                msgDetails.Visibility = Visibility.Collapsed;

            // A scanner call that threw ends the work without a result, which is a failure too.
            if (e.Error != null || (bool)e.Result == false)
            {
                // This handler closes the scanner only on failure.
                ProgramResult.Text = "Programming failed!";
                ProgramResult.Visibility = Visibility.Visible;
                Scanner.CloseScanner();
            }
            else
            {
                ProgramResult.Text = "Programming successfully completed.";
                ProgramResult.Visibility = Visibility.Visible;
                WizardData.IsProgrammed = true;
            }

            msgTurnOff.Visibility = Visibility.Visible;
            // The timer starts only after the work ends, with LastTime reset to now.
            LastTime = System.DateTime.Now;
            timer1.IsEnabled = true;
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            DateTime now = System.DateTime.Now;

            // Before the restart, LastTime tracks each tick, so no span builds up. After it, each
            // tick shows the waiting state and re-enables Cancel.
            if (WizardData.IsRestarted == false)
            {
                LastTime = now;
            }
            else
            {
                pb.Visibility = Visibility.Visible;
                pb.IsIndeterminate = true;
                msgWait.Visibility = Visibility.Visible;
                btnCancel.IsEnabled = true; 
                statusParam.Text = string.Empty;
            }

            TimeSpan span = now - LastTime;
            // Once five seconds have passed since the restart, the turn-on message shows. From
            // then on, each tick makes the bar visible and hides it again within the same tick.
            if (span.TotalSeconds >= 5)
            {
                msgTurnOn.Visibility = Visibility.Visible;
                pb.Visibility = Visibility.Hidden;
            }
        }
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            // Navigates to a new PageFunction3 instance.
            NavigationService.Navigate(new PageFunction3());
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Ends the whole application, not just this page.
            Application.Current.Shutdown();
        }
    }
}

namespace UpdateWizard
{
    using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Interop;
    using System.Windows.Navigation;

    /// <summary>
    /// Finds the scanner in the catalogue beside the exe, then shows the wizard from page 2.
    /// </summary>
    public partial class App : Application
    {
        private const int WM_DEVICECHANGE = 0x0219;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            WizardData.ScannerIniFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Scanners.ini");
            if (!WizardData.GetScannerInfo())
            {
                MessageBox.Show("No scanner was found.", "Update Wizard");
                Shutdown();
                return;
            }

            NavigationWindow window = new NavigationWindow();
            window.SourceInitialized += (s, args) => HwndSource.FromHwnd(new WindowInteropHelper(window).Handle).AddHook(DeviceChanged);
            window.Navigate(new PageFunction2());
            window.Show();
        }

        /// <summary>
        /// After programming, a device change means the scanner was unplugged to restart; page 4's
        /// timer then shows the wait and reconnect prompts.
        /// </summary>
        private static IntPtr DeviceChanged(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_DEVICECHANGE && WizardData.IsProgrammed)
            {
                WizardData.IsRestarted = true;
            }
            return IntPtr.Zero;
        }
    }
}

/*
 * Builds a row of buttons, one per INI section, from WizardData.ScannerIniFile, each showing an
 * image made from the section's first value and the section's name. Clicking a button highlights
 * it and stores its index, values and name in WizardData. It also clears a model picked for a
 * different section, and sets WizardData.Upgraded and the planned message according to whether the
 * section is the found scanner's section. On load, the button of the previously selected section
 * is clicked in code to restore that state. Next opens PageFunction3 and passes its result on
 * through OnReturn, and Cancel ends the application.
 */
namespace UpdateWizard
{

    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Navigation;
    using UpdateWizard.Properties;

    /// <summary>
    /// Interaction logic for pagefunction2.xaml
    /// </summary>
    public partial class PageFunction2 : PageFunction<string>
    {
        private const byte STR_DESC = 0x03;

        CyteRen.Init CyteRen;

        private INIUtilities.IniFile CyteRenIni;

        public PageFunction2()
        {
            this.InitializeComponent();
            CyteRen = new CyteRen.Init();
        }

        private void PageFunction2_Loaded(object sender, RoutedEventArgs e)
        {
            // Shows the outcome of the last serial number scan.
            CurrentState.Text = ScannerState.Message;

            // Clear past button bar
            if (this.ButtonBar.Children.Count != 0)
            {
                // Removing old buttons keeps exactly one button per section, so a button's
                // position still matches its section's index in SectionList.
                this.ButtonBar.Children.Clear();
            }

            //***   Load INI file
            if ((CyteRenIni = new INIUtilities.IniFile(WizardData.ScannerIniFile)) == null)
            {
                MessageBox.Show("Error loading INI file");
            }

            // Get section names
            WizardData.SectionList = CyteRenIni.GetSectionNames();

            // The loop returns rather than continues at GLOBALS, which ends the whole handler:
            // only sections listed before GLOBALS get buttons, and a SelectedSection listed after
            // it is never clicked.
            foreach (string aSection in WizardData.SectionList)
            {
                // Overwritten for every section, so at any point it holds the values of the
                // section just read.
                WizardData.SectionKeys = CyteRenIni.GetSectionValuesAsList(aSection);

                // Only load customers
                if (aSection == "GLOBALS")
                    return;

                Button btnIni = new Button();
                btnIni.Height = 110;
                btnIni.Margin = new Thickness(5, 5, 5, 5);

                StackPanel spIni = new StackPanel();
                spIni.Margin = new Thickness(5, 5, 5, 5);

                Image imgIni = new Image();
                // The image comes from the value of the section's first key.
                imgIni = WizardData.CreateImage(WizardData.SectionKeys[0].Value);
                TextBlock tbIni = new TextBlock();
                tbIni.TextAlignment = TextAlignment.Center;
                tbIni.TextWrapping = TextWrapping.Wrap;
                tbIni.Text = aSection;

                spIni.Children.Add(imgIni);
                spIni.Children.Add(tbIni);
                btnIni.Content = spIni;
                // Every button shares this handler, which works out its section from the button's
                // position.
                btnIni.Click += new RoutedEventHandler(btnModel_Click);
                btnIni.Background = Brushes.CornflowerBlue;
                this.ButtonBar.Children.Add(btnIni);

                // RaiseEvent runs btnModel_Click at once, restoring the highlight and WizardData
                // for the section chosen earlier.
                if (aSection == WizardData.SelectedSection)
                {
                    // Initially driven from this section
                    btnIni.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }
            }
        }

        private void btnModel_Click(object sender, RoutedEventArgs e)
        {
            //*** Button Colors
            // Initialize
            var myButton = sender as Button;
            if (myButton != null)
            {
                // Resetting every button to blue before marking the clicked one green leaves a
                // single highlighted section.
                foreach (Button b in this.ButtonBar.Children)
                {
                    b.Background = Brushes.CornflowerBlue;
                }
                // Then
                myButton.Background = Brushes.DarkGreen;
            }

            // Buttons are added in SectionList order with none skipped, so position equals section
            // index; for example, the third button gives SectionIndex 2 and SectionList[2].
            WizardData.SectionIndex = (ushort)ButtonBar.Children.IndexOf(myButton);
            // These key/value pairs become the model list on page 3.
            WizardData.ModelSection = CyteRenIni.GetSectionValuesAsList(WizardData.SectionList[WizardData.SectionIndex]);
            // A model chosen on page 3 belongs to the section it was chosen in.
            if (WizardData.SectionList[WizardData.SectionIndex] != WizardData.SelectedSection)
            {
                WizardData.SelectedModel = null;
            }
            WizardData.SelectedSection = WizardData.SectionList[WizardData.SectionIndex];

            // Do we need to do anything?
            if (WizardData.SelectedSection == WizardData.FoundScannerSection)
            {
                // The found section with no model chosen means nothing to change, so there is no
                // planned-action text.
                WizardState.Message = string.Empty;
                // In the found section only a model chosen on page 3 is a change.
                WizardData.Upgraded = !string.IsNullOrEmpty(WizardData.SelectedModel);
            }
            else
            {
                // Any section other than the found one counts as a change, so page 3's timer
                // enables Program rather than Go Back.
                WizardData.Upgraded = true;

                WizardState.Message = "Changing to become a Windows XP / Windows Vista / Windows 7 compatible " + WizardData.SelectedSection;
            }

            // No matter
            this.btnNext.IsEnabled = true;
            // Next is enabled after any section is chosen.
            this.btnNext.Focus();
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            PageFunction3 p3 = new PageFunction3();
            // Subscribing before navigating lets page 3's result flow back to this page's caller.
            p3.Return += new ReturnEventHandler<string>(p3_Return);
            this.NavigationService.Navigate(p3);
        }

        private void p3_Return(object sender, ReturnEventArgs<string> e)
        {
            this.OnReturn(e);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }
    }
}

using System.Windows.Forms;

namespace Aero.Wizard
{
	/// <summary>
	/// A page of the wizard; WizardDialog.SwitchToPage(WizardDialogPage) sets its HostDialog.
	/// </summary>
	public class WizardDialogPage : UserControl
	{
		public WizardDialog HostDialog { get; set; }
	}
}

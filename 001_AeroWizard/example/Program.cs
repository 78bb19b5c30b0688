using System;
using System.Drawing;
using System.Windows.Forms;

namespace Aero.Wizard.Example
{
	/// <summary>
	/// Shows a WizardDialog with a title link and two pages: Next on the first, Finish on the second.
	/// </summary>
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			WizardDialog dialog = new WizardDialog();
			dialog.Text = "Aero.Wizard example";
			dialog.AuxiliaryTitleLinkText = "What is this?";
			dialog.AuxiliaryTitleLinkVisible = true;
			dialog.AuxiliaryTitleLinkClick += () => MessageBox.Show("A wizard with two pages.", dialog.Text);

			WizardDialogPage first = NewPage("First page");
			WizardDialogPage second = NewPage("Second page");
			Button next = new Button { Text = "Next", Location = new Point(20, 60) };
			next.Click += (s, e) => dialog.SwitchToPage(second);
			first.Controls.Add(next);
			Button finish = new Button { Text = "Finish", Location = new Point(20, 60) };
			finish.Click += (s, e) => second.HostDialog.Close(DialogResult.OK);
			second.Controls.Add(finish);

			// The page shown takes the keyboard focus, so that keys reach the dialog. Mono's
			// WinForms takes Alt+arrow keys for focus moves, where Windows leaves them to the form;
			// marked as input keys they reach the dialog's Alt+Left.
			dialog.DialogContentChanged += page => (page == first ? next : finish).Focus();
			foreach (Button button in new[] { next, finish })
			{
				button.PreviewKeyDown += (s, e) => e.IsInputKey |= e.KeyData == (Keys.Alt | Keys.Left);
			}

			Console.WriteLine("Result: " + dialog.ShowDialog(first));
		}

		static WizardDialogPage NewPage(string title)
		{
			WizardDialogPage page = new WizardDialogPage();
			page.Controls.Add(new Label { Text = title, Location = new Point(20, 20), AutoSize = true });
			return page;
		}
	}
}

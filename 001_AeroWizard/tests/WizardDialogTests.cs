/*
 * Drives WizardDialog through a subclass that reaches its protected key handling, WndProc and
 * clicks. The tests check page history, going back, the title text and link, the glass look, the
 * About box and the elevated restart. Tests that need the glass look set WINAPI_STUB_COMPOSITION
 * and clear it again in a finally block, because the variable is shared by the whole process.
 * Checks that must run with this assembly as the entry assembly start it as a separate program
 * through RunAsEntryProgram, whose Main runs the named job and prints lines for the test to
 * compare.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Aero.Wizard;
using Xunit;

public class WizardDialogTests
{
	/// <summary>
	/// Reaches the dialog's protected input the way Windows delivers it: key events, messages
	/// through WndProc and clicks.
	/// </summary>
	class TestDialog : WizardDialog
	{
		/// <summary>
		/// Calls OnKeyDown directly, so the dialog's own key handling runs without a focused window
		/// or a message loop.
		/// </summary>
		public void Press(Keys keys)
		{
			OnKeyDown(new KeyEventArgs(keys));
		}

		public IntPtr Send(int msg, int wParam, Point client)
		{
			Point screen = PointToScreen(client);
			// lParam packs the screen point with Y in the high 16 bits and X in the low 16; for
			// (300, 150) that is 150 * 65536 + 300 = 9830700. The mask keeps a negative X from
			// spilling into Y.
			Message m = Message.Create(Handle, msg, (IntPtr)wParam, (IntPtr)((screen.Y << 16) | (screen.X & 0xFFFF)));
			WndProc(ref m);
			return m.Result;
		}

		/// <summary>
		/// Windows' DefWindowProc answers HTCLIENT (1) inside the client area, where Mono's answers 0.
		/// </summary>
		protected override void DefWndProc(ref Message m)
		{
			base.DefWndProc(ref m);
			// new Point(int) splits the lParam back into X from the low word and Y from the high
			// word, so only points inside the client area are changed to 1.
			if (m.Msg == 0x84 && m.Result == IntPtr.Zero && ClientRectangle.Contains(PointToClient(new Point(m.LParam.ToInt32()))))
			{
				m.Result = (IntPtr)1;
			}
		}

		public void ClickOn(Control control)
		{
			InvokeOnClick(control, EventArgs.Empty);
		}

		public ImageButton BackButton
		{
			// Single throws unless exactly one ImageButton is among the dialog's direct children.
			get { return Controls.OfType<ImageButton>().Single(); }
		}
	}

	static T Find<T>(Control parent, string text) where T : Control
	{
		// Returns null when no direct child of that type has the text, and throws when two do.
		return parent.Controls.OfType<T>().SingleOrDefault(c => c.Text == text);
	}

	[Fact]
	public void ShowDialogShowsTheFirstPageInTheBasicLook()
	{
		TestDialog dialog = new TestDialog();
		Control page = new UserControl();
		bool checkedWhileShown = false;
		dialog.Shown += (s, e) =>
		{
			Assert.Same(page, dialog.DialogContent.Controls[0]);
			Assert.NotNull(Find<Label>(dialog, dialog.Text));
			Assert.False(dialog.BackButton.Enabled);
			Assert.False(dialog.NavButtonEnabled);
			checkedWhileShown = true;
			dialog.Close(DialogResult.OK);
		};
		// ShowDialog blocks until the Shown handler closes the dialog; the flag proves the checks
		// ran rather than being skipped.
		Assert.Equal(DialogResult.OK, dialog.ShowDialog(page));
		Assert.True(checkedWhileShown);
	}

	[Fact]
	public void SwitchToPageGoesForward()
	{
		TestDialog dialog = new TestDialog();
		Control first = new UserControl(), second = new UserControl();
		Control changedTo = null;
		dialog.DialogContentChanged += page => changedTo = page;
		dialog.SwitchToPage(first);
		dialog.SwitchToPage(second);
		// Only the page left behind goes into History; the page now shown is not in it.
		Assert.Equal(new[] { first }, dialog.History);
		Assert.Same(second, dialog.DialogContent.Controls[0]);
		Assert.Same(second, changedTo);
		Assert.True(dialog.BackButton.Enabled);
	}

	[Fact]
	public void SwitchToWizardDialogPageSetsHostDialog()
	{
		TestDialog dialog = new TestDialog();
		WizardDialogPage page = new WizardDialogPage();
		dialog.SwitchToPage(page);
		Assert.Same(dialog, page.HostDialog);
	}

	[Theory]
	[InlineData("back button")]
	[InlineData("Alt+Left")]
	[InlineData("Backspace")]
	[InlineData("Backspace on a plain control")]
	public void GoingBackRestoresThePreviousPage(string how)
	{
		TestDialog dialog = new TestDialog();
		dialog.BackspaceGoesBack = true;
		UserControl first = new UserControl();
		// The last case makes the current page a TextBox, to check that Backspace still goes back
		// when the focused control is not a UserControl.
		Control second = how == "Backspace on a plain control" ? (Control)new TextBox() : new UserControl();
		dialog.SwitchToPage(first);
		dialog.SwitchToPage(second);
		dialog.Show();
		Control left = null, restored = null;
		dialog.BackClick += (current, previous) => { left = current; restored = previous; };
		if (how == "back button")
		{
			dialog.ClickOn(dialog.BackButton);
		}
		else if (how == "Alt+Left")
		{
			dialog.Press(Keys.Alt | Keys.Left);
		}
		else
		{
			dialog.ActiveControl = second;
			dialog.Press(Keys.Back);
		}
		Assert.Same(second, left);
		Assert.Same(first, restored);
		Assert.Same(first, dialog.DialogContent.Controls[0]);
		Assert.Empty(dialog.History);
		Assert.False(dialog.BackButton.Enabled);
		dialog.Dispose();
	}

	[Fact]
	public void GoingBackAtTheFirstPageOrBackspaceWithoutTheSettingDoesNothing()
	{
		TestDialog dialog = new TestDialog();
		UserControl first = new UserControl(), second = new UserControl();
		dialog.SwitchToPage(first);
		int backClicks = 0;
		dialog.BackClick += (current, previous) => backClicks++;
		// With one page shown the history is empty, so GoBack must leave the first page in place
		// and raise no BackClick.
		dialog.GoBack(dialog, EventArgs.Empty);
		Assert.Same(first, dialog.DialogContent.Controls[0]);

		dialog.SwitchToPage(second);
		// BackspaceGoesBack is left unset here, so Backspace must not leave the second page.
		dialog.Press(Keys.Back);
		Assert.Same(second, dialog.DialogContent.Controls[0]);
		Assert.Equal(0, backClicks);
	}

	[Fact]
	public void TitleLinkShowsTheCallersTextInsideTheWindowAndRaisesClick()
	{
		TestDialog dialog = new TestDialog();
		int clicks = 0;
		dialog.AuxiliaryTitleLinkClick += () => clicks++;
		dialog.AuxiliaryTitleLinkText = "A new version is available";
		dialog.AuxiliaryTitleLinkVisible = true;
		dialog.Show();
		LinkLabel link = Find<LinkLabel>(dialog, "A new version is available");
		Assert.NotNull(link);
		Assert.True(link.Visible);
		Assert.True(dialog.ClientRectangle.Contains(link.Bounds));
		// The link must be wide enough for its whole text.
		Assert.True(link.Width >= link.PreferredWidth);

		MouseEventArgs press = new MouseEventArgs(MouseButtons.Left, 1, 5, link.Height / 2, 0);
		// OnMouseDown and OnMouseUp are protected, so reflection calls them. Both land at the same
		// point inside the link, five pixels in and halfway down, which makes one complete click.
		typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(link, new object[] { press });
		typeof(Control).GetMethod("OnMouseUp", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(link, new object[] { press });
		Assert.Equal(1, clicks);
		dialog.Dispose();
	}

	[Fact]
	public void WindowTitleFollowsText()
	{
		TestDialog dialog = new TestDialog();
		dialog.Text = "Update the scanner";
		Assert.NotNull(Find<Label>(dialog, "Update the scanner"));
	}

	[Fact]
	public void CloseEndsTheModalDialogWithTheResult()
	{
		TestDialog dialog = new TestDialog();
		WizardDialogPage page = new WizardDialogPage();
		dialog.Shown += (s, e) =>
		{
			dialog.SwitchToPage(page);
			page.HostDialog.Close(DialogResult.Retry);
		};
		Assert.Equal(DialogResult.Retry, dialog.ShowDialog(new UserControl()));
	}

	[Fact]
	public void CompositionTurnedOnSwitchesToTheGlassLook()
	{
		TestDialog dialog = new TestDialog();
		bool? glass = null;
		dialog.SwitchVisualStyleMode += on => glass = on;
		dialog.Show();
		Environment.SetEnvironmentVariable("WINAPI_STUB_COMPOSITION", "1");
		try
		{
			// Refresh repaints with the variable set, and that alone must make the dialog switch
			// to the glass look.
			dialog.Refresh();
			Assert.True(glass);
			Assert.Null(Find<Label>(dialog, dialog.Text));
			Assert.Equal(Color.Black, dialog.BackColor);
			Assert.Equal(40, dialog.DialogContent.Top);
			// At y = 20, above the content's top of 40, the dialog must answer the caption value 2
			// so the strip drags the window; at y = 100 it answers the client value 1.
			Assert.Equal((IntPtr)2, dialog.Send(0x84, 0, new Point(200, 20)));
			Assert.Equal((IntPtr)1, dialog.Send(0x84, 0, new Point(200, 100)));
			// A window DC that a glass paint left taken would end that program when finalized.
			Assert.Equal("painted on glass\n", RunAsEntryProgram("glass"));
		}
		finally
		{
			Environment.SetEnvironmentVariable("WINAPI_STUB_COMPOSITION", null);
			dialog.Dispose();
		}
	}

	[Fact]
	public void GlassTitleLinkIsClickedOnlyAtTheRightOfTheStrip()
	{
		// The variable is set before the dialog is created, so the dialog starts in the glass
		// look.
		Environment.SetEnvironmentVariable("WINAPI_STUB_COMPOSITION", "1");
		TestDialog dialog = new TestDialog();
		try
		{
			int clicks = 0;
			dialog.AuxiliaryTitleLinkClick += () => clicks++;
			dialog.Show();
			dialog.AuxiliaryTitleLinkText = "A new version is available";
			dialog.AuxiliaryTitleLinkVisible = true;
			// Only the point five pixels from the right edge at y = 25 counts as a click. The left
			// of the strip at x = 10 and a point below the strip at y = 60 must not.
			dialog.Send(0xA2, 0, new Point(dialog.ClientSize.Width - 5, 25));
			Assert.Equal(1, clicks);
			dialog.Send(0xA2, 0, new Point(10, 25));
			dialog.Send(0xA2, 0, new Point(dialog.ClientSize.Width - 5, 60));
			Assert.Equal(1, clicks);
		}
		finally
		{
			Environment.SetEnvironmentVariable("WINAPI_STUB_COMPOSITION", null);
			dialog.Dispose();
		}
	}

	[Fact]
	public void RestartElevatedClosesTheWindowOnlyWhenTheProgramStarts()
	{
		TestDialog started = new TestDialog();
		started.Show();
		// RestartElevated returns false and disposes the window when the program starts; it
		// returns true and keeps the window shown when the start fails.
		Assert.False(started.RestartElevated("/bin/true", ""));
		Assert.True(started.IsDisposed);

		TestDialog refused = new TestDialog();
		refused.Show();
		Assert.True(refused.RestartElevated("/nonexistent/program", ""));
		Assert.True(refused.Visible);
		refused.Dispose();
	}

	/// <summary>
	/// Starts this test assembly as a program of its own, so that it is the entry assembly.
	/// </summary>
	static string RunAsEntryProgram(string job)
	{
		// The assembly path is quoted so that a path with spaces stays one argument; the job name
		// follows it.
		ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + typeof(WizardDialogTests).Assembly.Location + "\" " + job);
		start.UseShellExecute = false;
		start.RedirectStandardOutput = true;
		using (Process program = Process.Start(start))
		{
			// All output is read before WaitForExit, so a child that fills the pipe cannot leave
			// both processes waiting.
			string output = program.StandardOutput.ReadToEnd();
			program.WaitForExit();
			return output;
		}
	}

	[Fact]
	public void AboutBoxFromTheSystemMenuShowsTheEntryAssemblysDetails()
	{
		Assert.Equal("Wizard tests: Copyright the testers\r\nTests of the wizard dialog\n"
			+ "The testers|1.2.3.4|Aero.Wizard tests|Copyright the testers|Wizard tests|Tests of the wizard dialog\n",
			RunAsEntryProgram("about"));
	}

	[Fact]
	public void RestartElevatedStartsTheProgramAgainAndClosesTheWindow()
	{
		string[] lines = RunAsEntryProgram("restart").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
		// The lines are sorted before comparing, so the check does not depend on the order in
		// which they are written.
		Assert.Equal(new[] { "closed: True", "returned: False", "started again with: restarted" }, lines.OrderBy(l => l));
	}

	/// <summary>
	/// The program that RunAsEntryProgram starts: "about" chooses the About item and prints the box
	/// and the details; "restart" restarts the program elevated; "restarted" is that second start;
	/// "glass" paints on glass and collects what the paint left.
	/// </summary>
	[STAThread]
	static void Main(string[] args)
	{
		TestDialog dialog = new TestDialog();
		if (args[0] == "about")
		{
			// A timer polls every 100 ms for the first open form other than the dialog. It prints
			// that form's title and text and closes it, so the About command can end.
			Timer timer = new Timer { Interval = 100 };
			timer.Tick += (s, e) =>
			{
				Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != dialog);
				if (box != null)
				{
					timer.Stop();
					// msgbox_text is a private field of Mono's message box form, so it is read by
					// reflection.
					object text = box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
					Console.Write(box.Text + ": " + text + "\n");
					box.Close();
				}
			};
			timer.Start();
			dialog.Send(0x112, 456, Point.Empty);
			// The entry assembly's details are printed joined by '|', in the order the About test
			// expects.
			Console.Write(string.Join("|", WizardDialog.Company_Name, WizardDialog.Product_Version, WizardDialog.Product_Name,
				WizardDialog.CopyRightsDetail, WizardDialog.ProductTitle, WizardDialog.ProductDescription) + "\n");
		}
		else if (args[0] == "restart")
		{
			dialog.Show();
			// The program started here gets "restarted" as its job and so reaches the last branch.
			Console.Write("returned: " + dialog.RestartElevated("restarted") + "\n");
			Console.Write("closed: " + dialog.IsDisposed + "\n");
		}
		else if (args[0] == "glass")
		{
			Environment.SetEnvironmentVariable("WINAPI_STUB_COMPOSITION", "1");
			dialog.Show();
			dialog.Refresh();
			// Forcing a collection and waiting for finalizers makes anything the paint left behind
			// be finalized now. The line below is printed only if the program survives that.
			GC.Collect();
			GC.WaitForPendingFinalizers();
			Console.Write("painted on glass\n");
		}
		else
		{
			Console.Write("started again with: " + args[0] + "\n");
		}
	}
}

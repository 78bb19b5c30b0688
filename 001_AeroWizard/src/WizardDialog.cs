/*
 * A Windows Forms dialog that shows one page control at a time in a content panel, stacks replaced
 * pages in History, and returns to them through the back button, Backspace or Alt+Left. When
 * desktop composition is on, it extends the glass frame 40 pixels into the client area and paints
 * the title and an optional auxiliary link straight onto that band. Otherwise it builds a Label
 * and a LinkLabel that play the same roles. WndProc makes the band drag the window, turns clicks
 * there into link clicks, and answers the About item added to the system menu. Page changes raise
 * DialogContentChanged, and mode changes raise SwitchVisualStyleMode.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;
using System.Reflection;
using System.Diagnostics;
using Aero.Wizard.Properties;
using System.Runtime.InteropServices;

namespace Aero.Wizard
{
	public class WizardDialog : Form
	{
		/// <summary>
		/// With bRevert 0 this returns the window menu handle, which the constructor extends with
		/// the About entry.
		/// </summary>
		[DllImport("user32.dll")]
		private static extern int GetSystemMenu(int hwnd, int bRevert);

		[DllImport("user32.dll")]
		private static extern int AppendMenu(
		int hMenu, int Flagsw, int IDNewItem, string lpNewItem);

		/// <summary>
		/// 274 is the system-menu command message; WndProc checks its wParam for the About item id
		/// 456.
		/// </summary>
		private const UInt16 WM_SYSCOMMAND = 274;
		private LinkLabel AuxiliaryTitleLink;
		/// <summary>
		/// -1 means not measured yet; OnPaint measures the link text once, and IsOverUpdateClick
		/// uses the stored width as the hit area.
		/// </summary>
		private int AuxiliaryTitleLinkWidth = -1;
		private bool show_update;
		/// <summary>
		/// Extra height added to the glass text rectangle: the themed caption height, or the nav
		/// button's bottom plus 5 without visual styles.
		/// </summary>
		private int CustomNonClientArea;
		/// <summary>
		/// Only Top is nonzero, so the glass band, the content panel's offset and both hit tests
		/// all use the same 40 pixels.
		/// </summary>
		private UnmanagedAPI.Margins GlassMargins;
		private System.ComponentModel.IContainer components;
		public Panel DialogContent;
		private ImageButton pbNavButton;
		private Label NonGlassTitle;
		private string auxiliaryTitleLinkText;
		public string AuxiliaryTitleLinkText
		{
			get
			{
				return auxiliaryTitleLinkText;
			}
			set
			{
				// In basic mode the LinkLabel already exists, so it takes the new text and is
				// measured and placed at the right edge again.
				auxiliaryTitleLinkText = value;
				// The link is null in glass mode; there only the field changes, and OnPaint draws
				// the stored text.
				if (AuxiliaryTitleLink != null)
				{
					AuxiliaryTitleLink.Text = value;
					AuxiliaryTitleLink.Width = AuxiliaryTitleLink.PreferredWidth;
					AuxiliaryTitleLink.Left = ClientSize.Width - AuxiliaryTitleLink.Width - 5;
				}
			}
		}

        public bool AuxiliaryTitleLinkVisible
        {
            get
            {
                return show_update;
            }
            set
            {
                show_update = value;
                // On glass the link is painted, not a control, so a repaint is enough; in basic
                // mode the LinkLabel is shown or hidden.
                if (isGlassEnabled)
                {
                    Refresh();
                }
                else
                {
                    AuxiliaryTitleLink.Visible = value;
                }
            }
        }

        public delegate void AuxiliaryTitleLinkClickDelegate();
        /// <summary>
        /// Each event starts with an empty handler, so the class raises them without null checks.
        /// </summary>
        public event AuxiliaryTitleLinkClickDelegate AuxiliaryTitleLinkClick = delegate() { };

        public bool NavButtonEnabled
        {
            get
            {
                return pbNavButton.Enabled;
            }
            set
            {
                pbNavButton.Enabled = value;
            }
        }

		public bool BackspaceGoesBack { get; set; }

        public delegate void ClickDelegate(Control CurrentPage, Control PreviousPage);
        public event ClickDelegate BackClick = delegate(Control CurrentPage, Control PreviousPage) { };

		/// <summary>
		/// Pages replaced by SwitchToPage, oldest first; GoBack restores and removes the last
		/// entry.
		/// </summary>
		public List<Control> History = new List<Control>();
		public delegate void DialogContentChangedDelegate(Control NowVisible);
        public event DialogContentChangedDelegate DialogContentChanged = delegate(Control NowVisible) { };

		/// <summary>
		/// The factor ScaleControl last received, 1 by 1 until scaling happens; it scales the title
		/// offsets and the page icon.
		/// </summary>
		private SizeF scaleFactor = new SizeF(1, 1);
		private Font titlefont = new Font("Segoe UI", 9);
		
		public delegate void SwitchVisualStyleModeDelegate(bool isGlassEnabled);
		public event SwitchVisualStyleModeDelegate SwitchVisualStyleMode = delegate(bool glassEnabled) { };

		private bool isGlassEnabled
		{
			get
			{
				// Before major version 6 DWM is not queried; otherwise composition is asked on
				// every read, so paint and key handlers see live changes.
				if (Environment.OSVersion.Version.Major < 6)
				{
					return false;
				}
				bool result = false;
				UnmanagedAPI.DwmIsCompositionEnabled(ref result);
				return result;
			}
		}

		/// <summary>
		/// These statics hold the last value read; each property re-reads the entry assembly, and
		/// when there is none it returns the previous value, initially empty.
		/// </summary>
		private static string companyName = string.Empty;
		private static string productVersion = string.Empty;
		private static string productName = string.Empty;
		private static string copyRightsDetail = string.Empty;
		private static string productTitle = string.Empty;
		private static string productDescription = string.Empty;
		
		//Property to get the Company name 
		public static string Company_Name
		{
			get
			{
				// Only the first attribute found is used; a null or empty value is turned into an
				// empty string.
				Assembly assemblyInfo = Assembly.GetEntryAssembly();
				if (assemblyInfo != null)
				{
					Object[] attributes = assemblyInfo.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
					if (attributes != null && attributes.Length > 0)
					{
						companyName = ((AssemblyCompanyAttribute)attributes[0]).Company;
					}
					if (String.IsNullOrEmpty(companyName))
					{
						companyName = string.Empty;
					}
				}
				return companyName;
			}
		}

		//Property to get the Product Version 
		public static string Product_Version
		{
			get
			{
				Assembly assemblyInfo = Assembly.GetEntryAssembly();
				if (assemblyInfo != null)
				{
					// The version is the entry assembly's four-part version number, not a product
					// version attribute.
					productVersion = assemblyInfo.GetName().Version.ToString();
					if (String.IsNullOrEmpty(productVersion))
					{
						productVersion = string.Empty;
					}
				}
				return productVersion;
			}
		}

		//Property to get the Product Name 
		public static string Product_Name
		{
			get
			{
				Assembly assemblyInfo = Assembly.GetEntryAssembly();
				if (assemblyInfo != null)
				{
					object[] attributes = assemblyInfo.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
					if (attributes != null && attributes.Length > 0)
					{
						productName = ((AssemblyProductAttribute)attributes[0]).Product;
					}
					if (String.IsNullOrEmpty(productName))
					{
						productName = string.Empty;
					}
				}
				return productName;
			}
		}

		//Property to get the CopyRights details 
		public static string CopyRightsDetail
		{
			get
			{
				Assembly assemblyInfo = Assembly.GetEntryAssembly();
				if (assemblyInfo != null)
				{
					object[] attributes = assemblyInfo.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
					if (attributes != null && attributes.Length > 0)
					{
						copyRightsDetail = ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
					}
					if (String.IsNullOrEmpty(copyRightsDetail))
					{
						copyRightsDetail = string.Empty;
					}
				}
				return copyRightsDetail;
			}
		}

		//Property to get the ProductTitle 
		public static string ProductTitle
		{
			get
			{
				Assembly assemblyInfo = Assembly.GetEntryAssembly();
				if (assemblyInfo != null)
				{
					object[] attributes = assemblyInfo.GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
					if (attributes != null && attributes.Length > 0)
					{
						productTitle = ((AssemblyTitleAttribute)attributes[0]).Title;
					}
					if (String.IsNullOrEmpty(productTitle))
					{
						productTitle = string.Empty;
					}
				}
				return productTitle;
			}
		}

		//Property to get the Product Description 
		public static string ProductDescription
		{
			get
			{
				Assembly assemblyInfo = Assembly.GetEntryAssembly();
				if (assemblyInfo != null)
				{
					object[] attributes = assemblyInfo.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
					if (attributes != null && attributes.Length > 0)
					{
						productDescription = ((AssemblyDescriptionAttribute)attributes[0]).Description;
					}
					if (String.IsNullOrEmpty(productDescription))
					{
						productDescription = string.Empty;
					}
				}
				return productDescription;
			}
		}
		
		public WizardDialog()
		{
			// Margins must be set before the first switch, because SwitchToGlass and
			// ResizeContentPanel read them.
			GlassMargins.Top = 40;
			GlassMargins.Left = 0;
			GlassMargins.Right = 0;
			GlassMargins.Bottom = 0;
			Trace.WriteLine("WizardDialog...");
			Trace.WriteLine("Application.RenderWithVisualStyles: " + Application.RenderWithVisualStyles.ToString());
			Trace.WriteLine("isGlassEnabled: " + isGlassEnabled.ToString());
			InitializeComponent();
			// KeyPreview lets the form see Backspace and Alt+Left before the focused page control
			// does.
			KeyPreview = true;
			KeyDown += WizardDialog_KeyDown;
			if (Application.RenderWithVisualStyles)
			{
				using (Graphics graphics = CreateGraphics())
				{
					// Height of the active caption part at its true theme size.
					CustomNonClientArea = new System.Windows.Forms.VisualStyles.VisualStyleRenderer(System.Windows.Forms.VisualStyles.VisualStyleElement.Window.Caption.Active).GetPartSize(graphics, System.Windows.Forms.VisualStyles.ThemeSizeType.True).Height;
				}
			}
			else
			{
				// With the designer layout the button sits at y 5 and is 26 high, so this gives 31
				// + 5 = 36.
				CustomNonClientArea = pbNavButton.Bottom + 5;
			}
			if (isGlassEnabled)
			{
				SwitchToGlass(true);
			}
			else
			{
				SwitchToBasic();
			}
			ResizeContentPanel();
			// Moving the button from the content panel to the form keeps it in the band above the
			// panel, which now starts at y 40.
			pbNavButton.Parent = this;
			Trace.WriteLine("WizardDialog done.");

            // Reading Handle creates the window if needed; item id 456 is what WndProc matches to
            // show the About box.
            int Syst_Menu = GetSystemMenu(Handle.ToInt32(), 0);
            AppendMenu(Syst_Menu, 0x00A00, 0, null);
            AppendMenu(Syst_Menu, 0, 456, "About...");
		}
		
		/// <summary>
		/// Designer layout; the button is first placed in DialogContent, and the constructor then
		/// reparents it.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.DialogContent = new System.Windows.Forms.Panel();
			this.pbNavButton = new Aero.Wizard.ImageButton(this.components);
			this.DialogContent.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pbNavButton)).BeginInit();
			this.SuspendLayout();
			this.DialogContent.BackColor = System.Drawing.SystemColors.Control;
			this.DialogContent.Controls.Add(this.pbNavButton);
			this.DialogContent.Location = new System.Drawing.Point(0,0);
			this.DialogContent.Name = "DialogContent";
			this.DialogContent.Size = new System.Drawing.Size(600,413);
			this.DialogContent.TabIndex = 2;
			this.pbNavButton.BackColor = System.Drawing.Color.Transparent;
			this.pbNavButton.DisabledImage = global::Aero.Wizard.Properties.Resources.leftbackbuttondisabled;
			this.pbNavButton.Enabled = false;
			this.pbNavButton.EnabledImage = global::Aero.Wizard.Properties.Resources.leftbackbuttonenabled;
			this.pbNavButton.HoveredImage = global::Aero.Wizard.Properties.Resources.leftbackbuttonhover;
			this.pbNavButton.Location = new System.Drawing.Point(1,5);
			this.pbNavButton.Margin = new System.Windows.Forms.Padding(5,5,10,10);
			this.pbNavButton.Name = "pbNavButton";
			this.pbNavButton.PressedImage = global::Aero.Wizard.Properties.Resources.leftbackbuttonpressed;
			this.pbNavButton.Size = new System.Drawing.Size(29,26);
			this.pbNavButton.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pbNavButton.TabIndex = 4;
			this.pbNavButton.TabStop = false;
			this.pbNavButton.UseLinkCursor = false;
			this.pbNavButton.Click += new System.EventHandler(this.pbNavButton_Click);
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F,96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(600,412);
			this.Controls.Add(this.DialogContent);
			this.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.ForeColor = System.Drawing.SystemColors.ControlText;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(300,400);
			this.Name = "WizardDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "This is a very stupid long title because size matterrs!";
			this.DialogContent.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pbNavButton)).EndInit();
			this.ResumeLayout(false);
		}

        protected override void WndProc(ref Message m)
		{
			// The base call runs first so m.Result already holds the default hit-test answer that
			// is then changed.
			base.WndProc(ref m);
            // 0xA2 is the non-client left-button-up message; because the glass band is reported as
            // caption, clicks there arrive as non-client messages.
            if (m.Msg == 0xA2 && AuxiliaryTitleLinkVisible)
            {
                // LParam holds packed screen coordinates; going through long keeps the cast from
                // overflowing on 64-bit.
                if (IsOverUpdateClick(unchecked((int)(long)m.LParam)))
                {
                    AuxiliaryTitleLinkClick();
                }
            }
            if (m.Msg == (long)UnmanagedAPI.WM_NCHITTEST)
            {
                var result = m.Result;
                // A result of 1 (client area) in the glass band becomes 2 (caption), so dragging
                // the band moves the window.
                if (result.ToInt32() == 1)
                {
                    if (IsOnGlass(unchecked((int)(long)m.LParam)))
                    {
                        m.Result = (IntPtr)2;
                    }
                }
            }
            if (m.Msg == WM_SYSCOMMAND)
            {
                if (m.WParam.ToInt32() == 456)
                    MessageBox.Show(CopyRightsDetail + "\r\n" + ProductDescription,
                           ProductTitle, MessageBoxButtons.OK,
                           MessageBoxIcon.Information);
            }
		}

		private void WizardDialog_KeyDown(object sender, KeyEventArgs e)
		{
            // KeyData equal to Back means no modifier, so this test and the Alt+Left test never
            // both match one key; Backspace is skipped when the active page's own focused control
            // is a UserControl.
            if (BackspaceGoesBack && e.KeyData == Keys.Back && !((ActiveControl as UserControl)?.ActiveControl is UserControl))
            {
                GoBack(sender, e);
            }
            if (e.Alt && e.KeyCode == Keys.Left)
            {
                GoBack(sender, e);
            }
		}

		private void pbNavButton_Click(object Sender, EventArgs e)
		{
			GoBack(Sender, e);
		}
		
		/// <summary>
		/// Does nothing with an empty history. With History [A, B] and C shown: BackClick(C, B)
		/// fires first, C is dropped (not kept for going forward), B is shown, History becomes [A],
		/// and the button stays enabled.
		/// </summary>
		public void GoBack(object sender, EventArgs e)
		{
			Trace.WriteLine("GoBack...");
			if (History.Count >= 1)
			{
				// Raised before anything changes, so handlers still see the current page in the
				// panel.
				BackClick(DialogContent.Controls[0], History[History.Count - 1]);
				if (DialogContent.Controls.Count > 0)
				{
					DialogContent.Controls.RemoveAt(0);
				}
				// The restored page keeps the Fill docking it got when first shown.
				DialogContent.Controls.Add(History.Last());
				DialogContentChanged(History.Last());
				
				Trace.WriteLine("\tto " + History.Last());
				History.RemoveAt(History.Count - 1);
                pbNavButton.Enabled = History.Count > 0;
			}
			Trace.WriteLine("GoBack done.");
		}

		/// <summary>
		/// The panel holds exactly one page at index 0; the shown page is pushed before being
		/// replaced, so the first call leaves History empty and the button disabled.
		/// </summary>
		public void SwitchToPage(Control Content)
		{
			Trace.WriteLine("SwitchToPage: " + Content.GetType().ToString());
			if (DialogContent.Controls.Count > 0)
			{
				History.Add(DialogContent.Controls[0]);
				DialogContent.Controls.RemoveAt(0);
			}
			DialogContent.Controls.Add(Content);
            Content.Dock = DockStyle.Fill;
            DialogContentChanged(Content);
            pbNavButton.Enabled = History.Count > 0;
			Trace.WriteLine("SwitchToPage done.");
		}

		public void SwitchToPage(WizardDialogPage Content)
		{
			Trace.WriteLine("SwitchToPage: " + Content.GetType().ToString());
			if (DialogContent.Controls.Count > 0)
			{
				History.Add(DialogContent.Controls[0]);
				DialogContent.Controls.RemoveAt(0);
			}
			// This overload also gives the page its host before it is added; the Control overload
			// does not.
			Content.HostDialog = this;
			DialogContent.Controls.Add(Content);
            Content.Dock = DockStyle.Fill;
            DialogContentChanged(Content);
            pbNavButton.Enabled = History.Count > 0;
			Trace.WriteLine("SwitchToPage done.");
		}

        /// <summary>
        /// With ClientSize 600×412 and Top 40, the panel goes to (0, 40) at size 600×372.
        /// </summary>
        private void ResizeContentPanel()
        {
            DialogContent.Location = new Point(GlassMargins.Left, GlassMargins.Top);
            DialogContent.Size = new Size(ClientSize.Width - (GlassMargins.Left + GlassMargins.Right), ClientSize.Height - (GlassMargins.Top + GlassMargins.Bottom));
        }
        protected override void OnResize(EventArgs e)
        {
            ResizeContentPanel();

			// The icon is drawn straight onto the window, so it is redrawn after each resize.
			DrawPageIcon();
            base.OnResize(e);
        }

        protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
        {
			scaleFactor = new SizeF(factor.Width, factor.Height);

			// Only scaling up changes the layout: the button moves to (1, 1), loses 5 pixels each
			// way, and the title is centred on it again.
			if (factor.Height > 1F)
			{
				pbNavButton.BorderStyle = BorderStyle.FixedSingle;
				pbNavButton.BorderStyle = BorderStyle.None;
				pbNavButton.Location = new Point(1, 1);
				pbNavButton.Width -= 5;
				pbNavButton.Height -= 5;

				if (NonGlassTitle != null)
				{
					Graphics graphics = CreateGraphics();
					SizeF TextSize = graphics.MeasureString(NonGlassTitle.Text, NonGlassTitle.Font);
					graphics.Dispose();

					NonGlassTitle.Top = pbNavButton.Top + (pbNavButton.Height / 2) - (int)((TextSize.Height / 2) * scaleFactor.Height) + 5;
					// At factor 1.5 the gaps give 7 and 30 pixels, so Left is the button width +
					// 39; the 20 scaled pixels leave room for the 18-pixel page icon.
					NonGlassTitle.Left = pbNavButton.Width + (int)(5 * scaleFactor.Width) + (int)(20 * scaleFactor.Width) + 2;
				}
			}
            base.ScaleControl(factor, specified);
        }
        private void SwitchToBasic()
        {
            // Builds the basic-mode controls only once; later calls from OnPaint and OnTextChanged
            // do nothing until SwitchToGlass removes them.
            if (NonGlassTitle == null)
            {
                if (Application.RenderWithVisualStyles && Environment.OSVersion.Version.Major >= 6)
                {
                    Trace.WriteLine("SwitchToBasic, Rendering with visual styles");
                    BackColor = Color.FromKnownColor(KnownColor.GradientInactiveCaption);
                    DialogContent.BackColor = SystemColors.Window;
                    UnmanagedAPI.WTA_OPTIONS opts = new UnmanagedAPI.WTA_OPTIONS();
                    // The form keeps its frame but stops drawing the caption text and icon, since
                    // the label and page icon take their place.
                    opts.Flags = UnmanagedAPI.WTNCA_NODRAWCAPTION | UnmanagedAPI.WTNCA_NODRAWICON;
                    opts.Mask = UnmanagedAPI.WTNCA_NODRAWCAPTION | UnmanagedAPI.WTNCA_NODRAWICON;
                    UnmanagedAPI.SetWindowThemeAttribute(this.Handle,
                    UnmanagedAPI.WindowThemeAttributeType.WTA_NONCLIENT,
					ref opts,
                        (uint)Marshal.SizeOf(typeof(UnmanagedAPI.WTA_OPTIONS)));
                }
                else
                {
                    Trace.WriteLine("SwitchToBasic, Rendering without visual styles");
                    BackColor = SystemColors.Control;
                    DialogContent.BackColor = SystemColors.Control;
                }

                NonGlassTitle = new Label();
                NonGlassTitle.Text = Text;
                NonGlassTitle.Font = titlefont;

                Graphics graphics = CreateGraphics();
                SizeF TextSize = graphics.MeasureString(NonGlassTitle.Text, NonGlassTitle.Font);

                // The 100 extra pixels keep a somewhat longer title from being clipped without
                // measuring again.
                NonGlassTitle.Width = (int)TextSize.Width + 100;
                NonGlassTitle.Left = pbNavButton.Width + (int)(5 * scaleFactor.Width) + (int)(20 * scaleFactor.Width) + 2;
                // Centres the text on the button: the button's middle minus half the scaled text
                // height, plus 1.
                NonGlassTitle.Top = pbNavButton.Top + (pbNavButton.Height / 2) - (int)((TextSize.Height / 2) * scaleFactor.Height) + 1;
                Controls.Add(NonGlassTitle);

                AuxiliaryTitleLink = new LinkLabel();
                AuxiliaryTitleLink.Text = AuxiliaryTitleLinkText;
                AuxiliaryTitleLink.Font = titlefont;

                SizeF LinkSize = graphics.MeasureString(AuxiliaryTitleLink.Text, AuxiliaryTitleLink.Font);
                graphics.Dispose();

                AuxiliaryTitleLink.Width = (int)LinkSize.Width;
                AuxiliaryTitleLink.Left = ClientSize.Width - AuxiliaryTitleLink.Width - 5;
                AuxiliaryTitleLink.Top = pbNavButton.Top + (pbNavButton.Height / 2) - (int)(AuxiliaryTitleLink.Height / 2 * scaleFactor.Height) + 1;
                // Right anchoring keeps the link at the right edge when the form is resized.
                AuxiliaryTitleLink.Anchor = AnchorStyles.Top | AnchorStyles.Right;
                AuxiliaryTitleLink.Visible = AuxiliaryTitleLinkVisible;
                AuxiliaryTitleLink.LinkClicked += (s, e) =>
                {
                    AuxiliaryTitleLinkClick();
                };
                Controls.Add(AuxiliaryTitleLink);
                SwitchVisualStyleMode(false);
            }
        }
        private void SwitchToGlass(bool force)
        {
            // force is true from the constructor; from OnPaint it acts only if basic controls
            // exist, that is, when composition came on after basic mode was built.
            if (force || NonGlassTitle != null)
            {
                Trace.WriteLine("SwitchToGlass, force: " + force.ToString());
                // Black client pixels in the extended frame let DWM show the glass through them.
                BackColor = Color.Black;
                DialogContent.BackColor = Application.RenderWithVisualStyles ? SystemColors.Window : SystemColors.Control;
                UnmanagedAPI.DwmExtendFrameIntoClientArea(Handle, ref GlassMargins);
                UnmanagedAPI.WTA_OPTIONS opts = new UnmanagedAPI.WTA_OPTIONS();
                opts.Flags = UnmanagedAPI.WTNCA_NODRAWCAPTION | UnmanagedAPI.WTNCA_NODRAWICON;
                opts.Mask = UnmanagedAPI.WTNCA_NODRAWCAPTION | UnmanagedAPI.WTNCA_NODRAWICON;
                UnmanagedAPI.SetWindowThemeAttribute(this.Handle,
                UnmanagedAPI.WindowThemeAttributeType.WTA_NONCLIENT,
	            ref opts,
                (uint)Marshal.SizeOf(typeof(UnmanagedAPI.WTA_OPTIONS)));
                Controls.Remove(NonGlassTitle);
                // Clearing both fields lets SwitchToBasic rebuild them if composition is turned
                // off again.
                NonGlassTitle = null;
                Controls.Remove(AuxiliaryTitleLink);
                AuxiliaryTitleLink = null;
                SwitchVisualStyleMode(true);
            }
        }

        private bool IsOnGlass(int lParam)
        {
            // Shifting left then right by 16 sign-extends the low word: a screen x of -10 on a
            // monitor to the left stays -10 rather than 65526.
            var xPos = (lParam << 16) >> 16;
            var yPos = lParam >> 16;
            var position = PointToClient(new Point(xPos, yPos));
            return position.Y < (GlassMargins.Top);
        }

        private bool IsOverUpdateClick(int lParam)
        {
            var xPos = (lParam << 16) >> 16;
            var yPos = lParam >> 16;
            var position = PointToClient(new Point(xPos, yPos));
            // The point counts only between y 16 and 39 in the band; with AuxiliaryTitleLinkWidth
            // still -1 the limit is Width + 1, which no client point exceeds.
            if (position.Y < GlassMargins.Top && position.Y > 15)
            {
                // With a width of 600 and a measured link of 80, only x above 520 counts, while
                // the link is drawn from x 510.
                return position.X > (ClientRectangle.Width - AuxiliaryTitleLinkWidth);
            }
            return false;
        }
		
		/// <summary>
		/// Renders text with a glow into a 32-bit memory bitmap through DrawThemeTextEx, then
		/// copies it to the window at ctlrct; failures inside the drawing are only logged.
		/// </summary>
		private void DrawTextOnGlass(IntPtr hwnd, string text, Font font, System.Drawing.Rectangle ctlrct, int iglowSize)
		{
			UnmanagedAPI.RECT rect = default(UnmanagedAPI.RECT);
			UnmanagedAPI.RECT rect2 = default(UnmanagedAPI.RECT);
			rect.left = ctlrct.Left;
			// Widens and heightens the target by twice the glow size, so a glow of 10 adds 20
			// pixels each way.
			rect.right = ctlrct.Right + 2 * iglowSize;
			rect.top = ctlrct.Top;
			rect.bottom = ctlrct.Bottom + 2 * iglowSize;
			rect2.left = 0;
			rect2.top = 0;
			rect2.right = rect.right - rect.left;
			rect2.bottom = rect.bottom - rect.top;
			Graphics graphics = Graphics.FromHwnd(hwnd);
			IntPtr intPtr = graphics.GetHdc();
			IntPtr hdc = UnmanagedAPI.CreateCompatibleDC(intPtr);
			IntPtr intPtr2;
			IntPtr gdiObj = IntPtr.Zero;
			IntPtr value;
			int uFormat = 2048 | (int)UnmanagedAPI.DT_CENTER | (int)UnmanagedAPI.DT_VCENTER | (int)UnmanagedAPI.DT_SINGLELINE;
			var bitmapInfo = new UnmanagedAPI.BITMAPINFO();
			// A negative height makes the bitmap top-down, matching the rect2 coordinates that
			// start at 0,0.
			bitmapInfo.bmiHeader.biHeight = -(rect.bottom - rect.top);
			bitmapInfo.bmiHeader.biWidth = rect.right - rect.left;
			bitmapInfo.bmiHeader.biPlanes = 1;
			bitmapInfo.bmiHeader.biSize = (uint)Marshal.SizeOf(typeof(UnmanagedAPI.BITMAPINFOHEADER));
			bitmapInfo.bmiHeader.biBitCount = 32;
			bitmapInfo.bmiHeader.biCompression = UnmanagedAPI.BI_RGB;
			if (UnmanagedAPI.SaveDC(hdc) != 0)
			{
				intPtr2 = UnmanagedAPI.CreateDIBSection(hdc, ref bitmapInfo, UnmanagedAPI.DIB_RGB_COLORS, 0, new IntPtr(0), 0u);
				if (intPtr2 != IntPtr.Zero)
				{
					gdiObj = UnmanagedAPI.SelectObject(hdc, intPtr2);
					IntPtr hFont = font.ToHfont();
					value = UnmanagedAPI.SelectObject(hdc, hFont);
					try
					{
						var visualStyleRenderer = new System.Windows.Forms.VisualStyles.VisualStyleRenderer(System.Windows.Forms.VisualStyles.VisualStyleElement.Window.Caption.Active);
						var pOptions = default(UnmanagedAPI.DTTOPTS);
						pOptions.dwSize = (uint)Marshal.SizeOf(typeof(UnmanagedAPI.DTTOPTS));
						pOptions.dwFlags = UnmanagedAPI.DTT_COMPOSITED | UnmanagedAPI.DTT_GLOWSIZE;
						pOptions.iGlowSize = iglowSize;
						UnmanagedAPI.DrawThemeTextEx(visualStyleRenderer.Handle, hdc, 0, 0, text, -1, (int)uFormat, ref rect2, ref pOptions);
						UnmanagedAPI.BitBlt(intPtr, rect.left, rect.top, rect.right - rect.left, rect.bottom - rect.top, hdc, 0, 0, UnmanagedAPI.SRCCOPY);
					}
					catch (Exception ex)
					{
						Trace.WriteLine("DrawTextOnGlass: " + ex.GetBaseException().Message);
					}
					// Puts the original bitmap and font back into the memory DC before deleting
					// the bitmap and font handles that were created here.
					UnmanagedAPI.SelectObject(hdc, gdiObj);
					UnmanagedAPI.SelectObject(hdc, value);
					UnmanagedAPI.DeleteObject(intPtr2);
					UnmanagedAPI.DeleteObject(hFont);
					UnmanagedAPI.ReleaseDC(hdc, -1);
					UnmanagedAPI.DeleteDC(hdc);
				}
			}
			graphics.ReleaseHdc(intPtr);
			graphics.Dispose();
		}
		/// <summary>
		/// Draws the form's icon at 18×18 scaled pixels, 5 scaled pixels right of and below the nav
		/// button's top.
		/// </summary>
		private void DrawPageIcon()
		{
			using (Graphics g = Graphics.FromHwnd(Handle))
			using (Bitmap icon = Icon.ToBitmap())
			{
				g.DrawImage(icon, pbNavButton.Right + (5 * scaleFactor.Width), pbNavButton.Top + (5 * scaleFactor.Height), 18 * scaleFactor.Width, 18 * scaleFactor.Height);
			}
		}

        protected override void OnPaint(PaintEventArgs e)
        {
            // Composition is checked on each paint, so a change in either direction switches mode
            // here.
            if (isGlassEnabled)
            {
                SwitchToGlass(false);
				// x skips the button, a 5-pixel gap, the 18-pixel icon and another gap: a button
				// ending at 30 gives x 58; the negative top and extra height let vertical centring
				// place the text in the band.
				DrawTextOnGlass(Handle, Text, titlefont, new Rectangle(pbNavButton.Right + 5 + 18 + 5, -pbNavButton.Bottom + 5, (int)e.Graphics.MeasureString(Text, titlefont).Width, GlassMargins.Top + CustomNonClientArea), 10);
                if (AuxiliaryTitleLinkVisible)
                {
                    if (AuxiliaryTitleLinkWidth == -1)
                    {
                        // Measured once; later text changes keep the first width.
                        AuxiliaryTitleLinkWidth = (int)e.Graphics.MeasureString(AuxiliaryTitleLinkText, titlefont).Width;
                    }
                    using (Font linkfont = new Font(titlefont, FontStyle.Underline))
                    {
                        DrawTextOnGlass(Handle, AuxiliaryTitleLinkText, linkfont, new Rectangle((ClientRectangle.Width - AuxiliaryTitleLinkWidth - 10), -pbNavButton.Bottom + 5, AuxiliaryTitleLinkWidth, GlassMargins.Top + CustomNonClientArea), 10);
                    }
                }
            }
            else
            {
                SwitchToBasic();
            }
			DrawPageIcon();
            base.OnPaint(e);
        }

        protected override void OnActivated(EventArgs e)
        {
			// Basic styled mode imitates the active and inactive caption colours with the form
			// background.
			if (!isGlassEnabled && Application.RenderWithVisualStyles)
			{
				BackColor = System.Drawing.Color.FromKnownColor(KnownColor.GradientActiveCaption);
			}
			base.OnActivated(e);
        }

		protected override void OnDeactivate(EventArgs e)
		{
			if (!isGlassEnabled && Application.RenderWithVisualStyles)
			{
				BackColor = System.Drawing.Color.FromKnownColor(KnownColor.GradientInactiveCaption);
			}
			base.OnDeactivate(e);
		}
		
		protected override void OnTextChanged(EventArgs e)
		{
			if (isGlassEnabled)
			{
				Refresh();
			}
			else
			{
				// Ensures the label exists before copying the new title into it.
				SwitchToBasic();
				NonGlassTitle.Text = Text;
			}
			base.OnTextChanged(e);
		}

		public DialogResult ShowDialog(Control Page)
		{
			// The first page goes in before the modal loop starts, so the dialog opens on it.
			SwitchToPage(Page);
			return ShowDialog();
		}

		public void Close(DialogResult dialogResult)
		{
			// For a dialog shown with ShowDialog, setting DialogResult ends the modal loop;
			// Form.Close is not called.
			DialogResult = dialogResult;
		}
	}
}

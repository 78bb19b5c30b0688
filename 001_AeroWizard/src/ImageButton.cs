using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Aero.Wizard
{
	/// <summary>
	/// A picture that acts as a button: it shows the image that fits its state.
	/// </summary>
	public class ImageButton : PictureBox
	{
		public ImageButton(IContainer container)
		{
			container.Add(this);
		}

		public Image DisabledImage { get; set; }
		public Image EnabledImage { get; set; }
		public Image HoveredImage { get; set; }
		public Image PressedImage { get; set; }
		public bool UseLinkCursor { get; set; }

		protected override void OnEnabledChanged(EventArgs e)
		{
			ShowImage(EnabledImage);
			base.OnEnabledChanged(e);
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			ShowImage(HoveredImage);
			Cursor = UseLinkCursor ? Cursors.Hand : Cursors.Default;
			base.OnMouseEnter(e);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			ShowImage(EnabledImage);
			base.OnMouseLeave(e);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			ShowImage(PressedImage);
			base.OnMouseDown(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			// The click that runs before this may have disabled the button.
			ShowImage(ClientRectangle.Contains(e.Location) ? HoveredImage : EnabledImage);
			base.OnMouseUp(e);
		}

		private void ShowImage(Image image)
		{
			Image = Enabled ? image : DisabledImage;
		}
	}
}

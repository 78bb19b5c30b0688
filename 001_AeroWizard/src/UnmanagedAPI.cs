/*
 * Declares the Windows calls and native layouts behind the glass look. The DWM calls report
 * whether composition is on and extend the frame into the client area. SetWindowThemeAttribute
 * hides the caption text and icon. The GDI and theme calls let text be drawn with a glow into an
 * off-screen bitmap and then copied to the window. The structs use sequential layout, so their
 * field order is the native order and must not be changed.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Aero.Wizard
{
	/// <summary>
	/// The Windows desktop API (dwmapi, uxtheme, gdi32, user32) that WizardDialog calls for the
	/// glass frame, the caption hit test and the glowing text.
	/// </summary>
	internal static class UnmanagedAPI
	{
		/// <summary>
		/// Sent to ask which part of the window lies under a point; the answer goes back in the
		/// message result.
		/// </summary>
		public const int WM_NCHITTEST = 0x0084;

		/// <summary>
		/// Bits for WTA_OPTIONS: Mask chooses which bits of Flags count, so a bit takes effect only
		/// when it is set in both.
		/// </summary>
		public const uint WTNCA_NODRAWCAPTION = 0x00000001;
		public const uint WTNCA_NODRAWICON = 0x00000002;

		public const uint DT_CENTER = 0x00000001;
		public const uint DT_VCENTER = 0x00000004;
		public const uint DT_SINGLELINE = 0x00000020;

		public const uint BI_RGB = 0;
		public const uint DIB_RGB_COLORS = 0;
		public const uint SRCCOPY = 0x00CC0020;

		public const uint DTT_GLOWSIZE = 0x00000800;
		public const uint DTT_COMPOSITED = 0x00002000;

		public enum WindowThemeAttributeType
		{
			WTA_NONCLIENT = 1
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct Margins
		{
			public int Left;
			public int Right;
			public int Top;
			public int Bottom;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct WTA_OPTIONS
		{
			public uint Flags;
			public uint Mask;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct RECT
		{
			public int left;
			public int top;
			public int right;
			public int bottom;
		}

		/// <summary>
		/// biSize must hold the size of this header; a negative biHeight describes a top-down
		/// bitmap.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct BITMAPINFOHEADER
		{
			public uint biSize;
			public int biWidth;
			public int biHeight;
			public ushort biPlanes;
			public ushort biBitCount;
			public uint biCompression;
			public uint biSizeImage;
			public int biXPelsPerMeter;
			public int biYPelsPerMeter;
			public uint biClrUsed;
			public uint biClrImportant;
		}

		/// <summary>
		/// bmiColors stands for the colour table that follows the header, with room for a single
		/// entry.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct BITMAPINFO
		{
			public BITMAPINFOHEADER bmiHeader;
			public uint bmiColors;
		}

		/// <summary>
		/// dwSize must be set to the size of this struct before the call. dwFlags chooses which
		/// other fields are read, such as DTT_GLOWSIZE for iGlowSize.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct DTTOPTS
		{
			public uint dwSize;
			public uint dwFlags;
			public uint crText;
			public uint crBorder;
			public uint crShadow;
			public int iTextShadowType;
			public Point ptShadowOffset;
			public int iBorderSize;
			public int iFontPropId;
			public int iColorPropId;
			public int iStateId;
			public bool fApplyOverlay;
			public int iGlowSize;
			public IntPtr pfnDrawTextCallback;
			public IntPtr lParam;
		}

		/// <summary>
		/// Returns an HRESULT, 0 on success, and writes the answer into pfEnabled.
		/// </summary>
		[DllImport("dwmapi.dll")]
		public static extern int DwmIsCompositionEnabled(ref bool pfEnabled);

		[DllImport("dwmapi.dll")]
		public static extern int DwmExtendFrameIntoClientArea(IntPtr hWnd, ref Margins pMarInset);

		[DllImport("uxtheme.dll")]
		public static extern int SetWindowThemeAttribute(IntPtr hwnd, WindowThemeAttributeType eAttribute, ref WTA_OPTIONS pvAttribute, uint cbAttribute);

		[DllImport("uxtheme.dll", CharSet = CharSet.Unicode)]
		public static extern int DrawThemeTextEx(IntPtr hTheme, IntPtr hdc, int iPartId, int iStateId, string pszText, int cchText, int dwTextFlags, ref RECT pRect, ref DTTOPTS pOptions);

		[DllImport("gdi32.dll")]
		public static extern IntPtr CreateCompatibleDC(IntPtr hdc);

		[DllImport("gdi32.dll")]
		public static extern int SaveDC(IntPtr hdc);

		[DllImport("gdi32.dll")]
		public static extern IntPtr CreateDIBSection(IntPtr hdc, ref BITMAPINFO pbmi, uint usage, int ppvBits, IntPtr hSection, uint offset);

		[DllImport("gdi32.dll")]
		public static extern IntPtr SelectObject(IntPtr hdc, IntPtr h);

		[DllImport("gdi32.dll")]
		public static extern bool BitBlt(IntPtr hdc, int x, int y, int cx, int cy, IntPtr hdcSrc, int x1, int y1, uint rop);

		[DllImport("gdi32.dll")]
		public static extern bool DeleteObject(IntPtr ho);

		[DllImport("gdi32.dll")]
		public static extern bool DeleteDC(IntPtr hdc);

		[DllImport("user32.dll")]
		public static extern int ReleaseDC(IntPtr hWnd, int hDC);
	}
}

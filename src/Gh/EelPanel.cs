using System;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.Kernel;

namespace Eel.Gh
{
	/// <summary>
	/// Layout measurements for the panel of wire settings in the component's own menu,
	/// taken from the canvas font so the controls can be placed by hand.
	/// </summary>
	internal static class EelPanel
	{
		/// <summary>Padding around the panel's content.</summary>
		public const int Pad = 10;

		public const int TrayPad = 8;
		public const int InnerGap = 8;
		public const int FieldW = 48;

		/// <summary>
		/// The minimum panel width in pixels, used when the measured rows are narrower.
		/// </summary>
		private const int Floor = 178;

		/// <summary>The component bar's own font, at its own size and DPI.</summary>
		private static Font Font
		{
			get { return GH_FontServer.Standard; }
		}

		private static int Measure(string text)
		{
			return TextRenderer.MeasureText(text, Font).Width;
		}

		/// <summary>The label column, measured from its text.</summary>
		public static int LabelWidth
		{
			// Measured from the longest label text plus 6 pixels of slack.
			get { return Measure("Corner") + 6; }
		}

		/// <summary>
		/// The panel's width: the wider of the row of drop-downs and fields and the
		/// row of toggles, never less than the floor.
		/// </summary>
		public static int Width
		{
			get
			{
				// The drop-down width fits the longer of its two choices, plus 18 pixels for the
				// arrow.
				int drops = Math.Max(Measure("Curved"), Measure("Straight")) + 18;
				int fields = Pad
					+ Math.Max(drops * 2, InnerGap + LabelWidth + InnerGap + FieldW + InnerGap)
					+ Pad;
				int toggles = 0;
				foreach (var text in new[] { "By type", "Show key", "Labels" })
				{
					toggles = Math.Max(toggles, Measure(text));
				}
				// The extra 40 pixels are room for the toggle itself beside its label.
				int flags = Pad + toggles + InnerGap + 40 + Pad;
				return Math.Max(Floor, Math.Max(fields, flags));
			}
		}
	}
}

/*
 * Describes the plug-in to Grasshopper through fixed name, description, id, author and version
 * strings, plus an icon read on first request from an embedded PNG and cached in a static field.
 */
using System;
using System.Drawing;
using System.Reflection;
using Grasshopper.Kernel;

namespace Eel
{
	/// <summary>The plug-in's entry in Grasshopper's component bar.</summary>
	public class EelInfo : GH_AssemblyInfo
	{
		/// <summary>
		/// Shared by every instance and stays null until the resource is found, so a missing
		/// resource is looked up again on each read.
		/// </summary>
		private static Bitmap _icon;

		public override string Name
		{
			get { return "Eel"; }
		}

		/// <summary>The plug-in icon, loaded once from the embedded resource.</summary>
		public override Bitmap Icon
		{
			get
			{
				if (_icon != null)
				{
					return _icon;
				}

				using (var stream = Assembly.GetExecutingAssembly()
					.GetManifestResourceStream("Eel.Resources.icon24.png"))
				{
					// With no resource stream, no bitmap is built and null is returned.
					if (stream != null)
					{
						_icon = new Bitmap(stream);
					}
				}

				return _icon;
			}
		}

		public override string Description
		{
			get
			{
				return "Straight, colour-coded wires for the Grasshopper canvas: orthogonal routing "
					+ "around components, colour by data type with a legend, hand-placed breaks, and "
					+ "wireless send and receive. Requires a licence key.";
			}
		}

		public override Guid Id
		{
			get { return new Guid("c87041cd-a43c-4e69-b941-869488d4a5d6"); }
		}

		public override string AuthorName
		{
			get { return "Jane Doe"; }
		}

		public override string AuthorContact
		{
			get { return "jane.doe@mail.example"; }
		}

		public override string AssemblyVersion
		{
			get { return "0.2.0"; }
		}
	}
}

using Eel.Gh.Legend;
using Eel.Gh.Licensing;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.Kernel;

namespace Eel.Gh
{
	/// <summary>
	/// Runs when Grasshopper loads the plug-in: initialises the licence, binds
	/// documents to their wire stores, and installs the wire renderer.
	/// </summary>
	public class EelPriority : GH_AssemblyPriority
	{
		public override GH_LoadingInstruction PriorityLoad()
		{
			// The licence is set up first, before documents are bound or the renderer is
			// installed.
			Licence.Initialise();
			DocumentBinder.Attach();

			WirePainter.Attach();
			return GH_LoadingInstruction.Proceed;
		}
	}
}

/*
 * Draws a sender's tag pointing left, toward its input, with no extra button.
 */
using Grasshopper.GUI.Canvas;

namespace Eel.Gh.Wireless
{
    public class EelSenderAttributes : WirelessAttributes
    {
        public EelSenderAttributes(EelSender owner) : base(owner)
        {
        }

        protected override bool PointsLeft { get { return true; } }
    }
}

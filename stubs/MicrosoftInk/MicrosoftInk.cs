// Stand-in for the Tablet PC SDK's Microsoft.Ink assembly (Windows only, served by no registry).
// Types only: nothing in the plug-in creates an ink collector or raises these events.
using System;

namespace Microsoft.Ink
{
    public static class PacketProperty
    {
        public static readonly Guid NormalPressure = new Guid("7307502d-f9f4-4e18-b3f2-2ce1b1a3610c");
    }

    public class Stroke
    {
        public Guid[] PacketDescription { get; set; } = new Guid[0];
    }

    public class InkCollectorStrokeEventArgs : EventArgs
    {
    }

    public class InkCollectorNewPacketsEventArgs : EventArgs
    {
        public Stroke Stroke { get; set; }

        public int[] PacketData { get; set; } = new int[0];
    }

    public delegate void InkCollectorStrokeEventHandler(object sender, InkCollectorStrokeEventArgs e);
}

/*
 * Declares an internal callback signature that takes a sender and three integer values.
 */
using System;

namespace SigToolESIDeviceGV
{
    /// <summary>
    /// Being internal, this delegate type is usable only within its own assembly.
    /// </summary>
    internal delegate void PacketHandler(Object sender, int X, int Y, int P);
}

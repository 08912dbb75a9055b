/*
 * Exposes three configuration values read straight from Settings, and derives a pen stroke width
 * from an image's height.
 */
using SollaRix;

namespace SigToolESIDeviceGV
{
    struct ESIConfigures
    {
        internal static GemViewDisplayIdleAppearance GemViewDisplayAppearance => Settings.DisplayAppearance;
        internal static PenEnableMode PenControlCase => Settings.PenControlCase;
        internal static ESIMode UseCase => Settings.ESIMode;
    }

    static class ESISettings
    {
        internal static int GetPenWidth(int imageWidth, int imageHeight)
        {
            int width = 1;
            if (imageHeight > 25)
            {
                // Integer division: height 200 gives 8 and height 30 gives 1, while heights of 25
                // or less keep the width at 1.
                width = imageHeight * 4 / 100;
            }
            return width;
        }
    }
}

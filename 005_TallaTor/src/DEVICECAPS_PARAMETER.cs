/*
 * Holds named integer constants as public const fields on a class with no state or behaviour, so
 * each value is compiled directly into every caller that uses it.
 */
namespace TallaTor
{
    public class DEVICECAPS_PARAMETER
    {
        /// <summary>
        /// The values rise in steps of two from 0 to 44, then jump to 88 and 90 for the last two,
        /// so they do not form a contiguous range that could be looped over.
        /// </summary>
        public const int DRIVERVERSION = 0;
        public const int TECHNOLOGY = 2;
        public const int HORZSIZE = 4;
        public const int VERTSIZE = 6;
        public const int HORZRES = 8;
        public const int VERTRES = 10;
        public const int BITSPIXEL = 12;
        public const int PLANES = 14;
        public const int NUMBRUSHES = 16;
        public const int NUMPENS = 18;
        public const int NUMMARKERS = 20;
        public const int NUMFONTS = 22;
        public const int NUMCOLORS = 24;
        public const int PDEVICESIZE = 26;
        public const int CURVECAPS = 28;
        public const int LINECAPS = 30;
        public const int POLYGONALCAPS = 32;
        public const int TEXTCAPS = 34;
        public const int CLIPCAPS = 36;
        public const int RASTERCAPS = 38;
        public const int ASPECTX = 40;
        public const int ASPECTY = 42;
        public const int ASPECTXY = 44;
        public const int LOGPIXELSX = 88;
        public const int LOGPIXELSY = 90;
    }
}

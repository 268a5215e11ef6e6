/*
 * Initialisation data carrying a dynamic's sprite size, 32 by 32 by default.
 */
using SdlDotNet.Core;

namespace Jalromex.Entities
{
    public class EI_Dynamic : EntityInitialisation
    {
        public int mWidth = 32;
        public int mHeight = 32;
    }
}

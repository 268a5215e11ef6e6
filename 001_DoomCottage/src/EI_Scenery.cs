/*
 * Holds a scenery entity's settings as public fields, with defaults of static, destructible,
 * health 10, ammo 5, five planks and height 32.
 */
using System;
using Jalromex;
using Jalromex.Entities;

namespace DoomCottage
{
    public class EI_Scenery : EI_Dynamic
    {
        public Boolean Static = true;
        public Int32 Health = 10;
        public Int32 Ammo = 5;
        public Int32 Planks = 5;
        public Int32 ZHeight = 32;
        public String AnimFilename;
        public Boolean Horizontal;
        public Boolean Destructible = true;
        public String Name;
        public Boolean FadeOut;
        public Boolean Portal;
    }
}

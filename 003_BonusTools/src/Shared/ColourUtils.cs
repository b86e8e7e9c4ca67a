/*
 * Returns the name of the first entry in a colour list whose rgb string exactly matches the given
 * one, or null when none does.
 */
using System.Collections.Generic;

namespace BonusTools.Shared
{
    public static partial class ColourUtils
    {
        public static string getColorNameFromRgb(List<ColourUtils.ColorName> colorList, string rgb)
        {
            string retVal = null;

            // String == is ordinal and case-sensitive, so "ff0000" will not match "FF0000".
            ColourUtils.ColorName colorName = colorList.Find(x => x.rgb == rgb);
            if (colorName != null)
            {
                retVal = colorName.name;
            }

            return retVal;
        }
    }
}

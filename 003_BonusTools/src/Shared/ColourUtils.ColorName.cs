namespace BonusTools.Shared
{
    public static partial class ColourUtils
    {
        /// <summary>
        /// A named colour; rgb is the text that getColorNameFromRgb compares exactly.
        /// </summary>
        public class ColorName
        {
            public string name { get; set; }
            public string rgb { get; set; }
        }
    }
}

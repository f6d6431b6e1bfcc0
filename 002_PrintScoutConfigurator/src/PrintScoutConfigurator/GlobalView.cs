/*
 * Holds shared, fully opaque ARGB colours as public static fields.
 */
using System.Drawing;

namespace PrintScoutConfigurator
{
    class GlobalView
    {
        public static Color WINDOWS_COLOR = Color.FromArgb(255, 236, 243, 253);
        public static Color LATERAL_COLOR = Color.FromArgb(255, 195, 216, 247);
        /// <summary>
        /// Color is a struct, so this copies WINDOWS_COLOR's value, and reassigning one later
        /// leaves the other unchanged.
        /// </summary>
        public static Color TABS_COLOR = WINDOWS_COLOR;
        public static Color BUTTON_SELECTED = Color.FromArgb(255, 152, 188, 241);
        public static Color BUTTON_TEXT = Color.FromArgb(255, 14, 82, 166);
    }
}

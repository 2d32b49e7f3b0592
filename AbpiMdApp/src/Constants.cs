/*
 * Holds shared brushes for interface states: a pale red for errors, a yellow for warnings, a green
 * for OK, and a transparent brush.
 */
using System.Windows.Media;

namespace AbpiMdApp
{

    public static class Constants
    {

        public static class Colors
        {

            public static readonly SolidColorBrush InterfaceErrorRed = new SolidColorBrush(Color.FromRgb(226, 167, 161));
            public static readonly SolidColorBrush InterfaceWarningYellow = new SolidColorBrush(Color.FromRgb(255, 250, 133));
            public static readonly SolidColorBrush InterfaceOkGreen = new SolidColorBrush(Color.FromRgb(213, 226, 170));
            /// <summary>
            /// Alpha 0 makes this brush invisible whatever its RGB values are.
            /// </summary>
            public static readonly SolidColorBrush Transparent = new SolidColorBrush(Color.FromArgb(0, 255, 255, 255));
        }



    }
}

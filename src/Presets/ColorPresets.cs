/*
 * Holds the plugin's interface colors. Base colors are kept as hex strings and parsed once into
 * System.Drawing colors, which are read as static fields. A lazily created singleton with
 * double-checked locking sits alongside, though reading the colors needs no instance.
 */
using System.Security.Cryptography.X509Certificates;

namespace Cephalopod.Presets
{
    using Color = System.Drawing.Color;
    internal class ColorPresets
    {
        private static readonly object lockObject = new object();
        private static ColorPresets _instance = null;
        private ColorPresets()
        {
        }

        /// <summary>
        /// The null check is repeated inside the lock, so two threads that both pass the first
        /// check still create only one instance.
        /// </summary>
        public static ColorPresets Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (lockObject)
                    {
                        if (_instance == null)
                        {
                            _instance = new ColorPresets();
                        }
                    }
                }
                return _instance;
            }
        }

        // Base Colors:
        static string base_colors_gray_100 = "#FF242120";
        /// <summary>
        /// Static initializers run in text order, so these strings must stay above the Color fields
        /// that read them; moved below them, FromHtml would be handed null.
        /// </summary>
        static string base_colors_gray_200 = "#FF2E2E2E";
        static string base_colors_gray_300 = "#FF3D3D3D";
        static string base_colors_gray_800 = "#FFE6E6E6";
        static string base_colors_blue_300 = "#FF077AAB";
        static string base_colors_blue_500 = "#FF00B2FF";

        // Semantic Colors:
        public static Color semantic_colors_interactive_background_default = 
            System.Drawing.ColorTranslator.FromHtml(base_colors_gray_300);
        public static Color semantic_colors_interactive_general_selected = 
            System.Drawing.ColorTranslator.FromHtml(base_colors_blue_300);
        public static Color semantic_colors_interactive_background_hover = 
            System.Drawing.ColorTranslator.FromHtml(base_colors_blue_500);

        public static Color semantic_colors_text_light = 
            System.Drawing.ColorTranslator.FromHtml(base_colors_gray_800);
        public static Color semantic_colors_text_dark = 
            System.Drawing.ColorTranslator.FromHtml(base_colors_gray_200);

    }
}

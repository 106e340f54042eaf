using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace IDE.Properties
{
    /// <summary>
    /// The images the code names. The art is missing, so each one is a blank 16x16 placeholder
    /// (the editor's error and warning marks a filled circle), made on first use and then shared.
    /// </summary>
    internal static class Resources
    {
        private static readonly Dictionary<string, Bitmap> images = new Dictionary<string, Bitmap>();

        private static Bitmap Get([CallerMemberName] string name = null)
        {
            lock (images)
            {
                Bitmap bmp;
                if (!images.TryGetValue(name, out bmp))
                {
                    bmp = new Bitmap(16, 16);
                    images[name] = bmp;
                }
                return bmp;
            }
        }

        private static Bitmap Mark(Color color, [CallerMemberName] string name = null)
        {
            lock (images)
            {
                bool made = images.ContainsKey(name);
                Bitmap bmp = Get(name);
                if (!made)
                {
                    using (Graphics g = Graphics.FromImage(bmp))
                    using (Brush brush = new SolidBrush(color))
                    {
                        g.FillEllipse(brush, 2, 2, 12, 12);
                    }
                }
                return bmp;
            }
        }

        internal static Bitmap menu_project => Get();
        internal static Bitmap SaveAll => Get();
        internal static Bitmap Action_Open => Get();
        internal static Bitmap Action_Save_12x12 => Get();
        internal static Bitmap _077_AddFile_16x16_72 => Get();
        internal static Bitmap code => Get();
        internal static Bitmap settings => Get();
        internal static Bitmap change_chip => Get();
        internal static Bitmap Stop_16px_1097637_easyicon_net => Get();
        internal static Bitmap Download => Get();
        internal static Bitmap CytaTroWriterII_Icon_2 => Get();
        internal static Bitmap annotation => Get();
        internal static Bitmap kill_annotation => Get();
        internal static Bitmap forword => Get();
        internal static Bitmap backward => Get();
        internal static Bitmap EditError => Mark(Color.Red);
        internal static Bitmap EditWarning => Mark(Color.Gold);
        internal static Bitmap DeleteHS => Get();
        internal static Bitmap first_en => Get();
        internal static Bitmap first_dis => Get();
        internal static Bitmap prev_en => Get();
        internal static Bitmap prev_dis => Get();
        internal static Bitmap next_en => Get();
        internal static Bitmap next_dis => Get();
        internal static Bitmap last_en => Get();
        internal static Bitmap last_dis => Get();
    }
}

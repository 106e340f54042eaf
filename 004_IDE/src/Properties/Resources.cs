/*
 * Gives each named image property a 16x16 bitmap, created the first time that property is read and
 * returned as the same object afterwards. Every property calls Get with no argument, so the
 * compiler fills in the property's own name as the cache key, and two properties never share a
 * bitmap.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace IDE.Properties
{
    /// <summary>
    /// The images the code names. The art is missing, so each one is a blank 16x16 placeholder,
    /// made on first use and then shared.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Entries are never removed, so each bitmap is kept and shared by all callers for the life
        /// of the process.
        /// </summary>
        private static readonly Dictionary<string, Bitmap> images = new Dictionary<string, Bitmap>();

        private static Bitmap Get([CallerMemberName] string name = null)
        {
            // The lock makes the lookup and insert one step, so two threads reading the same
            // property at once get one bitmap rather than two.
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

        /// <summary>
        /// Reading menu_project calls Get("menu_project"): the first read creates and stores the
        /// bitmap, and later reads return that stored object.
        /// </summary>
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
        internal static Bitmap EditError => Get();
        internal static Bitmap EditWarning => Get();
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

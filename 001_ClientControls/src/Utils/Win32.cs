/*
 * Exposes user32's FlashWindowEx, which flashes a window's caption or taskbar button.
 */
using System.Runtime.InteropServices;

namespace Client.Controls.Utils
{
    public static class Win32
    {
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool FlashWindowEx(ref FLASHWINFO pwfi);
    }
}

/*
 * Mirrors the Win32 FLASHWINFO layout for FlashWindowEx; cbSize must hold the struct size.
 */
using System;

namespace Client.Controls.Utils
{
    public struct FLASHWINFO
    {
        public uint cbSize;
        public IntPtr hwnd;
        public uint dwFlags;
        public uint uCount;
        public uint dwTimeout;
    }
}

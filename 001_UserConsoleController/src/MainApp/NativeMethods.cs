/*
 * Declares user32 and kernel32 P/Invoke bindings for attaching to a console, simulating key
 * presses, and reading or changing window placement, focus and style. Two private externs are
 * wrapped: AttachConsole is fixed to the parent process, and KeyPress sends a key-down followed by
 * a key-up.
 */
using System;
using System.Runtime.InteropServices;

namespace VideoOS
{
    /// <summary>
    /// The user32 and kernel32 functions that the Server Configurator and the setup bootstrapper call.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// AttachConsole reads -1 as the calling process's parent rather than as a process id.
        /// </summary>
        private const int AttachParentProcess = -1;
        /// <summary>
        /// Without this flag keybd_event sends a key-down event.
        /// </summary>
        private const uint KeyEventKeyUp = 0x0002;

        public enum VirtualKey : byte
        {
            Return = 0x0D,
        }

        public enum ShowWindowEnum
        {
            Restore = 9,
        }

        /// <summary>
        /// Sequential layout keeps the fields in WINDOWPLACEMENT order, with its points and
        /// rectangle flattened into ints; GetWindowPlacement expects length to hold this struct's
        /// size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Windowplacement
        {
            public int length;
            public int flags;
            public int showCmd;
            public int ptMinPositionX;
            public int ptMinPositionY;
            public int ptMaxPositionX;
            public int ptMaxPositionY;
            public int rcNormalPositionLeft;
            public int rcNormalPositionTop;
            public int rcNormalPositionRight;
            public int rcNormalPositionBottom;
        }

        /// <summary>
        /// Attaches the process to the console of its parent process, if it has one.
        /// </summary>
        public static bool AttachConsole()
        {
            return AttachConsole(AttachParentProcess);
        }

        /// <summary>
        /// Presses and releases the given key.
        /// </summary>
        public static void KeyPress(VirtualKey key)
        {
            keybd_event((byte)key, 0, 0, UIntPtr.Zero);
            // The release is needed; without it the key stays held down.
            keybd_event((byte)key, 0, KeyEventKeyUp, UIntPtr.Zero);
        }

        /// <summary>
        /// SetLastError lets callers read the failure code with Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool AttachConsole(int processId);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool FreeConsole();

        [DllImport("user32.dll")]
        private static extern void keybd_event(byte virtualKey, byte scanCode, uint flags, UIntPtr extraInfo);

        /// <summary>
        /// The Win32 BOOL return is four bytes, so it is marshalled explicitly as Bool.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetWindowPlacement(IntPtr hWnd, ref Windowplacement placement);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ShowWindow(IntPtr hWnd, ShowWindowEnum flags);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern int GetWindowLong(IntPtr hWnd, int index);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern int SetWindowLong(IntPtr hWnd, int index, int newLong);
    }
}

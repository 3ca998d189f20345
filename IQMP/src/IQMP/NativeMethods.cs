/*
 * Splits a command line into arguments with the Windows shell parser, and declares a delegate
 * shape for window-message handlers that report whether they handled a message.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security;

namespace IQMP
{
    [SuppressUnmanagedCodeSecurity]
    internal static class NativeMethods
    {
        public delegate IntPtr MessageHandler(WindowMessage uMsg, IntPtr wParam, IntPtr lParam, out bool handled);

        [DllImport("shell32.dll", EntryPoint = "CommandLineToArgvW", CharSet = CharSet.Unicode)]
        private static extern IntPtr CommandLineToArgv([MarshalAs(UnmanagedType.LPWStr)] string commandLine, out int argumentCount);

        [DllImport("kernel32.dll", EntryPoint = "LocalFree", SetLastError = true)]
        private static extern IntPtr LocalFree(IntPtr memory);

        public static string[] SplitCommandLine(string commandLine)
        {
            IntPtr argv = IntPtr.Zero;
            try
            {
                int count = 0;
                argv = CommandLineToArgv(commandLine, out count);
                // A zero pointer means the parse failed, so an exception is thrown instead of
                // reading.
                if (argv == IntPtr.Zero)
                {
                    throw new Win32Exception();
                }
                string[] arguments = new string[count];
                for (int i = 0; i < count; i++)
                {
                    // The result is one block of count string pointers, and element i sits at i
                    // times the pointer size. For example, a.exe "b c" d gives three arguments,
                    // with b c kept together.
                    IntPtr argument = Marshal.ReadIntPtr(argv, i * Marshal.SizeOf(typeof(IntPtr)));
                    arguments[i] = Marshal.PtrToStringUni(argument);
                }
                return arguments;
            }
            finally
            {
                // Frees the block in finally, even when conversion throws.
                LocalFree(argv);
            }
        }
    }
}

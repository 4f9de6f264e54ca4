/*
 * Wraps the shell's file-operation call so callers can delete or rename files through the shell.
 * Callers fill in wFunc, pFrom, an optional pTo and a FILEOP_FLAGS, then call Execute. Execute
 * copies these into the native struct and turns the flags into their bit mask. Any nonzero result
 * becomes an IOException, and fFlags must be set before Execute reads its mask.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace PhotoCopyShrink
{
    public class FILEOP_FLAGS
    {
        public bool FOF_SILENT;
        public bool FOF_NOCONFIRMATION;
        public bool FOF_ALLOWUNDO;
        public bool FOF_NOCONFIRMMKDIR;
        public bool FOF_NOERRORUI;

        public ushort Flag
        {
            get
            {
                // Each switch that is set ORs in its own bit, so FOF_SILENT plus
                // FOF_NOCONFIRMATION gives 0x0004 | 0x0010 = 0x0014; with every switch off the
                // mask is 0.
                ushort flag = 0;
                if (FOF_SILENT)
                {
                    flag |= 0x0004;
                }
                if (FOF_NOCONFIRMATION)
                {
                    flag |= 0x0010;
                }
                if (FOF_ALLOWUNDO)
                {
                    flag |= 0x0040;
                }
                if (FOF_NOCONFIRMMKDIR)
                {
                    flag |= 0x0200;
                }
                if (FOF_NOERRORUI)
                {
                    flag |= 0x0400;
                }
                return flag;
            }
        }
    }

    public class InteropSHFileOperation
    {
        public enum FO_Func : uint
        {
            FO_DELETE = 0x0003,
            FO_RENAME = 0x0004
        }

        /// <summary>
        /// The sequential Unicode layout marshals the strings as wide-character pointers in field
        /// order, which is how the Unicode shell entry point reads them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEOPSTRUCT
        {
            public IntPtr hwnd;
            public FO_Func wFunc;
            public String pFrom;
            public String pTo;
            public ushort fFlags;
            public bool fAnyOperationsAborted;
            public IntPtr hNameMappings;
            public String lpszProgressTitle;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHFileOperation(ref SHFILEOPSTRUCT lpFileOp);

        public FO_Func wFunc;
        public String pFrom;
        public String pTo;
        public FILEOP_FLAGS fFlags;

        public void Execute()
        {
            SHFILEOPSTRUCT fileOp = new SHFILEOPSTRUCT();
            fileOp.wFunc = wFunc;
            // the shell takes lists of paths, each ended by a null and the list by a second one
            fileOp.pFrom = pFrom + '\0';
            // A null pTo stays null instead of becoming a lone terminator, for operations that
            // need no target.
            fileOp.pTo = pTo == null ? null : pTo + '\0';
            fileOp.fFlags = fFlags.Flag;
            int result = SHFileOperation(ref fileOp);
            if (result != 0)
            {
                throw new IOException(wFunc + " of " + pFrom + " failed with code " + result);
            }
        }
    }
}

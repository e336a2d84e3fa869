// Stand-in for the Win32 API WideCharToMultiByte of kernel32, which these machines lack.
// The conversion is handed to System.Text.Encoding.
using System;
using System.Text;

namespace FAlib
{
    public static unsafe partial class Module1
    {
        // With a null target only the size needed is returned; otherwise the bytes written, or 0
        // when the target is too small. Code page 0 is the system's default code page.
        public static int WideCharToMultiByte(uint codePage, uint flags, char* wide, int wideLength,
                Byte* target, int targetLength, Byte* defaultChar, int* usedDefaultChar)
        {
            Encoding encoding = codePage == 0 ? Encoding.Default : Encoding.GetEncoding((int)codePage);
            int needed = encoding.GetByteCount(wide, wideLength);
            if (target == null)
            {
                return needed;
            }
            if (needed > targetLength)
            {
                return 0;
            }
            return encoding.GetBytes(wide, wideLength, target, targetLength);
        }
    }
}

using System;
using System.Runtime.InteropServices;

namespace FAlib
{
    public static unsafe partial class Module1
    {
        // Allocates an unmanaged buffer of the given size in bytes.
        // 分配给定字节大小的非托管缓冲区。
        public static void* yv(uint size)
        {
            return NativeMemory.Alloc((nuint)size);
        }

        // Releases a buffer from yv. A null pointer is accepted and does nothing.
        // 释放yv分配的缓冲区。空指针不做任何事。
        public static void yw(void* p)
        {
            NativeMemory.Free(p);
        }
    }
}

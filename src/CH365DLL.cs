/*
 * Wraps native CH365DLL functions that open a device, query its I/O and memory base addresses, and
 * read or write bytes, words and dwords at offsets from those bases, then drives them from a
 * console entry point. CH365Test caches each base address when its getter succeeds, and every read
 * or write adds the caller's offset to that cached base, so the getters must run before any
 * access. Each wrapper treats a native return of exactly 1 as success, copies an output value only
 * then, and reports the outcome as a bool. Main opens device 0, prints both bases, then runs a
 * fixed series of reads and writes at I/O offsets 0xFC, 0xF0 and 0xF1.
 */
using System;
using System.Runtime.InteropServices;

namespace CH365CSharp
{
    class CH365Test
    {
        /// <summary>
        /// Each entry point is bound by name from CH365DLL on its first call. SetLastError lets a
        /// caller read the OS error with Marshal.GetLastWin32Error after a failed call, and CharSet
        /// has no effect because no strings cross the boundary.
        /// </summary>
        [DllImport("CH365DLL", CharSet = CharSet.Auto, SetLastError = true, ThrowOnUnmappableChar = true)]
        private static extern IntPtr CH365mOpenDevice(UInt32 iIndex, UInt32 iEnableMemory, UInt32 iEnableInterrupt);

        /// <summary>
        /// Output parameters are raw pointers, so these imports need unsafe, and callers pass the
        /// address of a stack local, which needs no pinning.
        /// </summary>
        [DllImport("CH365DLL", CharSet = CharSet.Auto, SetLastError = true, ThrowOnUnmappableChar = true)]
        private static extern unsafe UInt32 CH365mGetIoBaseAddr(UInt32 iIndex, UInt32* oIoBaseAddr);

        [DllImport("CH365DLL", CharSet = CharSet.Auto, SetLastError = true, ThrowOnUnmappableChar = true)]
        private static extern unsafe UInt32 CH365mGetMemBaseAddr(UInt32 iIndex, UInt32* oMemBaseAddr);

        [DllImport("CH365DLL", CharSet = CharSet.Auto, SetLastError = true, ThrowOnUnmappableChar = true)]
        private static extern unsafe UInt32 CH365mReadIoByte(UInt32 iIndex, UInt32 addr, byte* obyte);

        [DllImport("CH365DLL", CharSet = CharSet.Auto, SetLastError = true, ThrowOnUnmappableChar = true)]
        private static extern unsafe UInt32 CH365mReadIoWord(UInt32 iIndex, UInt32 addr, UInt16* oword);

        [DllImport("CH365DLL", CharSet = CharSet.Auto, SetLastError = true, ThrowOnUnmappableChar = true)]
        private static extern unsafe UInt32 CH365mReadIoDword(UInt32 iIndex, UInt32 addr, UInt32* odword);

        [DllImport("CH365DLL", CharSet = CharSet.Auto, SetLastError = true, ThrowOnUnmappableChar = true)]
        private static extern UInt32 CH365mWriteIoByte(UInt32 iIndex, UInt32 addr, byte ibyte);

        [DllImport("CH365DLL", CharSet = CharSet.Auto, SetLastError = true, ThrowOnUnmappableChar = true)]
        private static extern UInt32 CH365mWriteIoWord(UInt32 iIndex, UInt32 addr, UInt16 iword);

        [DllImport("CH365DLL", CharSet = CharSet.Auto, SetLastError = true, ThrowOnUnmappableChar = true)]
        private static extern UInt32 CH365mWriteIoDword(UInt32 iIndex, UInt32 addr, UInt32 idword);

        [DllImport("CH365DLL", CharSet = CharSet.Auto, SetLastError = true, ThrowOnUnmappableChar = true)]
        private static extern unsafe UInt32 CH365mReadMemByte(UInt32 iIndex, UInt32 addr, byte* obyte);

        [DllImport("CH365DLL", CharSet = CharSet.Auto, SetLastError = true, ThrowOnUnmappableChar = true)]
        private static extern unsafe UInt32 CH365mReadMemDword(UInt32 iIndex, UInt32 addr, UInt32* odword);

        [DllImport("CH365DLL", CharSet = CharSet.Auto, SetLastError = true, ThrowOnUnmappableChar = true)]
        private static extern UInt32 CH365mWriteMemByte(UInt32 iIndex, UInt32 addr, byte ibyte);

        [DllImport("CH365DLL", CharSet = CharSet.Auto, SetLastError = true, ThrowOnUnmappableChar = true)]
        private static extern UInt32 CH365mWriteMemDword(UInt32 iIndex, UInt32 addr, UInt32 idword);

        private IntPtr handle;
        /// <summary>
        /// Set only by a successful GetIoBaseAddr and added to every I/O offset; until then it is
        /// 0, so an earlier I/O call sends the bare offset as the address.
        /// </summary>
        public UInt32 IoBaseAddr;
        /// <summary>
        /// Set only by a successful GetMemBaseAddr and added to every memory offset, with the same
        /// zero default as IoBaseAddr.
        /// </summary>
        public UInt32 MemBaseAddr;

        public bool Open(UInt32 iIndex)
        {
            // Passes 1 for both the iEnableMemory and iEnableInterrupt arguments. Only a handle
            // equal to IntPtr(-1), the Windows invalid-handle value, counts as failure; any other
            // value, zero included, returns true.
            handle = CH365mOpenDevice(iIndex, 1, 1);
            if (handle != new IntPtr(-1))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public unsafe bool GetIoBaseAddr(UInt32 iIndex, ref UInt32 addr)
        {
            UInt32 ret;
            UInt32 tmp;
            // The native call fills tmp through its address. A return other than 1 leaves both the
            // cached field and addr unchanged.
            ret = CH365mGetIoBaseAddr(iIndex, &tmp);
            if (ret == 1)
            {
                // Caching the base here lets the Io read and write methods take offsets alone.
                IoBaseAddr = tmp;
                addr = tmp;
                return true;
            }
            return false;
        }

        public unsafe bool GetMemBaseAddr(UInt32 iIndex, ref UInt32 addr)
        {
            UInt32 ret;
            UInt32 tmp;
            ret = CH365mGetMemBaseAddr(iIndex, &tmp);
            if (ret == 1)
            {
                // Same pattern as GetIoBaseAddr, feeding the Mem read and write methods.
                MemBaseAddr = tmp;
                addr = tmp;
                return true;
            }
            return false;
        }

        public unsafe bool ReadIoByte(UInt32 iIndex, UInt32 offset, ref byte obyte)
        {
            UInt32 ret;
            byte tmp;
            // The address is base plus offset in unchecked UInt32 arithmetic, so it wraps instead
            // of throwing; with IoBaseAddr 0xE000 and offset 0xFC the native call receives 0xE0FC.
            ret = CH365mReadIoByte(iIndex, IoBaseAddr + offset, &tmp);
            if (ret == 1)
            {
                // obyte is assigned only on success, so after a failure the caller keeps the value
                // it passed in.
                obyte = tmp;
                return true;
            }
            return false;
        }

        public unsafe bool ReadIoWord(UInt32 iIndex, UInt32 offset, ref UInt16 oword)
        {
            UInt32 ret;
            UInt16 tmp;
            // Same flow as ReadIoByte at 16-bit width; oword is untouched on failure.
            ret = CH365mReadIoWord(iIndex, IoBaseAddr + offset, &tmp);
            if (ret == 1)
            {
                oword = tmp;
                return true;
            }
            return false;
        }

        public unsafe bool ReadIoDword(UInt32 iIndex, UInt32 offset, ref UInt32 odword)
        {
            UInt32 ret;
            UInt32 tmp;
            // Same flow at 32-bit width; odword is untouched on failure.
            ret = CH365mReadIoDword(iIndex, IoBaseAddr + offset, &tmp);
            if (ret == 1)
            {
                odword = tmp;
                return true;
            }
            return false;
        }

        public bool WriteIoByte(UInt32 iIndex, UInt32 offset, byte ibyte)
        {
            UInt32 ret;
            // Write wrappers return no data, so the bool is the only failure signal.
            ret = CH365mWriteIoByte(iIndex, IoBaseAddr + offset, ibyte);
            if (ret == 1)
            {
                return true;
            }
            return false;
        }

        public bool WriteIoWord(UInt32 iIndex, UInt32 offset, UInt16 iword)
        {
            UInt32 ret;
            ret = CH365mWriteIoWord(iIndex, IoBaseAddr + offset, iword);
            if (ret == 1)
            {
                return true;
            }
            return false;
        }
        public bool WriteIoDword(UInt32 iIndex, UInt32 offset, UInt32 idword)
        {
            UInt32 ret;
            ret = CH365mWriteIoDword(iIndex, IoBaseAddr + offset, idword);
            if (ret == 1)
            {
                return true;
            }
            return false;
        }

        public unsafe bool ReadMemByte(UInt32 iIndex, UInt32 offset, ref byte obyte)
        {
            UInt32 ret;
            byte tmp;
            // Memory accesses add MemBaseAddr instead, so GetMemBaseAddr must succeed first. Only
            // byte and dword widths are wrapped for memory.
            ret = CH365mReadMemByte(iIndex, MemBaseAddr + offset, &tmp);
            if (ret == 1)
            {
                obyte = tmp;
                return true;
            }
            return false;
        }

        public unsafe bool ReadMemDword(UInt32 iIndex, UInt32 offset, ref UInt32 odword)
        {
            UInt32 ret;
            UInt32 tmp;
            ret = CH365mReadMemDword(iIndex, MemBaseAddr + offset, &tmp);
            if (ret == 1)
            {
                odword = tmp;
                return true;
            }
            return false;
        }

        public bool WriteMemByte(UInt32 iIndex, UInt32 offset, byte ibyte)
        {
            UInt32 ret;
            // Byte write at MemBaseAddr plus offset; the native return of 1 is the only success
            // case.
            ret = CH365mWriteMemByte(iIndex, MemBaseAddr + offset, ibyte);
            if (ret == 1)
            {
                return true;
            }
            return false;
        }

        public bool WriteMemDword(UInt32 iIndex, UInt32 offset, UInt32 idword)
        {
            UInt32 ret;
            // Dword write at MemBaseAddr plus offset, with the same success test.
            ret = CH365mWriteMemDword(iIndex, MemBaseAddr + offset, idword);
            if (ret == 1)
            {
                return true;
            }
            return false;
        }
    }

    internal class Program
    {
        static void Main(string[] args)
        {
            CH365Test CH365Test = new CH365Test();
            UInt32 BaseAddr = 0;
            byte outbyte = 0;
            UInt16 outword = 0;
            UInt32 outdword = 0;
            // Device index 0 is passed to every call that follows.
            bool ret = CH365Test.Open(0);
            if (ret == false)
            {
                Console.WriteLine("Open Error");
            }
            else
            {
                // BaseAddr receives the I/O base here and is overwritten by the memory base below;
                // each is printed before it is replaced.
                ret = CH365Test.GetIoBaseAddr(0, ref BaseAddr);
                if (ret == false)
                {
                    Console.WriteLine("GetIoBaseAddr Error");
                }
                else
                {
                    // X4 prints at least four uppercase hex digits, so 0xE000 shows as E000; a
                    // larger value prints more digits because X4 sets only a minimum width.
                    Console.WriteLine("IoBaseAddr=" + BaseAddr.ToString("X4"));
                    ret = CH365Test.GetMemBaseAddr(0, ref BaseAddr);
                    if (ret == false)
                    {
                        Console.WriteLine("GetMemBaseAddr Error");
                    }
                    else
                    {
                        Console.WriteLine("MemBaseAddr=" + BaseAddr.ToString("X8"));

                        // Only this first read's result is checked. The repeated reads below
                        // ignore their bool, so a failed one prints the value left from the last
                        // successful read.
                        ret = CH365Test.ReadIoByte(0, 0xFC, ref outbyte);
                        if (ret == false)
                        {
                            Console.WriteLine("ReadIoByte Error");
                        }
                        else
                        {
                            Console.WriteLine("FCH:"+outbyte.ToString("X2"));
                            CH365Test.ReadIoByte(0, 0xFC, ref outbyte);
                            Console.WriteLine("FCH:" + outbyte.ToString("X2"));
                            CH365Test.ReadIoByte(0, 0xFC, ref outbyte);
                            Console.WriteLine("FCH:" + outbyte.ToString("X2"));

                            // Offset 0xFC is read at byte, word and dword width, three times each,
                            // and each result is printed with 2, 4 or 8 hex digits to match its
                            // width.
                            CH365Test.ReadIoWord(0, 0xFC, ref outword);
                            Console.WriteLine("FCH:" + outword.ToString("X4"));
                            CH365Test.ReadIoWord(0, 0xFC, ref outword);
                            Console.WriteLine("FCH:" + outword.ToString("X4"));
                            CH365Test.ReadIoWord(0, 0xFC, ref outword);
                            Console.WriteLine("FCH:" + outword.ToString("X4"));

                            CH365Test.ReadIoDword(0, 0xFC, ref outdword);
                            Console.WriteLine("FCH:" + outdword.ToString("X8"));
                            CH365Test.ReadIoDword(0, 0xFC, ref outdword);
                            Console.WriteLine("FCH:" + outdword.ToString("X8"));
                            CH365Test.ReadIoDword(0, 0xFC, ref outdword);
                            Console.WriteLine("FCH:" + outdword.ToString("X8"));

                            // Byte writes of 0xAA at 0xF0 and 0x55 at 0xF1 are followed by a word
                            // read at 0xF0. Then a single word write of 0x1234 and another word
                            // read show how the two kinds of write appear through the same
                            // word-wide read.
                            CH365Test.WriteIoByte(0, 0xF0, 0xAA);
                            CH365Test.WriteIoByte(0, 0xF1, 0x55);
                            CH365Test.ReadIoWord(0, 0xF0, ref outword);
                            Console.WriteLine("F0H:" + outword.ToString("X4"));
                            CH365Test.WriteIoWord(0, 0xF0, 0x1234);
                            CH365Test.ReadIoWord(0, 0xF0, ref outword);
                            Console.WriteLine("F0H:" + outword.ToString("X4"));
                        }
                    }
                }
            }
            
            
        }
    }
}

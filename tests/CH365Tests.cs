using System;
using System.IO;
using Xunit;

namespace CH365CSharp.Tests
{
    /// <summary>
    /// All tests share the one card of the driver stand-in, so they stay in this class and never
    /// run in parallel.
    /// </summary>
    public class CH365Tests
    {
        [Fact]
        public void MainPrintsBasesRegisterReadsAndWordsReadBack()
        {
            StringWriter output = new StringWriter();
            TextWriter previous = Console.Out;
            Console.SetOut(output);
            try
            {
                // Runs the entry point of CH365Test's own assembly by reflection with an empty
                // argument array, so all its output lands in the captured writer.
                typeof(CH365Test).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
            }
            finally
            {
                // Restoring in finally means a throwing entry point cannot leave later tests
                // writing into the discarded writer.
                Console.SetOut(previous);
            }
            string[] lines = output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
            Assert.Matches("^IoBaseAddr=[0-9A-F]{4}$", lines[0]);
            Assert.Matches("^MemBaseAddr=[0-9A-F]{8}$", lines[1]);
            for (int i = 0; i < 9; i++)
            {
                // Width 2 << (i / 3) is 2 for i = 0 to 2, 4 for i = 3 to 5 and 8 for i = 6 to 8.
                Assert.Matches("^FCH:[0-9A-F]{" + (2 << (i / 3)) + "}$", lines[2 + i]);
            }
            // The range lines[11..] makes these two read-backs the only lines after the nine FCH
            // reads.
            Assert.Equal(new[] { "F0H:55AA", "F0H:1234" }, lines[11..]);
        }

        [Fact]
        public void IoDwordReadsBackWholeAndByItsTopByte()
        {
            CH365Test card = new CH365Test();
            UInt32 addr = 0;
            UInt32 odword = 0;
            byte obyte = 0;
            Assert.True(card.Open(0));
            Assert.True(card.GetIoBaseAddr(0, ref addr));
            Assert.True(card.WriteIoDword(0, 0xF0, 0x12345678));
            Assert.True(card.ReadIoDword(0, 0xF0, ref odword));
            Assert.Equal(0x12345678u, odword);
            // Reading 0x12 at 0xF3, the last byte of the dword at 0xF0, means the dword was stored
            // low byte first.
            Assert.True(card.ReadIoByte(0, 0xF3, ref obyte));
            Assert.Equal(0x12, obyte);
        }

        [Fact]
        public void MemByteAndDwordReadBack()
        {
            CH365Test card = new CH365Test();
            UInt32 addr = 0;
            UInt32 odword = 0;
            byte obyte = 0;
            Assert.True(card.Open(0));
            Assert.True(card.GetMemBaseAddr(0, ref addr));
            Assert.True(card.WriteMemByte(0, 0x10, 0xA5));
            Assert.True(card.ReadMemByte(0, 0x10, ref obyte));
            Assert.Equal(0xA5, obyte);
            Assert.True(card.WriteMemDword(0, 0x20, 0xCAFEF00D));
            Assert.True(card.ReadMemDword(0, 0x20, ref odword));
            Assert.Equal(0xCAFEF00Du, odword);
        }

        [Fact]
        public void OtherCardsAndAccessesPastTheWindowFailAndLeaveRefsAlone()
        {
            CH365Test card = new CH365Test();
            UInt32 addr = 7;
            UInt32 odword = 9;
            byte obyte = 5;
            Assert.False(card.Open(1));
            Assert.False(card.GetIoBaseAddr(1, ref addr));
            Assert.Equal(7u, addr);
            Assert.True(card.Open(0));
            Assert.True(card.GetIoBaseAddr(0, ref addr));
            Assert.False(card.ReadIoByte(0, 0x100, ref obyte));
            Assert.Equal(5, obyte);
            // A dword at 0xFE also covers 0x100 and 0x101, and the byte read just above shows
            // 0x100 is outside the window.
            Assert.False(card.ReadIoDword(0, 0xFE, ref odword));
            Assert.Equal(9u, odword);
        }
    }
}

/* Stand-in for the PCI card and its driver library CH365DLL, a device that is not rebuilt.
   One card, at index 0, with a 256-byte I/O window and a 4 KiB memory window that keep what is
   written to them; the I/O register at offset 0xFC counts up on each read that covers it. */
#include <stddef.h>
#include <stdint.h>

#define IO_BASE 0xE000u
#define MEM_BASE 0xFEBF0000u
#define COUNTER 0xFCu

static int opened;
static uint8_t io[256];
static uint8_t mem[4096];

/* The bytes at an absolute address of card iIndex, or NULL when the card is not open or the
   size bytes from addr do not lie wholly inside the window. */
static uint8_t *at(uint32_t iIndex, int inIo, uint32_t addr, uint32_t size)
{
    uint32_t base = inIo ? IO_BASE : MEM_BASE;
    uint32_t length = inIo ? sizeof io : sizeof mem;
    if (iIndex != 0 || !opened || addr < base || addr - base > length - size)
    {
        return NULL;
    }
    return (inIo ? io : mem) + (addr - base);
}

static uint32_t readWindow(uint32_t iIndex, int inIo, uint32_t addr, uint32_t size, void *out)
{
    uint8_t *bytes = at(iIndex, inIo, addr, size);
    uint32_t value = 0;
    uint32_t i;
    if (bytes == NULL)
    {
        return 0;
    }
    if (inIo && addr - IO_BASE <= COUNTER && COUNTER < addr - IO_BASE + size)
    {
        io[COUNTER]++;
    }
    for (i = size; i-- > 0;)
    {
        value = value << 8 | bytes[i];
    }
    if (size == 1)
    {
        *(uint8_t *)out = (uint8_t)value;
    }
    else if (size == 2)
    {
        *(uint16_t *)out = (uint16_t)value;
    }
    else
    {
        *(uint32_t *)out = value;
    }
    return 1;
}

static uint32_t writeWindow(uint32_t iIndex, int inIo, uint32_t addr, uint32_t size, uint32_t value)
{
    uint8_t *bytes = at(iIndex, inIo, addr, size);
    uint32_t i;
    if (bytes == NULL)
    {
        return 0;
    }
    for (i = 0; i < size; i++)
    {
        bytes[i] = (uint8_t)(value >> (8 * i));
    }
    return 1;
}

void *CH365mOpenDevice(uint32_t iIndex, uint32_t iEnableMemory, uint32_t iEnableInterrupt)
{
    if (iIndex != 0)
    {
        return (void *)-1;
    }
    opened = 1;
    return io;
}

static uint32_t getBase(uint32_t iIndex, uint32_t base, uint32_t *oBaseAddr)
{
    if (iIndex != 0 || !opened)
    {
        return 0;
    }
    *oBaseAddr = base;
    return 1;
}

uint32_t CH365mGetIoBaseAddr(uint32_t iIndex, uint32_t *oIoBaseAddr) { return getBase(iIndex, IO_BASE, oIoBaseAddr); }
uint32_t CH365mGetMemBaseAddr(uint32_t iIndex, uint32_t *oMemBaseAddr) { return getBase(iIndex, MEM_BASE, oMemBaseAddr); }

uint32_t CH365mReadIoByte(uint32_t iIndex, uint32_t addr, uint8_t *obyte) { return readWindow(iIndex, 1, addr, 1, obyte); }
uint32_t CH365mReadIoWord(uint32_t iIndex, uint32_t addr, uint16_t *oword) { return readWindow(iIndex, 1, addr, 2, oword); }
uint32_t CH365mReadIoDword(uint32_t iIndex, uint32_t addr, uint32_t *odword) { return readWindow(iIndex, 1, addr, 4, odword); }
uint32_t CH365mWriteIoByte(uint32_t iIndex, uint32_t addr, uint8_t ibyte) { return writeWindow(iIndex, 1, addr, 1, ibyte); }
uint32_t CH365mWriteIoWord(uint32_t iIndex, uint32_t addr, uint16_t iword) { return writeWindow(iIndex, 1, addr, 2, iword); }
uint32_t CH365mWriteIoDword(uint32_t iIndex, uint32_t addr, uint32_t idword) { return writeWindow(iIndex, 1, addr, 4, idword); }

uint32_t CH365mReadMemByte(uint32_t iIndex, uint32_t addr, uint8_t *obyte) { return readWindow(iIndex, 0, addr, 1, obyte); }
uint32_t CH365mReadMemDword(uint32_t iIndex, uint32_t addr, uint32_t *odword) { return readWindow(iIndex, 0, addr, 4, odword); }
uint32_t CH365mWriteMemByte(uint32_t iIndex, uint32_t addr, uint8_t ibyte) { return writeWindow(iIndex, 0, addr, 1, ibyte); }
uint32_t CH365mWriteMemDword(uint32_t iIndex, uint32_t addr, uint32_t idword) { return writeWindow(iIndex, 0, addr, 4, idword); }

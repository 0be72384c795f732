/* Stand-in for the InpOut32 port-I/O driver (inpout32.dll), so that EC调试助手 runs on Linux.
   It touches no hardware: it emulates a plain ACPI embedded controller with 256 bytes of
   register RAM, all zero at start. Port 0x66: command (write), status (read: bit 0 output
   buffer full; bit 1 input buffer full, always clear). Port 0x62: data. Command 0x80 then an
   address reads that register; command 0x81 then an address then a value writes it. */

static unsigned char ram[256];
static unsigned char outbuf;
static unsigned char obf;
static int command = -1;
static int has_addr;
static unsigned char addr;

unsigned int IsInpOutDriverOpen(void)
{
    return 1;
}

void Out32(unsigned int port, unsigned int data)
{
    if (port == 0x66)
    {
        command = data & 0xFF;
        has_addr = 0;
    }
    else if (port == 0x62 && command == 0x80)
    {
        outbuf = ram[data & 0xFF];
        obf = 1;
        command = -1;
    }
    else if (port == 0x62 && command == 0x81 && !has_addr)
    {
        addr = data & 0xFF;
        has_addr = 1;
    }
    else if (port == 0x62 && command == 0x81)
    {
        ram[addr] = data & 0xFF;
        command = -1;
    }
}

unsigned char Inp32(unsigned int port)
{
    if (port == 0x66)
        return obf;
    if (port == 0x62)
    {
        obf = 0;
        return outbuf;
    }
    return 0xFF;
}

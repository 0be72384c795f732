/*
 * Talks to an embedded controller through port I/O from inpout32.dll, on a command port and a data
 * port that callers pass in. A read writes command 128, then the address, and waits for the
 * output-full bit before it reads the data port. A write sends EC_COMMAND_WRITE, then the address,
 * then the value. Each write to a port first waits for the input-buffer bit to clear. Exceptions
 * are caught, stored in Err and turned into 0xFF or false.
 */
using System;
using System.Runtime.InteropServices;

namespace EC调试助手
{
    public class VelvirexEcRw
    {
        public const uint OEMEC_TIME_OUT = 1000;

        // 判断是否可以操作EC的DLL
        [DllImport("inpout32.dll", EntryPoint = "IsInpOutDriverOpen")]
        public static extern uint isInpOutDriverOpen();

        [DllImport("inpout32.dll", EntryPoint = "Out32")]
        public static extern void Out32(uint PortAddress, uint Data);

        [DllImport("inpout32.dll", EntryPoint = "Inp32")]
        public static extern byte Inp32(uint PortAddress);

        public bool IsInpOutDriverOpen { get; set; }

        public string Err { get; set; }

        private void WaitECInputBufferEmpty(uint EcCommand)
        {
            // Polls bit 1 of the status at the command port up to OEMEC_TIME_OUT times. On timeout
            // it returns without any signal, and the caller goes on writing.
            int status = 2;
            int tries = 0;
            do
            {
                status = (Inp32(EcCommand) & 2);
                tries++;
            }
            while (status == 2 && tries < OEMEC_TIME_OUT);
        }

        private void WaitECOutputBufferFull(uint EcCommand)
        {
            int status = 2;
            int tries = 0;
            do
            {
                // Waits for bit 0 to become set, with the same poll limit and the same silent
                // timeout.
                status = (Inp32(EcCommand) & 1);
                tries++;
            }
            while (status == 0 && tries < OEMEC_TIME_OUT);
        }

        public byte Ec_Read(byte Address, uint EcCommand, uint EcData)
        {
            try
            {
                WaitECInputBufferEmpty(EcCommand);
                Out32(EcCommand, 128u);
                WaitECInputBufferEmpty(EcCommand);
                Out32(EcData, Address);
                WaitECOutputBufferFull(EcCommand);
                return Inp32(EcData);
            }
            catch (Exception ex)
            {
                Err = ex.Message;
                // 0xFF marks a failure here, which is also a value that a successful read can
                // return.
                return byte.MaxValue;
            }
        }

        //EC write  
        public bool Ec_Wrtie(byte PortAddress, byte Data, uint EcCommand, uint EcData)
        {
            try
            {
                WaitECInputBufferEmpty(EcCommand);
                Out32(EcCommand, (uint)EC_COMMAND_WRITE);
                WaitECInputBufferEmpty(EcCommand);
                Out32(EcData, PortAddress);
                WaitECInputBufferEmpty(EcCommand);
                Out32(EcData, Data);
                // True means only that no exception was thrown; nothing confirms that the
                // controller took the byte.
                return true;
            }
            catch (Exception ex)
            {
                Err = ex.Message;
                return false;
            }
        }

        public byte EcRead(byte addr, uint EcCommand, uint EcData)
        {
            return this.Ec_Read(addr, EcCommand, EcData);
        }

        public bool EcWrite(byte addr, byte Value, uint EcCommand, uint EcData)
        {
            return this.Ec_Wrtie(addr, Value, EcCommand, EcData);
        }

        public short PORT_INDEX { get; } = 102;

        public short EC_COMMAND_WRITE { get; } = 129;

        //EC数据DATA端口,0x62
        public short PORT_DATA { get; } = 98;
    }
}

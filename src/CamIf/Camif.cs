/*
 * Wraps a native I2C dongle library in static methods that the rest of the tool uses to reach one
 * I2C target at I2CAddress. Connect closes any open port, counts dongles through GetDongleList
 * and, unless DongleShare is set, opens the port once through UseDongle. With DongleShare set,
 * each guarded transfer opens the port before it and closes it after. DongleDummy is the shared
 * failure flag: it is set when no dongle is found or a guarded transfer fails, and from then on
 * guarded calls return at once without bus traffic until Connect runs again. I2CReadBuf and
 * I2CWriteBuf skip both the flag and the open/close step and report failure only through their
 * return value.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Threading;

namespace CamIf
{
    public class Camif
    {
        public static readonly byte WRITEFLASH = 0x38;
        public static readonly byte READFLASH = 0x39;
        public static readonly byte CALCCRC = 0x41;
        public static readonly byte ERASEFLASH = 0x44;
        public static readonly byte REBOOT = 0x46;
        public static readonly byte BOOTID = 0x47;

        public static readonly ushort CRC_ADDRESS = 0xF3F0;

        //---------------------------
        // I2C Dongle part
        [DllImport("I2CFTDLL_x64.dll")]
        static extern int i2cList(); // returns number of dongles

        /// <summary>
        /// Callers treat 0 as success and any other value as failure; UseDongle passes the speed in
        /// Hz by multiplying the kHz setting by 1000.
        /// </summary>
        [DllImport("I2CFTDLL_x64.dll")]
        static extern int i2cOpen(byte device_number, uint speed, ushort retries); // return 0 !

        [DllImport("I2CFTDLL_x64.dll")]
        static extern int i2cClose(byte device_number);

        [DllImport("I2CFTDLL_x64.dll")]
        static extern int i2cRead(byte device_number, byte deviceaddress, byte subaddresssize, [MarshalAs(UnmanagedType.LPArray)] byte[] psubaddress, byte readsize, [MarshalAs(UnmanagedType.LPArray)] byte[] preadbuf);

        [DllImport("I2CFTDLL_x64.dll")]
        static extern int i2cWrite(byte device_number, byte deviceaddress, byte subaddresssize, [MarshalAs(UnmanagedType.LPArray)] byte[] psubaddress, byte writesize, [MarshalAs(UnmanagedType.LPArray)] byte[] pwritebuf);

        /// <summary>
        /// FindI2C treats a return of 1 as a device answering at the given address.
        /// </summary>
        [DllImport("I2CFTDLL_x64.dll")]
        static extern int i2cPing(byte device_number, byte deviceaddress);

        [DllImport("I2CFTDLL_x64.dll")]
        static extern int i2cGetRetries(byte device_number, byte deviceaddress);
        
        /// <summary>
        /// Tracks whether i2cOpen succeeded, so CloseDongle only calls i2cClose on an opened port.
        /// </summary>
        private static bool DongleOpened = false;
        /// <summary>
        /// Set when no dongle is listed or a transfer fails. Guarded methods then skip bus access:
        /// ReadReg returns 0, and the Buf and check methods return true.
        /// </summary>
        public static bool DongleDummy = false;
        public static byte DongleNumber = 0;
        /// <summary>
        /// Multiplied by 1000 before i2cOpen, so the default 100 becomes 100000.
        /// </summary>
        public static uint DongleSpeed = 100; // kHz
        public static ushort DongleRetries = 10;
        public static byte I2CAddress = 0x70;
        public static int NrofDongles = 0;
        /// <summary>
        /// When true, each guarded transfer opens the dongle just before its bus access and closes
        /// it afterwards, instead of relying on the port Connect left open.
        /// </summary>
        public static bool DongleShare = false;

        /// <summary>
        /// FindI2C packs responding addresses into this array from index 0; its 128 slots cover the
        /// 128 even addresses 0x00 to 0xFE that it probes.
        /// </summary>
        public static byte[] I2CList=new byte[128];

        public static void GetDongleList()
        {
            // Zero dongles forces dummy mode. Any nonzero count clears it, without checking that
            // DongleNumber is below the count.
            NrofDongles = i2cList();
            if (NrofDongles == 0)
            {
                DongleDummy = true;
                return;
            }
            else DongleDummy = false;
        }

        public static void UseDongle()
        {
            // Opens when a dongle was found or the port is already marked open; in dummy mode with
            // no open port it does nothing.
            if (!DongleDummy || DongleOpened)
            {
                // A failed open drops into dummy mode, so later guarded calls stop touching the
                // bus.
                if (i2cOpen(DongleNumber, DongleSpeed * 1000, DongleRetries) != 0) // Open I2C port
                {
                    DongleOpened = false; // Dongle is closed
                    DongleDummy = true; // Dongle doesn't exist anymore
                    MessageBox.Show("Access to I2C Dongle failed!\n\n" + "I2C is now disconnected.\nPress connect button to re-connect.", "Warning");
                }
                else DongleOpened = true; // Dongle is opened
            }
        }

        public static void CloseDongle()
        {
            if (DongleOpened) // Only close Dongle if it is opened
            {
                i2cClose(DongleNumber); // Close I2C port
                DongleOpened = false; // Dongle is closed
            }
        }

        public static void Connect()
        {
            // Closes a port that is still open before the dongles are counted again.
            if (DongleOpened) {i2cClose(DongleNumber);}
            GetDongleList();
            // In shared mode the port stays closed here and is opened per transfer instead.
            if (!DongleShare) UseDongle();
        }

        public static bool CameraConnected()
        {
            // Returns false in every case without touching the dongle.
            return false;
        }



        public static byte ReadReg(byte Address)
        {
            // Returns the read register
            byte[] rddata = new byte[1];
            // The two-byte subaddress is 0x31 followed by the register number, so a register read
            // is a write of these two bytes and then a one-byte read.
            byte[] regaddress = new byte[2] { 0x31, 0x00 };
            regaddress[1] = Address;

            // Dummy mode reads as 0, which cannot be told apart from a register that holds 0.
            if (DongleDummy) return 0;

            if (DongleShare) UseDongle(); // Open Dongel if it is shared

            if (i2cRead(DongleNumber, I2CAddress, 0x02, regaddress, 0x01, rddata) != 0)
            {
                MessageBox.Show("Access to I2CDongel failed!\n\n" + "I2C is now disconnected.\nPress connect button to re-connect.", "Warning");
                DongleDummy = true;
            }

            if (DongleShare) CloseDongle(); // Close Dongel if it is shared

            return rddata[0];
        }

        public static bool ReadBuf(byte subadr_size, byte[] subadr, byte read_size, byte[] readbuf)
        {
            // Returns true in dummy mode without filling readbuf; otherwise the result is true
            // only if the read succeeded.
            if (DongleDummy) return DongleDummy;

            if (DongleShare) UseDongle(); // Open Dongel if it is shared

            if (i2cRead(DongleNumber, I2CAddress, subadr_size, subadr, read_size, readbuf) != 0)
            {
                MessageBox.Show("Access to I2CDongel failed!\n\n" + "I2C is now disconnected.\nPress connect button to re-connect.", "Warning");
                DongleDummy = true;
            }

            if (DongleShare) CloseDongle(); // Close Dongel if it is shared

            return !DongleDummy;
        }
        /// <summary>
        /// Unguarded read for callers that run their own retry loops: no dummy check, no shared
        /// open/close and no warning box.
        /// </summary>
        public static bool I2CReadBuf(byte subadr_size, byte[] subadr, byte read_size, byte[] readbuf)
        {
            if (i2cRead(DongleNumber, I2CAddress, subadr_size, subadr, read_size, readbuf) != 0) return false;
            else return true;
        }

        public static void WriteReg(byte Address, byte value)
        {
            // Writes value to register addressed by Address

            byte[] data = new byte[3] { 0x30, 0x00, 0x00 };
            // Placeholder subaddress sent with size 0, so the whole three-byte payload carries the
            // write: writing 0x80 to register 0x01 sends 0x30, 0x01, 0x80.
            byte[] wrdata = new byte[1] { 0x00 };
            data[1] = Address;
            data[2] = value;



            if (DongleDummy) return;

            if (DongleShare) UseDongle(); // Open Dongel if it is shared

            if (i2cWrite(DongleNumber, I2CAddress, 0x00, wrdata, 0x03, data) != 0)
            {
                MessageBox.Show("Access to I2CDongel failed!\n\n" + "I2C is now disconnected.\nPress connect button to re-connect.", "Warning");
                DongleDummy = true;
            }

            if (DongleShare) CloseDongle(); // Close Dongel if it is shared
        }

        public static bool WriteBuf(byte write_size, byte[] writebuf)
        {
            // Writes to an array of bytes
            byte[] wrdata = new byte[1] { 0x00 };


            // Returns true in dummy mode; otherwise true only when the write succeeded.
            if (DongleDummy) return DongleDummy;

            if (DongleShare) UseDongle(); // Open Dongel if it is shared

            if (i2cWrite(DongleNumber, I2CAddress, 0x00, wrdata, write_size, writebuf) != 0)
            {
                MessageBox.Show("Access to I2CDongel failed!\n\n" + "I2C is now disconnected.\nPress connect button to re-connect.", "Warning");
                DongleDummy = true;
            }

            if (DongleShare) CloseDongle(); // Close Dongel if it is shared
            
            return !DongleDummy;
        }

        /// <summary>
        /// Unguarded write that returns only success or failure, for callers that retry instead of
        /// reporting.
        /// </summary>
        public static bool I2CWriteBuf(byte write_size, byte[] writebuf)
        {
            byte[] wrdata = new byte[1] {0x00};

            if (i2cWrite(DongleNumber, I2CAddress, 0x00, wrdata, write_size, writebuf) != 0) return false;
            else return true;
            
        }

        public static bool WaitForI2C()
        {
            int i = 0;
            int timeout = 100;
            bool ret = false;
            byte[] addr = new byte[1];
            byte[] data = new byte[1];
            
            if (DongleDummy) return true;

            if (DongleShare) UseDongle(); // Open Dongel if it is shared

            // Repeats a one-byte write until the target acknowledges, up to 100 attempts. The
            // first 50 failures retry at once; the next 50 each sleep 1 ms first.
            while ((i < timeout) && (i2cWrite(DongleNumber, I2CAddress, 0, addr, 1, data) != 0))
            {
                i++;
                if (i > (timeout >> 1)) Thread.Sleep(1);
            }
            // i reaching 100 means every attempt failed.
            if (i >= timeout) ret = false;
            else ret = true;

            if (DongleShare) CloseDongle(); // Close Dongel if it is shared

            return ret;
        }

        public static bool CheckI2C()
        {
            bool ret = false;
            byte[] addr = new byte[1];
            byte[] data = new byte[1];
            
            if (DongleDummy) return true;

            if (DongleShare) UseDongle(); // Open Dongel if it is shared

            // A single one-byte write; unlike WaitForI2C, it makes no retry.
            if (i2cWrite(DongleNumber, I2CAddress, 0, addr, 1, data) == 0)
            {
                ret = true;
            }

            if (DongleShare) CloseDongle(); // Close Dongel if it is shared

            return ret;
        }

        public static void FindI2C()
        {
            ushort i = 0;
            
            if (DongleDummy) return;

            if (DongleShare) UseDongle(); // Open Dongel if it is shared
            
            // Slot j>>1 is zeroed before any hit is stored at slot i, and i never exceeds j>>1.
            // Hits already stored are therefore never cleared, and every slot after the last hit
            // ends up 0.
            for (ushort j = 0; j < 0xff; j+=2)
            {
                I2CList[j >> 1] = 0;
                if (i2cPing(Camif.DongleNumber,(byte)j) == 1) I2CList[i++] = (byte)j;
            }

            if (DongleShare) CloseDongle(); // Close Dongel if it is shared
        }
    } // Class
} // Namespace

/*
 * Drives a serial flash through the camera's I2C link, using Camif's unguarded I2CWriteBuf and
 * I2CReadBuf so each step can be retried here without warning boxes or dummy-mode checks. Read,
 * Write and CRC send a command byte followed by a 24-bit address. Every method returns 0 on
 * success or -1 when a step fails too often. Read, Write and CRC wait through Check until the
 * target acknowledges again, and Write then polls Status until it reads zero. Write builds its
 * frame in the static tmpbuffer, so calls to Write must not overlap.
 */
using System;
using System.Windows.Forms;
using System.Threading;

namespace SPIFlash
{
    public class Flash
    {

        /// <summary>
        /// The byte counters give up once they pass this value, so a step fails after 101 failed
        /// attempts.
        /// </summary>
        private static byte retries = 100;
        /// <summary>
        /// Holds 4 command and address bytes plus up to 65 data bytes, so Write's size must not
        /// exceed 65.
        /// </summary>
        private static byte[] tmpbuffer = new byte[69];

        public static int Read(uint address, byte[] buffer, byte size)
        {
            byte i;
            byte[] temp = new byte[5];
            
            // Send 0x41 with address and size to START the transfer
            temp[0] = 0x41;
            // Sent low byte first, and bits above 23 are dropped: address 0x012345 sends 0x45,
            // 0x23, 0x01.
            temp[1] = (byte)((address & 0x0000ff)>>0);
            temp[2] = (byte)((address & 0x00ff00)>>8);
            temp[3] = (byte)((address & 0xff0000)>>16);
            temp[4] = size;
            
            i=0;
            while (!CamIf.Camif.I2CWriteBuf(5, temp))
            {
                if ((++i) > retries) return -1;
            }                                    
            
            i=0;
            // Subaddress size 0 makes this a plain read of size bytes into buffer; temp is passed
            // only because the call needs an array.
            while (!CamIf.Camif.I2CReadBuf(0, temp, size, buffer))
            {            
                if ((++i) > retries) return -1;
            }
            // Check retries a one-byte write until the target acknowledges, sleeping 1 ms between
            // attempts.
            if (!Check(1)) return -1;
            
            return 0;
        }

        public static int Write(uint address, byte[] buffer, byte size)
        {
            byte i=0;
            byte[] temp = new byte[4];
            byte tries=0;
            byte[] status = new byte[2];

            bool busy=true;
                        
            temp[0] = 0x40;
            temp[1] = (byte)((address & 0x0000ff) >> 0);
            temp[2] = (byte)((address & 0x00ff00) >> 8);
            temp[3] = (byte)((address & 0xff0000) >> 16);
            
            i=0;
            // Copies the four-byte header and then the data, so the frame is 4 + size bytes; a
            // size of 65 fills all 69.
            while (i<4) {tmpbuffer[i]=temp[i]; i++;}
            i=0;
            while (i<size) {tmpbuffer[i + 4] = buffer[i]; i++; }
            
            while (!CamIf.Camif.I2CWriteBuf((byte)(4 + size), tmpbuffer))
            {
                if ((++tries) > retries) return -1;
            }
            if (!Check(1)) return -1;
            
            tries = 0;            
            // Waits until both status bytes read zero, taken here as the write being done. A
            // status read that fails is a failed bus step, so the write is not taken as done.
            while (busy)
            {
                if (Status(status) != 0) return -1;
                if ((status[0]==0) && (status[1]==0)) busy=false;
                else
                {
                    // Each busy reading sleeps 1 ms, and the write is reported as failed after 101
                    // busy readings.
                    Thread.Sleep(1);
                    if ((++tries) > retries) return -1;            
                }
            } 
            return 0;
        }

        private static bool Check(int mysleep)
        {
            byte[] temp = new byte[2];
            byte i = 0;

            // Writes a single zero byte and treats an acknowledge as the target being ready.
            // mysleep sets the pause in ms after each failed attempt.
            while (!CamIf.Camif.I2CWriteBuf(1, temp))
            {
                i++;
                if (i > retries) return false;

                Thread.Sleep(mysleep);                
            }
            return true;
        }

        public static int CRC(uint address1, uint address2, ushort[] crc)
        {
            byte i;
            byte[] temp = new byte[7];
            byte[] tempbuf = new byte[2];
            
            temp[0] = 0x47;
            temp[1] = (byte)((address1 & 0x0000ff) >> 0);
            temp[2] = (byte)((address1 & 0x00ff00) >> 8);
            temp[3] = (byte)((address1 & 0xff0000) >> 16);
            temp[4] = (byte)((address2 & 0x0000ff) >> 0);
            temp[5] = (byte)((address2 & 0x00ff00) >> 8);
            temp[6] = (byte)((address2 & 0xff0000) >> 16);
            
            i=0;
            while (!CamIf.Camif.I2CWriteBuf(7, temp))
            {            
                if ((++i) > retries) return -1;
            }            
            // The 200 ms pause per failed attempt lets this wait last about 20 s across 100
            // sleeps, against about 100 ms in Read and Write.
            if (!Check(200)) return -1;
            
            i=0;
            while (!CamIf.Camif.I2CReadBuf(0, temp, 2, tempbuf))
            {
                if ((++i) > retries) return -1;
            }            
            // The two bytes are combined low byte first, so 0x34, 0x12 gives 0x1234; only crc[0]
            // is written.
            crc[0] = (ushort)((tempbuf[0] << 0) | (tempbuf[1] << 8));
            
            return 0;
            
        }

        public static int ID(bool idtype, byte[] id)
        {
            byte i;
            byte[] temp = new byte[3];
            byte id_address;
            byte[] command = new byte[2];

            // Convert idtype into proper id_address
            id_address = (byte)(idtype ? 0x1f : 0x00);
            // idtype true gives 0x1f | 0x90 = 0x9f and false gives 0x90; the result becomes the
            // subaddress byte after 0x43.
            id_address |= 0x90;
            
            command[0]=0x43;
            command[1]=id_address;
            
            i=0;
            // Reads three bytes, and idtype decides which two are copied, so id must hold at least
            // two bytes.
            while (!CamIf.Camif.I2CReadBuf(2, command, 3, temp))
            {
                if ((++i) > retries) return -1;
            }
            if (idtype)
            {
                // Type word is at [1] and [2]
                id[0]=temp[1];
                id[1]=temp[2];
            }
            else
            {
                // Manufacturer ID is at [0]
                // Device ID is at [1]
                id[0]=temp[0];
                id[1]=temp[1];
            }
            return 0;
        }

        public static int Status(byte[] status)
        {
            byte i;
            byte[] temp = new byte[2];

            byte[] command = new byte[2];
            
            command[0]=0x45;
            command[1]=0;
            
            i=0;
            // Subaddress size 1 sends only command[0], 0x45, before reading two bytes; command[1]
            // is never sent.
            while (!CamIf.Camif.I2CReadBuf(1, command, 2, temp))
            {
                if ((++i) > retries) return -1;
            }
            status[0]=temp[0];
            status[1]=temp[1];
            return 0;
        }

        public static int Erase()
        {
            byte i;
            byte[] command = new byte[2];

            command[0]=0x42;
            command[1]=1;

            i=0;
            // Returns once the two-byte command is acknowledged; nothing here waits for the erase
            // to finish.
            while (!CamIf.Camif.I2CWriteBuf(2, command))
            {
                i++;
                if (i > retries) return -1;
            }
            return 0;
        }
    } // Class
}

/*
 * Drives camera maintenance from the form's buttons: setting the access password, starting the
 * bootloader, flashing microcontroller firmware from a text image and checking it by CRC, dumping
 * and restoring the four NVM pages, restoring register sets, reading the serial number and
 * versions, and reading or erasing SPI flash. Transfers go through CamIf.Camif register, buffer
 * and wait calls, and the SPI handlers use SPIFlash.Flash once IsUpgraderModeEnabled confirms the
 * camera state. Long transfers switch CamIf.Camif.DongleShare off and reopen the dongle, then
 * close it and set sharing back on before each exit. Button colours show progress: orange while
 * working, green on success, red on some failures and transparent when reset.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using CamReg;

namespace pctool_gui
{
    public partial class Form1 : Form
    {
        // This function is the trigger for setting the password, it receives the text from textbox_password, parses it (as decimal or hex) and sets registers 252 and 253
        private void button_set_password_Click(object sender, EventArgs e)
        {
            int pw;

            try
            {
                // Decimal is tried first, so "1234" means 1234, not 0x1234. Only text that fails
                // decimal parsing is read as hex, where Convert.ToInt32 with base 16 also accepts
                // a 0x prefix. Text that is neither throws and lands in the catch below.
                if (!int.TryParse(textBox_password.Text.Trim(), out pw))
                    pw = Convert.ToInt32(textBox_password.Text, 16);

                // A hex value with the top bit set, such as FFFFFFFF, parses to a negative int, so
                // this range check rejects it along with anything above 0xFFFF.
                if (pw < 0 || pw > 65535)
                {
                    MessageBox.Show("Wrong Password\nYou entered: " + textBox_password.Text + " \n\nUse from 0x0000 ~ 0xFFFF format", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // On every exit path the box is set back to the word "password", so the typed
                    // value does not stay on screen.
                    textBox_password.Text = "password";
                    return;
                }
            }
            catch
            {
                MessageBox.Show("Wrong Password\nYou entered: " + textBox_password.Text + " \n\nUse from 0x0000 ~ 0xFFFF format", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                textBox_password.Text = "password";
                return;
            }

            // The 16-bit value is split into two register writes, low byte first. For example,
            // 4660 (0x1234) writes 0x34 to the LSB register and then 0x12 to the MSB register.
            WriteReg(Camreg.REG_PASSWORD_LSB, (byte)(pw & 0xff));
            WriteReg(Camreg.REG_PASSWORD_MSB, (byte)(pw >> 8));

            textBox_password.Text = "password";
        }


        // This function is the trigger for starting the bootloader, it sends the command and check whether it succeeded and then sets the button color.
        private void button_start_bootloader_Click(object sender, EventArgs e)
        {
            // The ReadBuf call below is given a length of 1 for request, so only BOOTID is sent,
            // and a length of 2 for answer.
            byte[] answer = new byte[2];
            byte[] request = { CamIf.Camif.BOOTID, 0 };

            // Refresh repaints the button at once, because the handler blocks the UI thread until
            // it returns.
            button_start_bootloader.BackColor = Color.Orange;
            button_start_bootloader.Refresh();

            //Start the upgrader
            WriteReg(Camreg.REG_SAVE_RESTART, Camreg.REBOOT_BOOTLOADER);


            // The status query runs only after a 500 ms pause following the restart request.
            Thread.Sleep(500);
            // Check the status
            if (CamIf.Camif.ReadBuf(1, request, 2, answer))
            {
                // Success needs exactly the byte pair 165, 90 (0xA5, 0x5A). Any other reply, and a
                // failed read, both show the same password hint and leave the button orange.
                if (answer[0] == 165 && answer[1] == 90)
                {
                    button_start_bootloader.BackColor = Color.Green;
                    button_start_bootloader.Refresh();

                    return;
                }

                MessageBox.Show("Bootloader did not start\n\nDid you enter the correct password?", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            MessageBox.Show("Bootloader did not start\n\nDid you enter the correct password?", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }


        // this function is the trigger for programming the microcontroller of the camera. It reads a .img file and sends it to the microcontroller
        private void button_microcontroller_Click(object sender, EventArgs e)
        {
            button_microcontroller.BackColor = Color.Orange;
            button_microcontroller.Refresh();
            // i indexes data and ends as the number of bytes to send for the current line.
            byte i = 0;
            bool disableDongleShare = false;

            // data holds one command byte, a two-byte address and up to 64 data bytes, 67 in all.
            byte[] data = new byte[67];

            progressBar_flash.Minimum = 0;
            progressBar_flash.Value = 0;

            //if we are sharing the dongle, suggest to temporary disable this.
            if (CamIf.Camif.DongleShare == true)
            {
                // The flag is set whenever sharing was on at the start, whatever the user answers,
                // so sharing is closed and restored on exit in both cases.
                disableDongleShare = true;
                if (MessageBox.Show("Dongle sharing is enabled, Dow you want to temporary disable dongle sharing to speed up programming?", "Question?", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    CamIf.Camif.DongleShare = false;
                    CamIf.Camif.UseDongle(); //re-open the dongle (now non-shared)
                }
            }


            using (OpenFileDialog openFileDialog1 = new OpenFileDialog())
            {
                openFileDialog1.Filter = "img files (*.img)|*.img|All files (*.*)|*.*";
                openFileDialog1.FilterIndex = 1;
                openFileDialog1.RestoreDirectory = true;

                if (openFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    // The image is read as text, line by line. Blank lines and lines starting with
                    // // are skipped. [BLOCKSIZE n] and [TOTALSIZE n] configure the progress bar.
                    // Every other line is a hex address followed by hex data bytes separated by
                    // single spaces.
                    using (StreamReader firmwarefile = new StreamReader(openFileDialog1.OpenFile()))
                    {
                        string line = String.Empty;
                        UInt32 totalsize = 0;
                        UInt32 blocksize = 0;

                        while (firmwarefile.Peek() >= 0)
                        {
                            line = firmwarefile.ReadLine().Trim();
                            if (line.Length > 0 && !line.StartsWith("//")) //blank or comment?
                            {
                                if (line.StartsWith("[BLOCKSIZE"))
                                {
                                    // The first run of digits in the line is taken. A missing or
                                    // zero value falls back to 16, and each data line then
                                    // advances the progress bar by this amount.
                                    UInt32.TryParse(Regex.Match(line, @"\d+").Value, out blocksize);
                                    if (blocksize == 0)
                                        blocksize = 16;
                                    progressBar_flash.Step = (int)blocksize;
                                }
                                else if (line.StartsWith("[TOTALSIZE"))
                                {
                                    // A zero or unreadable total returns from the handler at once,
                                    // handing the dongle back to shared use first.
                                    UInt32.TryParse(Regex.Match(line, @"\d+").Value, out totalsize);
                                    if (totalsize == 0)
                                    {
                                        if (disableDongleShare)
                                        {
                                            CamIf.Camif.CloseDongle();
                                            CamIf.Camif.DongleShare = true;
                                        }
                                        return;
                                    }
                                    // The total becomes the progress bar maximum, so it should
                                    // match the sum of block steps over all data lines.
                                    progressBar_flash.Maximum = (int)totalsize;
                                }
                                else
                                {
                                    // Each data line becomes one WriteBuf frame. For "0100 AA BB"
                                    // the address 0x0100 is stored low byte first, so data holds
                                    // WRITEFLASH, 0x00, 0x01, 0xAA, 0xBB, and i ends at 5.
                                    i = 0;
                                    data[i++] = CamIf.Camif.WRITEFLASH;
                                    foreach (string val in line.Split(' '))
                                    {
                                        UInt32 tmp = 0;
                                        // Only the first token is seen while i is 1 or 2. Storing
                                        // the address advances i by two, so every later token goes
                                        // to the data branch.
                                        if (i <= 2) // 16-bits address
                                        {
                                            tmp = Convert.ToUInt32(val, 16);
                                            data[i++] = (byte)(tmp & 0xff);
                                            data[i++] = (byte)(tmp >> 8);
                                        }
                                        else
                                        {
                                            data[i++] = (byte)Convert.ToUInt32(val, 16);
                                        }

                                    }
                                    if (i <= 67)
                                    {
                                        // A timeout or a failed write stops the programming; the
                                        // checks below then report it.
                                        if (!CamIf.Camif.WaitForI2C())
                                        {
                                            MessageBox.Show("timeout, please retry", "[ERROR]", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                            break;
                                        }

                                        if (!CamIf.Camif.WriteBuf(i, data))
                                            break;
                                    }
                                    progressBar_flash.PerformStep();
                                }
                            }
                            // DoEvents lets the form repaint the progress bar between lines, since
                            // the whole loop runs on the UI thread.
                            Application.DoEvents();
                        }
                    }
                }
                else
                {
                    // Cancelled: nothing was written, so there is nothing to check.
                    button_microcontroller.BackColor = Color.Transparent;
                    button_microcontroller.Refresh();
                    if (disableDongleShare)
                    {
                        CamIf.Camif.CloseDongle();
                        CamIf.Camif.DongleShare = true;
                    }
                    return;
                }
            }

            // After the last line the handler waits for the camera to finish, then compares CRCs.
            // Only a matching CRC turns the button green; both failure messages leave it orange.
            if (!Waiti2cReady("wait for programming"))
            {
                MessageBox.Show("Failed!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else if (CheckCRC())
            {
                button_microcontroller.BackColor = Color.Green;
                button_microcontroller.Refresh();
            }
            else
            {
                MessageBox.Show("Writing flash done, but CRC check failed!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }


            // Sharing is restored here whatever result the checks gave, and the progress bar is
            // cleared.
            if (disableDongleShare)
            {
                CamIf.Camif.CloseDongle();
                CamIf.Camif.DongleShare = true;
            }
            progressBar_flash.Value = 0;
        }

        /*
         This private function reads the CRC from the bootloader
         */
        ushort ReadCRC()
        {
            // The request is READFLASH, CRC_ADDRESS split low byte first, and a length of 2; the
            // two-byte reply is the CRC stored in flash.
            byte[] cmd = { CamIf.Camif.READFLASH, (byte)(CamIf.Camif.CRC_ADDRESS & 0xff), (byte)(CamIf.Camif.CRC_ADDRESS >> 8), 2 }; // check CRC
            byte[] respons = new byte[2]; // check CRC
            if (!CamIf.Camif.ReadBuf(4, cmd, 2, respons))
            {
                MessageBox.Show("Failed to Read CRC!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                textBox_status.Text = GetStatus();

            }
            // The two reply bytes are combined little-endian, so 0x34 then 0x12 give 0x1234. This
            // line also runs after a failed read and returns whatever respons then holds.
            return (ushort)(respons[1] << 8 | respons[0]);
        }

        /*
         This private function lets the bootloader calculate the CRC and reads the result
        */
        ushort CalcCRC()
        {
            // WriteBuf below is given a length of 1, so only the CALCCRC byte is sent.
            byte[] cmd = { CamIf.Camif.CALCCRC, 0 }; // check CRC
            byte[] respons = new byte[1]; // check CRC
            byte[] twobytes = new byte[2]; // check CRC

            //we ask for calculating the CRC
            if (!CamIf.Camif.WriteBuf(1, cmd))
            {
                textBox_status.Text = GetStatus();
                // The two failure results differ: 0 when the request cannot be sent, and 0xFFFF
                // when the camera never becomes ready. CheckCRC only compares them with the stored
                // value.
                return 0;
            }

            // The bootloader computes the CRC itself, so the result is read only after
            // Waiti2cReady reports it is ready again.
            if (!Waiti2cReady("Calculate CRC"))
            {
                MessageBox.Show("Failed to Calculate CRC!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return 0xffff;
            }
            //then we read the response.
            if (!CamIf.Camif.ReadBuf(0, respons, 2, twobytes))
            {
                MessageBox.Show("Failed to Read CRC!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                textBox_status.Text = GetStatus();

            }
            // The ReadBuf above sends nothing (write length 0) and reads two bytes, which are
            // combined low byte first, as in ReadCRC.
            return (ushort)(twobytes[1] << 8 | twobytes[0]);
        }
        /*
         This private function uses the 2 previous calculations and compares the values
         */
        bool CheckCRC()
        {
            ushort firmware_crc, calculated_crc;
            // ReadCRC runs before CalcCRC, so the stored value is fetched before the bootloader is
            // asked to recompute.
            firmware_crc = ReadCRC();
            calculated_crc = CalcCRC();
            // check the CRC. A failed access turns on dummy mode, whose reads leave zeros, so
            // equal values then prove nothing.
            if (firmware_crc == calculated_crc && !CamIf.Camif.DongleDummy)
                return true;

            return false;
        }

        // This function sends the erase flash command to the bootlodaer
        private void button_flash_erase_Click(object sender, EventArgs e)
        {
            button_flash_erase.BackColor = Color.Orange;
            button_flash_erase.Refresh();
            // Both bytes are sent: the ERASEFLASH command and an argument of 1.
            byte[] cmd = { CamIf.Camif.ERASEFLASH, 1 };
            if (!CamIf.Camif.WriteBuf(2, cmd))
            {
                textBox_status.Text = GetStatus();
                return;
            }
            // wait for erase flash to be completed.
            if (!Waiti2cReady("Erasing Flash"))
                return;

            // Green is set only after the wait finishes. A failed send or wait returns early,
            // leaving the button orange.
            button_flash_erase.BackColor = Color.Green;
            button_flash_erase.Refresh();
        }

        // this function sends the reboot command to the bootloader
        private void button_reboot_Click(object sender, EventArgs e)
        {
            // The reboot frame is the REBOOT command with an argument of 1, sent as two bytes.
            byte[] cmd = { CamIf.Camif.REBOOT, 1 };
            button_reboot.BackColor = Color.Orange;
            button_reboot.Refresh();

            if (!CamIf.Camif.WriteBuf(2, cmd))
            {
                textBox_status.Text = GetStatus();
                return;
            }
            // There is a 100 ms pause before readiness is polled.
            Thread.Sleep(100);
            if (!Waiti2cReady("Rebooting bootloader"))
                return;

            // After a successful reboot, the colours of all four bootloader-step buttons return to
            // transparent, clearing the whole start, erase, program and reboot sequence.
            button_start_bootloader.BackColor = Color.Transparent;
            button_start_bootloader.Refresh();

            button_flash_erase.BackColor = Color.Transparent;
            button_flash_erase.Refresh();

            button_microcontroller.BackColor = Color.Transparent;
            button_microcontroller.Refresh();

            button_reboot.BackColor = Color.Transparent;
            button_reboot.Refresh();

        }

        /// <summary>
        /// Maps an NVM page number to the label written into dump headers. Pages other than 0 to 3
        /// get an empty string.
        /// </summary>
        string getNVMBlock(byte block)
        {
            switch (block)
            {
                case 0: return "(User Registers)";
                case 1: return "(User Calibration Settings)";
                case 2: return "(Factory Registers)";
                case 3: return "(Factory Calibration Settings)";
            }
            return "";
        }

        /*
         This event reads the whole nvm, page by page, 16 bytes per request, and saves it to a file.
         THis event calls the camera 4 * 16 = 64 times
         */
        private void button_nvm_read_Click(object sender, EventArgs e)
        {
            bool disableDongleShare = false;

            //if we are sharing the dongle, suggest to temporary disable this.
            if (CamIf.Camif.DongleShare == true)
            {
                disableDongleShare = true;
                if (MessageBox.Show("Dongle sharing is enabled, Dow you want to temporary disable dongle sharing to speed up programming?", "Question?", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    CamIf.Camif.DongleShare = false;
                    CamIf.Camif.UseDongle(); //re-open the dongle (now non-shared)
                }
            }

            using (System.Windows.Forms.SaveFileDialog saveFileDialog1 = new System.Windows.Forms.SaveFileDialog())
            {
                saveFileDialog1.Filter = "img files (*.img)|*.img|All files (*.*)|*.*";
                saveFileDialog1.FilterIndex = 1;
                saveFileDialog1.RestoreDirectory = true;

                if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    // The stream from OpenFile is handed to the StreamWriter below, whose using
                    // block disposes it.
                    Stream outFile = saveFileDialog1.OpenFile();
                    progressBar_nvm.Value = 0;
                    progressBar_nvm.Minimum = 0;
                    // The four pages each advance the bar by 256, filling the 1024 maximum.
                    progressBar_nvm.Maximum = 1024;
                    progressBar_nvm.Step = 256;

                    using (StreamWriter sw = new StreamWriter(outFile))
                    {
                        byte[] answers = new byte[16];
                        // The read request is command 81, page, offset within the page, and byte
                        // count 16. The loop rewrites the page and offset before each read.
                        byte[] request = { 81, 0, 0, 16 };

                        //Write Header in File

                        sw.WriteLine("////////////////////////////////////////////////////");
                        sw.WriteLine("// NVM contents");
                        sw.WriteLine("// Date & Time: " + DateTime.Now.ToString("d") + " " + DateTime.Now.ToString("T"));
                        sw.WriteLine("//");
                        for (byte page = 0; page < 4; page++)
                        {
                            sw.WriteLine("////////////////////////////////////////////////////");
                            sw.WriteLine($"// Start of page: {page} " + getNVMBlock(page));
                            sw.WriteLine("//// 00 01 02 03 04 05 06 07 08 09 0A 0B 0C 0D 0E 0F");

                            for (int subBlock = 0; subBlock < 256; subBlock += 16)

                            {
                                request[1] = page;
                                request[2] = (byte)subBlock;
                                if (!CamIf.Camif.ReadBuf(4, request, 16, answers))//  read each block, 16 bytes at a time
                                {
                                    MessageBox.Show("Reading NVM from Camera has failed!!", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    if (disableDongleShare)
                                    {
                                        CamIf.Camif.CloseDongle();
                                        CamIf.Camif.DongleShare = true;
                                    }
                                    // Returning here leaves the using blocks, which close the file
                                    // with the lines written so far.
                                    return;
                                }
                                // Each output line is the four-digit hex address page<<8 | offset,
                                // followed by the 16 bytes. Page 2 at offset 0x30 gives "0230 ",
                                // and BitConverter's dashes become spaces, as in "0230 00 1F ...".
                                string tmp = String.Format("{0:X4} ", (page << 8 | subBlock)) + BitConverter.ToString(answers);
                                sw.WriteLine(tmp.Replace('-', ' '));
                            }
                            progressBar_nvm.PerformStep();
                        }
                    }
                }
            }

            // This point is also reached when the save dialog is cancelled, so sharing is restored
            // and the done message shown in that case too.
            if (disableDongleShare)
            {
                CamIf.Camif.CloseDongle();
                CamIf.Camif.DongleShare = true; //replace the current dongle instance with a shared one
            }

            MessageBox.Show("Reading NVM done!", "Message", MessageBoxButtons.OK, MessageBoxIcon.Information);
            progressBar_nvm.Value = 0;

        }

        /*
         Writes the non volatile memory from a file, one write per line.

        */
        private void button_nvm_write_Click(object sender, EventArgs e)
        {
            // buf[0] is command 80. Bytes 1 and 2 take the address, and the rest take up to 16
            // data bytes.
            byte[] buf = new byte[19];  // 16 data + 3 CMD
            buf[0] = 80;
            bool disableDongleShare = false;

            //if we are sharing the dongle, suggest to temporary disable this.
            if (CamIf.Camif.DongleShare == true)
            {
                disableDongleShare = true;
                if (MessageBox.Show("Dongle sharing is enabled, Do you want to temporary disable dongle sharing to speed up programming?", "Question?", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    CamIf.Camif.DongleShare = false;
                    CamIf.Camif.UseDongle(); //re-open the dongle (now non-shared)
                }
            }
            using (System.Windows.Forms.OpenFileDialog openFileDialog1 = new System.Windows.Forms.OpenFileDialog())
            {
                openFileDialog1.Filter = "img files (*.img)|*.img|All files (*.*)|*.*";
                openFileDialog1.FilterIndex = 1;
                openFileDialog1.RestoreDirectory = true;

                if (openFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    Stream inFile = openFileDialog1.OpenFile();
                    progressBar_nvm.Value = 0;
                    progressBar_nvm.Minimum = 0;
                    progressBar_nvm.Maximum = 1024;
                    // Each written line advances the bar by 16, so a full dump of 64 data lines
                    // reaches the 1024 maximum.
                    progressBar_nvm.Step = 16;

                    using (StreamReader reader = new StreamReader(inFile))
                    {
                        string row = String.Empty;

                        //Read rows from File
                        while (reader.Peek() >= 0)
                        {
                            row = reader.ReadLine().Trim();
                            // Comment and header lines from a dump start with "//" and are
                            // skipped, and so are blank lines.
                            if (row.Length > 0 && !row.StartsWith("//")) //blank or comment?
                            {
                                // i starts at 1, just past the command byte.
                                byte i = 1;
                                foreach (string val in row.Split(' '))
                                {
                                    UInt32 tmp = 0;
                                    if (i <= 2) // 16-bits address
                                    {
                                        tmp = Convert.ToUInt32(val, 16);
                                        // The address is stored high byte first, matching the
                                        // page-then-offset layout of a dump line. "0230 AA ..."
                                        // puts 0x02 in buf[1] and 0x30 in buf[2]. A line with 16
                                        // data bytes ends with i at 19.
                                        buf[i++] = (byte)(tmp >> 8);
                                        buf[i++] = (byte)(tmp & 0xff);
                                    }
                                    else
                                    {
                                        buf[i++] = (byte)Convert.ToUInt32(val, 16);
                                    }
                                }
                                if (i <= 19)
                                {
                                    // Each line waits for the camera to be ready before its write.
                                    // A timeout ends the handler after sharing is restored.
                                    if (!Waiti2cReady("Writing NVN"))
                                    {
                                        if (disableDongleShare)
                                        {
                                            CamIf.Camif.CloseDongle();
                                            CamIf.Camif.DongleShare = true;
                                        }
                                        return;
                                    }
                                    CamIf.Camif.WriteBuf(i, buf);
                                    progressBar_nvm.PerformStep();
                                }
                            }
                        }
                    }
                }
            }

            if (disableDongleShare)
            {
                CamIf.Camif.CloseDongle();
                CamIf.Camif.DongleShare = true;
            }

            MessageBox.Show("Writing NVM done!", "Message", MessageBoxButtons.OK, MessageBoxIcon.Information);
            progressBar_nvm.Value = 0;
        }

        private void button_upgrader_mode_Click(object sender, EventArgs e)
        {
            // The value 130 written here is the same value IsUpgraderModeEnabled checks for before
            // the SPI handlers run.
            WriteReg(Camreg.REG_UPGRADER, 130);
        }

        private void button_reboot_camera_Click(object sender, EventArgs e)
        {
            // There is a one-second pause before readiness is polled and success is reported.
            WriteReg(Camreg.REG_SAVE_RESTART, Camreg.REBOOT_CAMERA);  // reload NVM
            Thread.Sleep(1000);
            if (!Waiti2cReady("Rebooting Camera"))
                return;

            MessageBox.Show("Rebooting done!", "Message", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /*
         The next events reset various blocks.
        */
        private void button_restore_user_registers_Click(object sender, EventArgs e)
        {
            // Each restore handler asks REG_SAVE_RESTART for one action, waits 100 ms and then for
            // readiness, and reloads the form from the camera registers so the controls show the
            // restored values.
            WriteReg(Camreg.REG_SAVE_RESTART, Camreg.RECOVER_USER_REG);
            Thread.Sleep(100);

            if (!Waiti2cReady("Reset Registers"))
                return;

            UpdateGuiFromRegisters();
        }

        private void button_restore_user_calibration_Click(object sender, EventArgs e)
        {
            WriteReg(Camreg.REG_SAVE_RESTART, Camreg.RECOVER_USER_CAL);
            Thread.Sleep(100);
            if (!Waiti2cReady("Reset Registers"))
                return;
            UpdateGuiFromRegisters();
        }

        private void button_use_factory_settings_Click(object sender, EventArgs e)
        {
            WriteReg(Camreg.REG_SAVE_RESTART, Camreg.RESET_FACTORY_REG);// factory config
            Thread.Sleep(100);
            if (!Waiti2cReady("Reset Registers"))
                return;
            UpdateGuiFromRegisters();
        }

        private void textBox_spi_size_click(object sender, EventArgs e)
        {
            // Clicking the size box empties it so a new number can be typed.
            textBox_spi_read_size.Text = "";
        }
        private void button_read_serial_Click(object sender, EventArgs e)
        {
            int i;
            int j = 15;
            byte[] answers = new byte[16];
            byte[] tmp = new byte[16];
            // Command 97 is sent alone (write length 1), and 16 bytes are read back.
            byte[] request = { 97, 0 };

            if (!CamIf.Camif.ReadBuf(1, request, 16, answers))//  16 bytes, 16 byte block
            {
                MessageBox.Show("Reading Serial number has failed!!", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            i = 0;
            // The bytes are reversed into tmp: answers[0] lands in tmp[15] and answers[15] in
            // tmp[0], so the last byte received is shown first.
            while (i < 16)
            {
                tmp[j--] = answers[i++];
            }
            // The result is 32 hex digits with no separators.
            textBox_serial.Text = BitConverter.ToString(tmp).Replace("-", "");

        }
        /*
         The next events set the testpattern, user will enter a decimal (0 ~ 255) or HEX value (00 ~ FF)
        */
        private void button_testpattern_Click(object sender, EventArgs e)
        {
            try
            {
                // Decimal is tried first: "10" gives 10, while "1F" fails as decimal and parses as
                // hex 31. Text that is neither throws and reaches the catch below.
                if (!uint.TryParse(textBox_testpattern.Text.Trim(), out uint tp_id))
                    tp_id = Convert.ToUInt32(textBox_testpattern.Text, 16);

                // As a uint, the value cannot be negative. Hex "FFFFFFFF" parses to the uint
                // maximum and is rejected here with the other values above 255.
                if (tp_id > 255)
                {
                    MessageBox.Show("Wrong value\nYou entered: " + textBox_testpattern.Text + " \n\nUse values 0 ~ 255 ", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                WriteReg(Camreg.REG_TP_CTRL, (byte)tp_id);
            }
            catch
            {
                MessageBox.Show("Wrong Address\nYou entered: " + textBox_testpattern.Text + " \n\nUse from 0x00 ~ 0xFF byte format", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /*
        This function reads the microcontroller and NVM versions.
        */
        private void button_read_version_Click(object sender, EventArgs e)
        {
            // Each version is shown as major.minor, in decimal, built from two register reads.
            textBox_mcu_version.Text = String.Format("{0}.{1}", CamIf.Camif.ReadReg(Camreg.REG_MICRO_SW_VERSION_MAJOR), CamIf.Camif.ReadReg(Camreg.REG_MICRO_SW_VERSION_MINOR));
            textBox_nvm_version.Text = String.Format("{0}.{1}", CamIf.Camif.ReadReg(Camreg.REG_NVM_VERSION_MAJOR), CamIf.Camif.ReadReg(Camreg.REG_NVM_VERSION_MINOR));
        }

        /*
       The next functions are used to read the SPI flash contents to a file, the erase all flash command and
       the write the contents of a file to Spi flash.
      */

        private int Getspireadsize()
        {
            UInt32 megabytes = 0;
            try
            {
                // uint.TryParse does not throw on bad text; it leaves 0, which the caller treats
                // as no size entered.
                UInt32.TryParse(textBox_spi_read_size.Text.Trim(), out megabytes);
            }
            catch
            {
                return 0;
            }

            // The caller multiplies this by 1024, so "64" becomes 65536 bytes.
            return (int)(megabytes);
        }

        private bool IsUpgraderModeEnabled()
        {
            // Both conditions are needed: the status register must read 1 and the upgrader
            // register 130, the value button_upgrader_mode_Click writes.
            if (CamIf.Camif.ReadReg(Camreg.REG_STATUS) != 1)
                return false;
            if (CamIf.Camif.ReadReg(Camreg.REG_UPGRADER) != 130)
                return false;
            return true;
        }


        /*
         This function reads the SPI flash and saves to a binary file.
      */
        private void button_spi_read_Click(object sender, EventArgs e)
        {
            byte[] status = new byte[2];
            bool disableDongleShare = false;
            int readsize;
            byte chunk_size = 16;

            if (!IsUpgraderModeEnabled())
            {
                MessageBox.Show("Password is not set or Camera is not in Upgrader state\n", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            //if we are sharing the dongle, suggest to temporary disable this.
            if (CamIf.Camif.DongleShare == true)
            {
                // Unlike the firmware and NVM handlers, sharing is switched off here without
                // asking. The flag marks it for restoring on each exit.
                disableDongleShare = true;
                CamIf.Camif.DongleShare = false;
                CamIf.Camif.UseDongle();
            }
            //Initi all buttons color
            button_spi_read.BackColor = Color.Orange;
            button_spi_read.Refresh();
            button_spi_erase.BackColor = Color.Transparent;
            button_spi_erase.Refresh();
            button_spi_write.BackColor = Color.Transparent;
            button_spi_write.Refresh();


            //check that Flash is free and idle
            if (SPIFlash.Flash.Status(status) != 0)
            {
                button_spi_read.BackColor = Color.Red;
                button_spi_read.Refresh();
                MessageBox.Show("Status: FAIL \n", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                if (disableDongleShare)
                {
                    CamIf.Camif.CloseDongle();
                    CamIf.Camif.DongleShare = true; //replace the current dongle instance with a shared one
                }
                return;
            }

            // The size is a multiple of 1024, and so of the 16-byte chunk, so the loop always
            // reads whole chunks. For example, 64 gives 65536 bytes in 4096 reads.
            readsize = 1024 * Getspireadsize();
            if (readsize == 0)
            {
                MessageBox.Show("Enter the Size for Reading\n", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                button_spi_read.BackColor = Color.Transparent;
                button_spi_read.Refresh();
                if (disableDongleShare)
                {
                    CamIf.Camif.CloseDongle();
                    CamIf.Camif.DongleShare = true; //replace the current dongle instance with a shared one
                }
                return;
            }

            //Start Dialog to save file
            using (System.Windows.Forms.SaveFileDialog saveFileDialog1 = new System.Windows.Forms.SaveFileDialog())
            {
                string fileName = String.Empty;
                saveFileDialog1.Filter = "img files (*.img)|*.img|All files (*.*)|*.*";
                saveFileDialog1.FilterIndex = 1;
                saveFileDialog1.RestoreDirectory = true;

                if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    fileName = saveFileDialog1.FileName;
                    Stream outFile = saveFileDialog1.OpenFile();
                    progressBar_spi.Value = 0;
                    progressBar_spi.Maximum = readsize;
                    progressBar_spi.Minimum = 0;
                    progressBar_spi.Step = chunk_size;

                    //Write header in File

                    using (StreamWriter sw = new StreamWriter(outFile))
                    {
                        byte[] answer = new byte[chunk_size];
                        sw.WriteLine("//////////////////////////////////////////////////////");
                        sw.WriteLine("// Binary File " + fileName);
                        sw.WriteLine("// Date & Time: " + DateTime.Now.ToString("d") + " " + DateTime.Now.ToString("T"));
                        sw.WriteLine("//");
                        sw.WriteLine("//////////////////////////////////////////////////////");
                        // Addresses up to 1024*1024 bytes fit five hex digits, since the last
                        // chunk of exactly 1048576 bytes starts at 0xFFFF0. Larger sizes use six
                        // digits, and the header gains a space to keep the columns aligned.
                        if (readsize <= 1024 * 1024)
                        {
                            sw.WriteLine("//    00 01 02 03 04 05 06 07 08 09 0A 0B 0C 0D 0E 0F");
                        }
                        else
                        {
                            sw.WriteLine("//     00 01 02 03 04 05 06 07 08 09 0A 0B 0C 0D 0E 0F");
                        }


                        for (uint j = 0; j < readsize; j += chunk_size)   //  read each block, 16 bytes at a time
                        {
                            // Read must return 0. Any other result stops the dump with a red
                            // button, and the using blocks close the file with the lines already
                            // written.
                            if (SPIFlash.Flash.Read(j, answer, chunk_size) != 0)
                            {
                                MessageBox.Show("Read FaileD  \n", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                progressBar_spi.Value = 0;
                                button_spi_read.BackColor = Color.Red;
                                button_spi_read.Refresh();

                                if (disableDongleShare)
                                {
                                    CamIf.Camif.CloseDongle();
                                    CamIf.Camif.DongleShare = true; //replace the current dongle instance with a shared one
                                }

                                return;
                            }
                            string tmp;
                            if (readsize <= 1024 * 1024)
                            {
                                // With five digits, the chunk at 0x10 is written as "00010 "
                                // followed by its 16 bytes, with dashes turned to spaces below.
                                tmp = String.Format("{0:X05} ", j) + BitConverter.ToString(answer);
                            }
                            else
                            {
                                tmp = String.Format("{0:X06} ", j) + BitConverter.ToString(answer);
                            }
                            sw.WriteLine(tmp.Replace('-', ' '));

                            progressBar_spi.PerformStep();
                            Application.DoEvents();
                        }

                    }
                }
            }

            // This point is also reached when the save dialog is cancelled, so the bar and button
            // are reset either way.
            progressBar_spi.Value = 0;
            progressBar_spi.Refresh();
            button_spi_read.BackColor = Color.Transparent;
            button_spi_read.Refresh();

            if (disableDongleShare)
            {
                CamIf.Camif.CloseDongle();
                CamIf.Camif.DongleShare = true; //replace the current dongle instance with a shared one
            }

        }

        /*
         This function erases the SPI flash memory
        */
        private void button_spi_erase_Click(object sender, EventArgs e)
        {
            bool busy = true;
            byte[] status = new byte[2];
            byte count = 0;
            bool disableDongleShare = false;

            if (!IsUpgraderModeEnabled())
            {
                MessageBox.Show("Password is not set or Camera is not in Upgrader state\n", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            //if we are sharing the dongle, suggest to temporary disable this. We erase fast so it does not help that much.
            if (CamIf.Camif.DongleShare == true)
            {
                disableDongleShare = true;
                CamIf.Camif.DongleShare = false;
                CamIf.Camif.UseDongle();
            }

            button_spi_erase.BackColor = Color.Orange;
            button_spi_erase.Text = "Erasing";
            button_spi_erase.Refresh();

            if (SPIFlash.Flash.Erase() != 0)
            {
                MessageBox.Show("Erasing : FAIL \n", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                if (disableDongleShare)
                {
                    CamIf.Camif.CloseDongle();
                    CamIf.Camif.DongleShare = true; //replace the current dongle instance with a shared one
                }
                return;
            }
            // Status is polled once per second until both bytes read 0, which ends with a green
            // button. A failed status read, or more than 200 polls (about 200 s), ends with a red
            // button.
            while (busy)
            {
                Thread.Sleep(1000);
                if (SPIFlash.Flash.Status(status) != 0)
                {
                    button_spi_erase.Text = "Erase SPI Flash";
                    button_spi_erase.BackColor = Color.Red;
                    button_spi_erase.Refresh();
                    MessageBox.Show("Erasing : FAIL \n", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    if (disableDongleShare)
                    {
                        CamIf.Camif.CloseDongle();
                        CamIf.Camif.DongleShare = true; //replace the current dongle instance with a shared one
                    }
                    return;
                }
                if (status[0] == 0 && status[1] == 0)
                { //Busy is no more  and read done
                    button_spi_erase.Text = "Erase SPI Flash";
                    button_spi_erase.BackColor = Color.Green;
                    button_spi_erase.Refresh();
                    if (disableDongleShare)
                    {
                        CamIf.Camif.CloseDongle();
                        CamIf.Camif.DongleShare = true; //replace the current dongle instance with a shared one
                    }
                    return;
                }
                ++count; // Increment 'Erasing in progress'

                // Between polls the button alternates orange and yellow while the erase is still
                // running, and DoEvents lets the form repaint it.
                if (button_spi_erase.BackColor == Color.Orange)
                    button_spi_erase.BackColor = Color.Yellow;
                else
                    button_spi_erase.BackColor = Color.Orange;
                button_spi_erase.Refresh();
                Application.DoEvents();
                if (count > 200) //TO 200 Sec
                {
                    button_spi_erase.Text = "Erase SPI Flash";
                    button_spi_erase.BackColor = Color.Red;
                    button_spi_erase.Refresh();
                    MessageBox.Show("Erase Timeout : FAIL \n", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    if (disableDongleShare)
                    {
                        CamIf.Camif.CloseDongle();
                        CamIf.Camif.DongleShare = true; //replace the current dongle instance with a shared one
                    }
                    return;
                }
            }
            button_spi_erase.Text = "Erase SPI Flash";
            button_spi_erase.BackColor = Color.Green;
            button_spi_erase.Refresh();
            if (disableDongleShare)
            {
                CamIf.Camif.CloseDongle();
                CamIf.Camif.DongleShare = true; //replace the current dongle instance with a shared one
            }
        }
    }
}

/*
 * Handles the form's SPI flash programming and the camera's image tuning controls. The flash
 * handler reads a text image made of "//" header lines and hex address/data lines. It writes each
 * data line with SPIFlash.Flash.Write, then asks the flash for a CRC over the size given in the
 * header and compares it with the header's CRC. The other handlers turn track bar, check box,
 * combo box and text box input into camera register writes through WriteReg and ReadReg, some of
 * them as read-modify-writes so that fields sharing one register keep each other's bits. Every
 * check box and combo box handler here acts only while BoxFlag is true, while the track bar
 * handlers write on every scroll.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CamReg;

namespace pctool_gui
{
    public partial class Form1 : System.Windows.Forms.Form
    {
        /// <summary>
        /// Programs the flash from a chosen .img file and then verifies it, using the button colour
        /// as status: orange while writing, yellow while verifying, red on failure, green on
        /// success. It needs upgrader mode. If dongle sharing is on, it turns sharing off to use
        /// the dongle alone, and every later exit closes the dongle and turns sharing back on.
        /// </summary>
        private void button_spi_write_Click(object sender, System.EventArgs e)
        {
            // One-element arrays: SPIFlash.Flash.CRC fills flash_crc[0] as an output buffer, and
            // file_crc has the same shape so the two can be compared directly.
            ushort[] file_crc = new ushort[1];
            ushort[] flash_crc = new ushort[1];

            // Records that sharing was on when the handler started, so that only in that case do
            // the exit paths call CloseDongle and set DongleShare back to true.
            bool reenable = false;
            /* use 16 byte chunks! */
            byte MAX_SPI_WRITE = 16;
            // Start address of the current data line; each data line sets it again from its first
            // token.
            uint addr = 0;
            // Byte count taken from the "// Size" header. It stays 0 when the file has no such
            // header, and verification then fails before any CRC is read.
            int Extent = 0;
            // Holds the data bytes of one line. The buffer is reused for every line, and only its
            // first num - 1 entries are passed to Write.
            byte[] val = new byte[64];

            // This check comes before the dongle is touched, so returning here needs no restore of
            // sharing.
            if (!IsUpgraderModeEnabled())
            {
                MessageBox.Show("Password is not set or Camera is not in Upgrader state\n", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            // UseDongle is called after sharing is cleared and before any flash access below.
            if (CamIf.Camif.DongleShare == true)
            {
                reenable = true;
                CamIf.Camif.DongleShare = false;
                CamIf.Camif.UseDongle();
            }

            button_spi_write.BackColor = System.Drawing.Color.Orange;
            button_spi_write.Refresh();

            // Clears any earlier red from the erase button; the only place this handler sets it
            // red again is a failed CRC call.
            button_spi_erase.BackColor = System.Drawing.Color.Transparent;
            button_spi_erase.Refresh();

            using (OpenFileDialog openFileDialog1 = new OpenFileDialog())
            {
                openFileDialog1.Filter = "img files (*.img)|*.img|All files (*.*)|*.*";
                openFileDialog1.FilterIndex = 1;
                openFileDialog1.RestoreDirectory = true;

                if (openFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    //Read the contents of the file into a stream
                    var fileStream = openFileDialog1.OpenFile();

                    progressBar_spi.Value = 0;
                    // Provisional maximum of half the file length in bytes. A "// Size" header
                    // replaces it with Extent + 1 once that header is read.
                    progressBar_spi.Maximum = (int)(fileStream.Length / 2);
                    progressBar_spi.Minimum = 0;
                    progressBar_spi.Step = MAX_SPI_WRITE;


                    using (System.IO.StreamReader reader = new System.IO.StreamReader(fileStream))
                    {
                        string line = string.Empty;
                        // Peek returns -1 at the end of the stream, so the loop handles every
                        // line, including the last one when it has no trailing newline.
                        while (reader.Peek() >= 0)
                        {
                            // Trimming lets the header tests and the EndsWith/Substring offsets
                            // work on the text without surrounding whitespace.
                            line = reader.ReadLine().Trim();
                            if (line.StartsWith("//"))
                            {
                                // The last two characters of a header set MAX_SPI_WRITE to one
                                // more than their hex value: 03 gives 4, 07 gives 8, 0F gives 16,
                                // 1F gives 32, 3F gives 64. Any other ending leaves it unchanged.
                                // These tests run on every header, so a CRC or Size line with one
                                // of these endings also sets it.
                                if (line.EndsWith("03"))
                                {
                                    MAX_SPI_WRITE = 4;
                                }
                                else if (line.EndsWith("07"))
                                {
                                    MAX_SPI_WRITE = 8;
                                }
                                else if (line.EndsWith("0F"))
                                {
                                    MAX_SPI_WRITE = 16;
                                }
                                else if (line.EndsWith("1F"))
                                {
                                    MAX_SPI_WRITE = 32;
                                }
                                else if (line.EndsWith("3F"))
                                {
                                    MAX_SPI_WRITE = 64;
                                }

                                if (line.StartsWith("// CRC"))
                                {
                                    // The CRC is the last four characters read as hex. For "// CRC
                                    // 1A2B" file_crc[0] becomes 0x1A2B. The parse goes through
                                    // uint and is then cast to ushort.
                                    string CRC = line.Substring(line.Length - 4, 4);

                                    file_crc[0] = (ushort)Convert.ToUInt32(CRC, 16);
                                }
                                if (line.StartsWith("// Size"))
                                {
                                    try
                                    {
                                        // First tries the last six characters as hex, so "// Size
                                        // 01F000" gives 0x1F000, which is 126976. If that tail
                                        // does not convert, the catch reads only the last five
                                        // characters.
                                        Extent = Convert.ToInt32(line.Substring(line.Length - 6, 6), 16);
                                    }
                                    catch
                                    {
                                        Extent = Convert.ToInt32(line.Substring(line.Length - 5, 5), 16);
                                    }
                                    // The bar's maximum becomes the declared byte count plus one,
                                    // and each data line then advances it by its own byte count.
                                    progressBar_spi.Maximum = Extent + 1;
                                }
                            }
                            else if (line.Length > 0)
                            {
                                // Blank lines are skipped.
                                // On a data line, the first space-separated token is the hex start
                                // address and every later token is one hex data byte. For "100 AA
                                // BB CC", addr is 0x100, the bytes are 0xAA, 0xBB, 0xCC and num
                                // ends at 4.
                                byte num = 0;
                                foreach (string tmpstr in line.Split(' '))
                                {
                                    if (num < 1)
                                    {
                                        addr = Convert.ToUInt32(tmpstr, 16);
                                        num++;
                                    }
                                    else
                                    {
                                        val[num - 1] = Convert.ToByte(tmpstr, 16);
                                        num++;
                                    }
                                }
                                // The step equals the number of data bytes on this line, so the
                                // bar counts bytes written against the Size-based maximum. For
                                // "100 AA BB CC" the step is 3.
                                progressBar_spi.Step = num - 1;
                                // Write receives the line's start address, the buffer and the byte
                                // count, and a non-zero result counts as failure. On failure the
                                // button turns red, progress resets, sharing is restored, and the
                                // handler returns before verification.
                                if (SPIFlash.Flash.Write(addr, val, (byte)(num - 1)) != 0)
                                {
                                    button_spi_write.BackColor = System.Drawing.Color.Red;
                                    button_spi_write.Refresh();
                                    progressBar_spi.Value = 0;
                                    if (reenable)
                                    {
                                        CamIf.Camif.CloseDongle();
                                        CamIf.Camif.DongleShare = true;
                                    }
                                    return;
                                }
                                // Advances the bar only after a successful write.
                                progressBar_spi.PerformStep();
                            }
                            // Runs after every line, blank and header lines included, so the form
                            // repaints the progress bar while this loop holds the UI thread.
                            Application.DoEvents();
                        }
                    }
                }
                else
                {
                    // Cancelled: nothing was written, so there is nothing to verify.
                    button_spi_write.BackColor = System.Drawing.Color.Transparent;
                    // Refresh makes the colour change show at once, since the handler keeps the UI
                    // thread until it returns.
                    button_spi_write.Refresh();
                    if (reenable)
                    {
                        CamIf.Camif.CloseDongle();
                        CamIf.Camif.DongleShare = true;
                    }
                    return;
                }
            }

            /* CRC */

            button_spi_write.Text = "Verify SPI FLASH";
            // The text becomes "Verify SPI FLASH" here, and only the success path below sets it
            // back to "Write SPI FLASH".
            button_spi_write.Refresh();
            button_spi_write.BackColor = System.Drawing.Color.Yellow;
            button_spi_write.Refresh();

            // The CRC is computed over the flash from address 0 up to Extent - 1, which is the
            // span the "// Size" header declared. Without that header Extent stays 0 and there is
            // no span to check. Either that or a non-zero return means the CRC could not be
            // obtained, which is reported separately from a mismatch.
            if (Extent == 0 || SPIFlash.Flash.CRC(0, (uint)(Extent - 1), flash_crc) != 0)
            {
                progressBar_spi.Value = 0;
                progressBar_spi.Refresh();
                button_spi_write.BackColor = System.Drawing.Color.Red;
                button_spi_write.Refresh();
                // The erase button turns red only here, when the CRC could not be obtained, and
                // not on a mismatch.
                button_spi_erase.BackColor = System.Drawing.Color.Red;
                button_spi_erase.Refresh();
                MessageBox.Show("CRC: FAILED \n", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                if (reenable)
                {
                    CamIf.Camif.CloseDongle();
                    CamIf.Camif.DongleShare = true;
                }
                return;
            }
            // Compares the 16-bit header CRC with the flash's result. Without a "// CRC" header
            // file_crc[0] stays 0, so a non-zero flash CRC reports a failed verify.
            if (file_crc[0] != flash_crc[0])
            {
                progressBar_spi.Value = 0;
                progressBar_spi.Refresh();
                button_spi_write.BackColor = System.Drawing.Color.Red;
                button_spi_write.Refresh();
                MessageBox.Show("Verify: FAILED \n", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                if (reenable)
                {
                    CamIf.Camif.CloseDongle();
                    CamIf.Camif.DongleShare = true;
                }
                return;
            }
            // Success path: progress is cleared and the button shows green before returning to its
            // idle look.
            progressBar_spi.Value = 0;
            progressBar_spi.Refresh();

            button_spi_write.Text = "Write SPI FLASH";
            button_spi_write.Refresh();
            button_spi_write.BackColor = System.Drawing.Color.Green;
            button_spi_write.Refresh();

            // Blocks the UI thread for one second so the green colour stays visible before it is
            // set back to transparent.
            System.Threading.Thread.Sleep(1000);
            button_spi_write.BackColor = System.Drawing.Color.Transparent;
            button_spi_write.Refresh();
            // Restores dongle sharing on the success path too, the same way as on each failure
            // exit.
            if (reenable)
            {
                CamIf.Camif.CloseDongle();
                CamIf.Camif.DongleShare = true;
            }
            return;
        }

        private void trackBar_AWB_hyst_Scroll(object sender, System.EventArgs e)
        {
            // Each track bar handler writes the bar's current value as one byte; the bar's range
            // decides which values can be sent.
            WriteReg(Camreg.REG_AWB_HYST, (byte)trackBar_AWB_hyst.Value);

        }

        private void trackBar_awb_rg_rat_Scroll(object sender, System.EventArgs e)
        {
            WriteReg(Camreg.REG_AWB_RG_RAT, (byte)trackBar_awb_rg_rat.Value);
        }

        private void trackBar_awb_bg_rat_Scroll(object sender, System.EventArgs e)
        {
            WriteReg(Camreg.REG_AWB_BG_RAT, (byte)trackBar_awb_bg_rat.Value);

        }

        private void trackBar_AWB_GG_Scroll(object sender, System.EventArgs e)
        {
            // The 16-bit green gain goes out as a low byte and a high byte. For 0x0123,
            // REG_AWB_GG_L gets 0x23 and REG_AWB_GG_H gets 0x01. The text box then echoes the full
            // value as four hex digits.
            WriteReg(Camreg.REG_AWB_GG_L, (byte)(trackBar_AWB_GG.Value & 0xFF));
            WriteReg(Camreg.REG_AWB_GG_H, (byte)(trackBar_AWB_GG.Value >> 8));
            textBox_readback_GG.Text = string.Format("0x{0:X4}", trackBar_AWB_GG.Value);
        }

        private void checkBox_CC_en_CheckedChanged(object sender, System.EventArgs e)
        {
            if (BoxFlag == true)
            {
                // When enabled, the value written is the selected matrix index plus one, so index
                // 2 writes 3. With no selection it writes 1, and 0 disables. CC_en_check runs
                // after the register write.
                if (checkBox_CC_en.Checked == true)
                {
                    if (comboBox_ccm_select.SelectedIndex > -1)
                        WriteReg(Camreg.REG_CC_EN, (byte)(comboBox_ccm_select.SelectedIndex + 1));
                    else
                        WriteReg(Camreg.REG_CC_EN, 0x01);
                }
                else
                {
                    WriteReg(Camreg.REG_CC_EN, 0x00);
                }
                CC_en_check(checkBox_CC_en);
            }
        }

        private void checkBox_DC_en_CheckedChanged(object sender, System.EventArgs e)
        {
            if (BoxFlag == true)
            {
                // DC_check runs before the register write, not after it as CC_en_check does in the
                // colour correction handler.
                DC_check(checkBox_DC_en);

                if (checkBox_DC_en.Checked == true)
                {
                    WriteReg(Camreg.REG_DC_EN, 0x01);
                }
                else
                {
                    WriteReg(Camreg.REG_DC_EN, 0x00);
                }
            }
        }

        private void trackBar_DC_lvl_Scroll(object sender, System.EventArgs e)
        {
            WriteReg(Camreg.REG_DC_LVL, (byte)trackBar_DC_lvl.Value);
        }

        private void checkBox_AWB_win_CheckedChanged(object sender, System.EventArgs e)
        {
            if (BoxFlag == true)
            {
                if (checkBox_AWB_win.Checked == true)
                {
                    // Writes 1 or 0 to REG_AWB_WIN_SH to follow the check box.
                    WriteReg(Camreg.REG_AWB_WIN_SH, 0x01);
                }
                else
                {
                    WriteReg(Camreg.REG_AWB_WIN_SH, 0x00);
                }
            }
        }

        private void trackBar_AWB_winX_Scroll(object sender, System.EventArgs e)
        {
            WriteReg(Camreg.REG_AWB_X, (byte)trackBar_AWB_winX.Value);
        }

        private void trackBar_AWB_winY_Scroll(object sender, System.EventArgs e)
        {
            WriteReg(Camreg.REG_AWB_Y, (byte)trackBar_AWB_winY.Value);
        }

        private void trackBar_AWB_xsize_Scroll(object sender, System.EventArgs e)
        {
            WriteReg(Camreg.REG_AWB_XSIZE, (byte)trackBar_AWB_xsize.Value);
        }

        private void trackBar_AWB_ysize_Scroll(object sender, System.EventArgs e)
        {
            WriteReg(Camreg.REG_AWB_YSIZE, (byte)trackBar_AWB_ysize.Value);
        }

        private void comboBox_LSC_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (BoxFlag == true)
            {
                // Index 0 writes 0 and index 1 writes 1. Any other index writes 2, including -1
                // when nothing is selected.
                LSC_check(comboBox_LSC);

                if (comboBox_LSC.SelectedIndex == 0)
                    WriteReg(Camreg.REG_LSC_EN, 0x00);
                else if (comboBox_LSC.SelectedIndex == 1)
                    WriteReg(Camreg.REG_LSC_EN, 0x01);
                else
                    WriteReg(Camreg.REG_LSC_EN, 0x02);
            }
        }

        private void trackBar_LSC_sc_Scroll(object sender, System.EventArgs e)
        {
            WriteReg(Camreg.REG_LSC_SC, (byte)trackBar_LSC_sc.Value);
        }

        private void trackBar_LSC_X_Scroll(object sender, System.EventArgs e)
        {
            WriteReg(Camreg.REG_LSC_X, (byte)trackBar_LSC_X.Value);
        }

        private void trackBar_LSC_Y_Scroll(object sender, System.EventArgs e)
        {
            WriteReg(Camreg.REG_LSC_Y, (byte)trackBar_LSC_Y.Value);
        }

        private void trackBar_LSC_RG_Scroll(object sender, System.EventArgs e)
        {
            WriteReg(Camreg.REG_LSC_RG, (byte)trackBar_LSC_RG.Value);
        }

        private void trackBar_LSC_GG1_Scroll(object sender, System.EventArgs e)
        {
            WriteReg(Camreg.REG_LSC_GG1, (byte)trackBar_LSC_GG1.Value);
        }

        private void trackBar_LSC_GG2_Scroll(object sender, System.EventArgs e)
        {
            WriteReg(Camreg.REG_LSC_GG2, (byte)trackBar_LSC_GG2.Value);
        }

        private void trackBar_LSC_BG_Scroll(object sender, System.EventArgs e)
        {
            WriteReg(Camreg.REG_LSC_BG, (byte)trackBar_LSC_BG.Value);
        }

        private void trackBar_TP_R_Scroll(object sender, System.EventArgs e)
        {
            WriteReg(Camreg.REG_TP_R, (byte)(trackBar_TP_R.Value & 0xFF));
            // Each test-pattern colour is 10 bits. The low 8 bits go to the colour's own register,
            // and bits 9:8 go into the shared REG_TP_RGB. Red uses bits 7:6 (0x300 >> 2 = 0xC0),
            // and the 0x3F mask keeps the other three colours. For 0x2A5, REG_TP_R gets 0xA5 and
            // bits 7:6 get 0b10.
            WriteReg(Camreg.REG_TP_RGB, (byte)(((trackBar_TP_R.Value & 0x300) >> 2) | ReadReg(Camreg.REG_TP_RGB) & 0x3f));
        }

        private void trackBar_TP_G1_Scroll(object sender, System.EventArgs e)
        {
            WriteReg(Camreg.REG_TP_G1, (byte)(trackBar_TP_G1.Value & 0xFF));
            // Green 1 puts its bits 9:8 into bits 5:4 (0x300 >> 4 = 0x30), and the 0xCF mask keeps
            // the rest of REG_TP_RGB.
            WriteReg(Camreg.REG_TP_RGB, (byte)(((trackBar_TP_G1.Value & 0x300) >> 4) | ReadReg(Camreg.REG_TP_RGB) & 0xcf));
        }

        private void trackBar_TP_G2_Scroll(object sender, System.EventArgs e)
        {
            WriteReg(Camreg.REG_TP_G2, (byte)(trackBar_TP_G2.Value & 0xFF));
            // Green 2 puts its bits 9:8 into bits 3:2 (0x300 >> 6 = 0x0C), and the 0xF3 mask keeps
            // the rest.
            WriteReg(Camreg.REG_TP_RGB, (byte)(((trackBar_TP_G2.Value & 0x300) >> 6) | ReadReg(Camreg.REG_TP_RGB) & 0xf3));
        }

        private void trackBar_TP_B_Scroll(object sender, System.EventArgs e)
        {
            WriteReg(Camreg.REG_TP_B, (byte)(trackBar_TP_B.Value & 0xFF));
            // Blue puts its bits 9:8 into bits 1:0 (0x300 >> 8 = 0x03), and the 0xFC mask keeps
            // the rest.
            WriteReg(Camreg.REG_TP_RGB, (byte)(((trackBar_TP_B.Value & 0x300) >> 8) | ReadReg(Camreg.REG_TP_RGB) & 0xfc));
        }

        private void button_TP_up_Click(object sender, System.EventArgs e)
        {
            // Reads the text as hex, adds one, and updates the box only while the result is at
            // most 0x1D. The value is shown with the "0x" prefix and two digits, and no register
            // is written here.
            int tpi = Convert.ToInt32(textBox_testpattern.Text, 16) + 1;

            if (tpi <= 0x1d)
                textBox_testpattern.Text = string.Format("0x{0:X2}", tpi); ;
        }

        private void button_TP_down_Click(object sender, System.EventArgs e)
        {
            // Reads the text as hex and subtracts one. The box is updated only if the result is
            // not negative, so the value stops at 0x00.
            int tpi = Convert.ToInt32(textBox_testpattern.Text, 16) - 1;

            if (tpi >= 0)
                textBox_testpattern.Text = string.Format("0x{0:X2}", tpi);
        }

        private void comboBox_zoom_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (BoxFlag == true)
            {
                // Register 0x45 is shared with the aspect ratio setting. Zoom keeps the ratio in
                // bits 7:6 of the current value and ORs in the zoom index below it.
                WriteReg(Camreg.REG_ZOOM, (byte)(ReadReg(Camreg.REG_ZOOM) & 0xc0 | comboBox_zoom.SelectedIndex));
            }
        }

        private void comboBox_xpan_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (BoxFlag == true)
            {
                // The selected index is written unchanged as the pan value.
                WriteReg(Camreg.REG_XPAN, (byte)(comboBox_xpan.SelectedIndex));
            }
        }

        private void comboBox_ypan_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (BoxFlag == true)
            {
                WriteReg(Camreg.REG_YPAN, (byte)(comboBox_ypan.SelectedIndex));
            }
        }

        private void trackBar_BLF_Scroll(object sender, System.EventArgs e)
        {
            WriteReg(Camreg.REG_NOISE_BLF, (byte)trackBar_BLF.Value);
        }

        private void trackBar_NF_Scroll(object sender, System.EventArgs e)
        {
            WriteReg(Camreg.REG_NOISE_NF, (byte)trackBar_NF.Value);
        }


        private void trackBar_DPC_Scroll(object sender, System.EventArgs e)
        {
            WriteReg(Camreg.REG_NOISE_DPC, (byte)trackBar_DPC.Value);
        }

        private void comboBox_AR_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (BoxFlag == true)
            {
                if (comboBox_AR.SelectedIndex == 0)
                {
                    // Keeps bits 2:0, which hold the zoom index, and writes 0x00, 0x40 or 0x80
                    // into bits 7:6. Any index other than 0 or 1, including -1, selects 0x80. This
                    // mask also clears bits 5:3, which the zoom handler's 0xC0 mask clears as
                    // well.
                    WriteReg(Camreg.REG_ZOOM, (byte)(ReadReg(Camreg.REG_ZOOM) & 0x07));
                }
                else if (comboBox_AR.SelectedIndex == 1)
                {
                    WriteReg(Camreg.REG_ZOOM, (byte)(ReadReg(Camreg.REG_ZOOM) & 0x07 | 0x40));
                }
                else
                {
                    WriteReg(Camreg.REG_ZOOM, (byte)(ReadReg(Camreg.REG_ZOOM) & 0x07 | 0x80));
                }
            }
        }

        private void button_get_CCM_Click(object sender, System.EventArgs e)
        {
            // Zero is written to all six gain readout registers first, and the gains are read back
            // only after that.
            WriteReg(Camreg.REG_GET_AWB_RG_H, 0x00);
            WriteReg(Camreg.REG_GET_AWB_RG_L, 0x00);
            WriteReg(Camreg.REG_GET_AWB_GG_H, 0x00);
            WriteReg(Camreg.REG_GET_AWB_GG_L, 0x00);
            WriteReg(Camreg.REG_GET_AWB_BG_H, 0x00);
            WriteReg(Camreg.REG_GET_AWB_BG_L, 0x00);

            // Each gain is rebuilt from its register pair as high byte shifted left by 8, ORed
            // with the low byte. High 0x01 and low 0x80 give 0x0180.
            textBox_set_rgain.Text = string.Format("0x{0:X4}", (ReadReg(Camreg.REG_GET_AWB_RG_H) << 8) | ReadReg(Camreg.REG_GET_AWB_RG_L));
            textBox_set_ggain.Text = string.Format("0x{0:X4}", (ReadReg(Camreg.REG_GET_AWB_GG_H) << 8) | ReadReg(Camreg.REG_GET_AWB_GG_L));
            textBox_set_bgain.Text = string.Format("0x{0:X4}", (ReadReg(Camreg.REG_GET_AWB_BG_H) << 8) | ReadReg(Camreg.REG_GET_AWB_BG_L));

            // The nine matrix entries M11 to M33 are read row by row into the r, g and b text
            // boxes as two-digit hex.
            textBox_set_rr.Text = string.Format("0x{0:X2}", ReadReg(Camreg.REG_CCR_M11));
            textBox_set_rg.Text = string.Format("0x{0:X2}", ReadReg(Camreg.REG_CCR_M12));
            textBox_set_rb.Text = string.Format("0x{0:X2}", ReadReg(Camreg.REG_CCR_M13));
            textBox_set_gr.Text = string.Format("0x{0:X2}", ReadReg(Camreg.REG_CCR_M21));
            textBox_set_gg.Text = string.Format("0x{0:X2}", ReadReg(Camreg.REG_CCR_M22));
            textBox_set_gb.Text = string.Format("0x{0:X2}", ReadReg(Camreg.REG_CCR_M23));
            textBox_set_br.Text = string.Format("0x{0:X2}", ReadReg(Camreg.REG_CCR_M31));
            textBox_set_bg.Text = string.Format("0x{0:X2}", ReadReg(Camreg.REG_CCR_M32));
            textBox_set_bb.Text = string.Format("0x{0:X2}", ReadReg(Camreg.REG_CCR_M33));
        }

        private void checkBox_OSD_L0_CheckedChanged(object sender, System.EventArgs e)
        {
            if (BoxFlag == true)
            {
                // OSD0_check runs before the register write. Each layer owns one enable bit: layer
                // 0 uses 0x01, and clearing it uses the mask 0xFE. The read-modify-write keeps the
                // other layers' bits.
                OSD0_check(checkBox_OSD_L0);

                if (checkBox_OSD_L0.Checked == true)
                {
                    WriteReg(Camreg.REG_OSD_EN, (byte)(ReadReg(Camreg.REG_OSD_EN) | 0x01));
                }
                else
                {
                    WriteReg(Camreg.REG_OSD_EN, (byte)(ReadReg(Camreg.REG_OSD_EN) & 0xfe));
                }
            }
        }

        private void trackBar_OSD_L0_tr_Scroll(object sender, System.EventArgs e)
        {
            WriteReg(Camreg.REG_OSD0_tr, (byte)trackBar_OSD_L0_tr.Value);
        }

        private void checkBox_OSD_L1_CheckedChanged(object sender, System.EventArgs e)
        {
            if (BoxFlag == true)
            {
                OSD1_check(checkBox_OSD_L1);

                if (checkBox_OSD_L1.Checked == true)
                {
                    // Layer 1 uses bit 0x02 and clears it with mask 0xFD.
                    WriteReg(Camreg.REG_OSD_EN, (byte)(ReadReg(Camreg.REG_OSD_EN) | 0x02));
                }
                else
                {
                    WriteReg(Camreg.REG_OSD_EN, (byte)(ReadReg(Camreg.REG_OSD_EN) & 0xfd));
                }
            }
        }

        private void checkBox_OSD_L2_CheckedChanged(object sender, System.EventArgs e)
        {
            if (BoxFlag == true)
            {
                OSD2_check(checkBox_OSD_L2);

                if (checkBox_OSD_L2.Checked == true)
                {
                    // Layer 2 uses bit 0x04 and clears it with mask 0xFB.
                    WriteReg(Camreg.REG_OSD_EN, (byte)(ReadReg(Camreg.REG_OSD_EN) | 0x04));
                }
                else
                {
                    WriteReg(Camreg.REG_OSD_EN, (byte)(ReadReg(Camreg.REG_OSD_EN) & 0xfb));
                }
            }
        }

        private void checkBox_OSD_L3_CheckedChanged(object sender, System.EventArgs e)
        {
            if (BoxFlag == true)
            {
                OSD3_check(checkBox_OSD_L3);

                if (checkBox_OSD_L3.Checked == true)
                {
                    // Layer 3 uses bit 0x08 and clears it with mask 0xF7.
                    WriteReg(Camreg.REG_OSD_EN, (byte)(ReadReg(Camreg.REG_OSD_EN) | 0x08));
                }
                else
                {
                    WriteReg(Camreg.REG_OSD_EN, (byte)(ReadReg(Camreg.REG_OSD_EN) & 0xf7));
                }
            }
        }

        private void trackBar_OSD_L1_tr_Scroll(object sender, System.EventArgs e)
        {
            WriteReg(Camreg.REG_OSD1_tr, (byte)trackBar_OSD_L1_tr.Value);
        }

        private void trackBar_OSD_L2_tr_Scroll(object sender, System.EventArgs e)
        {
            WriteReg(Camreg.REG_OSD2_tr, (byte)trackBar_OSD_L2_tr.Value);
        }

        private void trackBar_OSD_L3_tr_Scroll(object sender, System.EventArgs e)
        {
            WriteReg(Camreg.REG_OSD3_tr, (byte)trackBar_OSD_L3_tr.Value);
        }

        private void button_OSD_L0_set_Click(object sender, System.EventArgs e)
        {
            uint addr = 0;
            try
            {
                // The trimmed text is first parsed as decimal. If that fails, Convert reads it as
                // hex, which also accepts a "0x" prefix. So "0x1A" gives 26, but "10" gives
                // decimal 10, not 0x10.
                if (!uint.TryParse(textBox_OSD_L0.Text.Trim(), out addr))
                    addr = (uint)Convert.ToInt32(textBox_OSD_L0.Text, 16);

                // Values above 255 get their own message. A hex string that wraps negative, such
                // as "FFFFFFFF", becomes a large uint after the cast and is rejected here too.
                if (addr > 0xff)
                {
                    MessageBox.Show("Wrong value\nYou entered: " + textBox_OSD_L0.Text + " \n\nUse values 0 ~ 255 ", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                WriteReg(Camreg.REG_OSD0, (byte)addr);
            }
            catch
            {
                // Any parse exception lands here, so text that is neither decimal nor hex shows
                // this message and nothing is written.
                MessageBox.Show("Wrong Address\nYou entered: " + textBox_OSD_L0.Text + " \n\nUse from 0x00 ~ 0xFF byte format", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void button_OSD_L1_set_Click(object sender, System.EventArgs e)
        {
            uint addr = 0;
            try
            {
                // Parses the same way as the layer 0 handler: decimal first, hex as the fallback.
                if (!uint.TryParse(textBox_OSD_L1.Text.Trim(), out addr))
                    addr = (uint)Convert.ToInt32(textBox_OSD_L1.Text, 16);

                if (addr > 0xff)
                {
                    MessageBox.Show("Wrong value\nYou entered: " + textBox_OSD_L1.Text + " \n\nUse values 0 ~ 255 ", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                WriteReg(Camreg.REG_OSD1, (byte)addr);

            }
            catch
            {
                MessageBox.Show("Wrong Address\nYou entered: " + textBox_OSD_L1.Text + " \n\nUse from 0x00 ~ 0xFF byte format", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void button_OSD_L2_set_Click(object sender, System.EventArgs e)
        {
            uint addr = 0;
            try
            {
                // Decimal first, then hex. Values above 0xFF are rejected before the write.
                if (!uint.TryParse(textBox_OSD_L2.Text.Trim(), out addr))
                    addr = (uint)Convert.ToInt32(textBox_OSD_L2.Text, 16);


                if (addr > 0xff)
                {
                    MessageBox.Show("Wrong value\nYou entered: " + textBox_OSD_L2.Text + " \n\nUse values 0 ~ 255 ", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                WriteReg(Camreg.REG_OSD2, (byte)addr);
            }
            catch
            {
                MessageBox.Show("Wrong Address\nYou entered: " + textBox_OSD_L2.Text + " \n\nUse from 0x00 ~ 0xFF byte format", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);

            }
        }

        private void button_OSD_L3_set_Click(object sender, System.EventArgs e)
        {
            uint addr = 0;
            try
            {
                // Decimal first, then hex. Values above 0xFF are rejected before the write.
                if (!uint.TryParse(textBox_OSD_L3.Text.Trim(), out addr))
                    addr = (uint)Convert.ToInt32(textBox_OSD_L3.Text, 16);


                if (addr > 0xff)
                {
                    MessageBox.Show("Wrong value\nYou entered: " + textBox_OSD_L3.Text + " \n\nUse values 0 ~ 255 ", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                WriteReg(Camreg.REG_OSD3, (byte)addr);
            }
            catch
            {
                MessageBox.Show("Wrong Address\nYou entered: " + textBox_OSD_L3.Text + " \n\nUse from 0x00 ~ 0xFF byte format", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void button_OSD_L0_up_Click(object sender, System.EventArgs e)
        {
            // Steps the layer's text box in hex within 0x00 to 0x1D, like the test-pattern
            // buttons. The "0x" format it writes is read back as hex by the set button.
            int tpi = Convert.ToInt32(textBox_OSD_L0.Text, 16) + 1;

            if (tpi <= 0x1d)
                textBox_OSD_L0.Text = string.Format("0x{0:X2}", tpi); ;
        }

        private void button_OSD_L0_down_Click(object sender, System.EventArgs e)
        {
            int tpi = Convert.ToInt32(textBox_OSD_L0.Text, 16) - 1;

            if (tpi >= 0)
                textBox_OSD_L0.Text = string.Format("0x{0:X2}", tpi);
        }

        private void button_OSD_L1_up_Click(object sender, System.EventArgs e)
        {
            // Same stepping as the other OSD up buttons, with 0x1D as the upper bound.
            int tpi = Convert.ToInt32(textBox_OSD_L1.Text, 16) + 1;

            if (tpi <= 0x1d)
                textBox_OSD_L1.Text = string.Format("0x{0:X2}", tpi); ;
        }

        private void button_OSD_L1_down_Click(object sender, System.EventArgs e)
        {
            int tpi = Convert.ToInt32(textBox_OSD_L1.Text, 16) - 1;

            if (tpi >= 0)
                textBox_OSD_L1.Text = string.Format("0x{0:X2}", tpi);
        }

        private void button_OSD_L2_up_Click(object sender, System.EventArgs e)
        {
            // Same stepping as the other OSD up buttons, with 0x1D as the upper bound.
            int tpi = Convert.ToInt32(textBox_OSD_L2.Text, 16) + 1;

            if (tpi <= 0x1d)
                textBox_OSD_L2.Text = string.Format("0x{0:X2}", tpi); ;
        }

        private void button_OSD_L2_down_Click(object sender, System.EventArgs e)
        {
            int tpi = Convert.ToInt32(textBox_OSD_L2.Text, 16) - 1;

            if (tpi >= 0)
                textBox_OSD_L2.Text = string.Format("0x{0:X2}", tpi);
        }

        private void button_OSD_L3_up_Click(object sender, System.EventArgs e)
        {
            // Same stepping as the other OSD up buttons, with 0x1D as the upper bound.
            int tpi = Convert.ToInt32(textBox_OSD_L3.Text, 16) + 1;

            if (tpi <= 0x1d)
                textBox_OSD_L3.Text = string.Format("0x{0:X2}", tpi); ;
        }

        private void button_OSD_L3_down_Click(object sender, System.EventArgs e)
        {
            int tpi = Convert.ToInt32(textBox_OSD_L3.Text, 16) - 1;

            if (tpi >= 0)
                textBox_OSD_L3.Text = string.Format("0x{0:X2}", tpi);
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Designer components are released only on an explicit dispose; the base call still
            // runs in both cases.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}

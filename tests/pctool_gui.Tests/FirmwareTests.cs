/*
 * Drives the firmware buttons against Camif and the Flash reader. The microcontroller path goes
 * through bootloader start, erase, image programming with its CRC check, and reboot; each step
 * turns its button green, and reboot clears them. On the SPI flash path every action is refused
 * until Upgrader mode. After that it writes image files whose CRC and size header are checked,
 * dumps flash to a file and erases it. Image files are built in the temporary folder from hex
 * rows, with checksums computed by Crc16.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CamIf;
using SPIFlash;
using Xunit;

namespace pctool_gui.Tests
{
    public class FirmwareTests : Gui
    {
        [Fact]
        public void Microcontroller_IsErasedProgrammedCheckedAndRebooted()
        {
            Assert.Empty(Answering(() => Click("button_start_bootloader")));
            Assert.Equal(Color.Green, Get<Button>("button_start_bootloader").BackColor);
            Click("button_flash_erase");
            Assert.Equal(Color.Green, Get<Button>("button_flash_erase").BackColor);

            byte[] data = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();
            // The expected checksum covers the 16 data bytes followed by 0xff bytes up to a length
            // of 0xf3f0; the crc ^ 1 case below shows the tool really checks it.
            ushort crc = Crc16(data.Concat(Enumerable.Repeat((byte)0xff, 0xf3f0 - 16)));
            // Each row is an address and hex bytes; the checksum row at F3F0 stores the low byte
            // first, so a checksum of 0x1234 is written as "F3F0 34 12".
            string Image(string name, int checksum) => TempFile(name, "// test image", "[BLOCKSIZE 16]", "[TOTALSIZE 18]", "",
                "0000 " + Hex(data), string.Format("F3F0 {0:X2} {1:X2}", checksum & 0xff, checksum >> 8));

            Assert.Empty(Answering(() => Click("button_microcontroller"), Image("mcu_good.img", crc)));
            Assert.Equal(Color.Green, Get<Button>("button_microcontroller").BackColor);
            Assert.Contains("CRC check failed", Assert.Single(Answering(() => Click("button_microcontroller"), Image("mcu_bad.img", crc ^ 1), "OK")));

            Click("button_reboot");
            foreach (string button in new[] { "button_start_bootloader", "button_flash_erase", "button_microcontroller", "button_reboot" })
                Assert.Equal(Color.Transparent, Get<Button>(button).BackColor);
        }

        [Fact]
        public void SpiFlash_IsRefusedOutsideUpgraderMode_ThenWrittenVerifiedReadAndErased()
        {
            Assert.Single(Answering(() => Click("button_reboot_camera")));
            var chunk = new byte[16];
            // Read gives -1 after the camera reboot, while the camera is out of Upgrader mode.
            Assert.Equal(-1, Flash.Read(0, chunk, 16));
            foreach (string button in new[] { "button_spi_write", "button_spi_read", "button_spi_erase" })
                Assert.Contains("not in Upgrader state", Assert.Single(Answering(() => Click(button))));

            Click("button_upgrader_mode");
            byte[] data = Enumerable.Range(0, 64).Select(i => (byte)(0xc0 ^ i)).ToArray();
            // The first line carries the CRC as four hex digits, then any header lines, then four
            // rows of 16 bytes, each led by a six-digit address from 000000 to 000030.
            string Image(string name, int checksum, params string[] header) => TempFile(name, new[] { string.Format("// CRC {0:X4}", checksum) }.Concat(header)
                .Concat(Enumerable.Range(0, 4).Select(row => string.Format("{0:X6} ", row * 16) + Hex(data.Skip(row * 16).Take(16)))).ToArray());
            ushort crc = Crc16(data);

            Assert.Empty(Answering(() => Click("button_spi_write"), Image("spi_good.img", crc, "// Size 000040")));
            Assert.Equal("Write SPI FLASH", Get<Button>("button_spi_write").Text);
            // Reading back at 0x30 checks that the last row landed at its own address.
            Assert.Equal(0, Flash.Read(0x30, chunk, 16));
            Assert.Equal(data.Skip(0x30), chunk);

            Type("textBox_spi_read_size", "");
            Assert.Equal("Enter the Size for Reading\n", Assert.Single(Answering(() => Click("button_spi_read"))));
            // A size of 1 yields 1024 / 16 = 64 data rows, and the dump writes five-digit
            // addresses, as in the 00010 row.
            Type("textBox_spi_read_size", "1");
            string dump = TempFile("spi_out.img");
            Assert.Empty(Answering(() => Click("button_spi_read"), dump));
            string[] lines = File.ReadAllLines(dump);
            Assert.Equal(1024 / 16, lines.Count(l => !l.StartsWith("//")));
            Assert.Contains("00010 " + Hex(data.Skip(16).Take(16)), lines);

            Assert.Empty(Answering(() => Click("button_spi_erase")));
            Assert.Equal(Color.Green, Get<Button>("button_spi_erase").BackColor);
            Assert.Equal(0, Flash.Read(0x30, chunk, 16));
            Assert.All(chunk, b => Assert.Equal(0xff, b));

            // Cancelling the file dialog gives no message and leaves the button uncoloured.
            Assert.Empty(Answering(() => Click("button_spi_write"), "Cancel"));
            Assert.Equal(Color.Transparent, Get<Button>("button_spi_write").BackColor);
            // Without the Size header the write reports a CRC failure; with the size but a wrong
            // CRC it fails at verify instead.
            Assert.Equal("CRC: FAILED \n", Assert.Single(Answering(() => Click("button_spi_write"), Image("spi_no_size.img", crc))));
            Assert.Equal("Verify: FAILED \n", Assert.Single(Answering(() => Click("button_spi_write"), Image("spi_bad.img", crc ^ 1, "// Size 000040"))));

            Tick("checkBox_dongle_share", true);
            // With sharing on, a write from an image ending in a blank line succeeds without any
            // question and leaves sharing on.
            Assert.Empty(Answering(() => Click("button_spi_write"), Image("spi_blank_line.img", crc, "// Size 000040", "")));
            Assert.True(Camif.DongleShare);
            Tick("checkBox_dongle_share", false);
            Assert.Equal(0, Flash.Read(0x30, chunk, 16));
            Assert.Equal(data.Skip(0x30), chunk);
        }
    }
}

/*
 * Checks the maintenance buttons against values read straight from Camif. It covers the version
 * boxes and serial number, the three commands that reload registers from NVM pages 0, 1 and 2, and
 * camera reboot. It also checks that an NVM image written from a file comes back when read to a
 * file.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CamIf;
using Xunit;

namespace pctool_gui.Tests
{
    public class MaintenanceTests : Gui
    {
        [Fact]
        public void VersionsAndSerialNumber_AreShownAsTheCameraHoldsThem()
        {
            Click("button_read_version");
            // Each version shows as high register, a dot, then low register, in decimal: 255.254
            // for the microcontroller and 239.238 for the NVM.
            Assert.Equal(string.Format("{0}.{1}", Reg(255), Reg(254)), Get<TextBox>("textBox_mcu_version").Text);
            Assert.Equal(string.Format("{0}.{1}", Reg(239), Reg(238)), Get<TextBox>("textBox_nvm_version").Text);

            Click("button_read_serial");
            var serial = new byte[16];
            Assert.True(Camif.ReadBuf(1, new byte[] { 97, 0 }, 16, serial));
            // The serial box holds the 16 bytes from ReadBuf in reverse order, as one hex string
            // with no spaces.
            Assert.Equal(Hex(serial.Reverse()).Replace(" ", ""), Get<TextBox>("textBox_serial").Text);
        }

        [Fact]
        public void CameraCommands_ReloadTheRegistersFromTheNvmPageEachNames()
        {
            Click("button_upgrader_mode");
            Assert.Equal(1, Reg(250));
            Assert.Equal(130, Reg(235));

            // Offset 1 of each page feeds brightness (register 1), and each page gets a different
            // value so each command shows which page it reloaded from.
            SetNvm(0, 1, 0x61);
            SetNvm(1, 1, 0x62);
            SetNvm(2, 1, 0x63);
            Click("button_restore_user_registers");
            Assert.Equal(0x61, Get<TrackBar>("trackBar_brightness").Value);
            Click("button_restore_user_calibration");
            Assert.Equal(0x62, Get<TrackBar>("trackBar_brightness").Value);
            Click("button_use_factory_settings");
            Assert.Equal(0x63, Get<TrackBar>("trackBar_brightness").Value);
            var page0 = new byte[16];
            // After the factory command, page 0 also holds the page 2 value 0x63.
            Assert.True(Camif.ReadBuf(4, new byte[] { 81, 0, 0, 16 }, 16, page0));
            Assert.Equal(0x63, page0[1]);

            SetNvm(0, 1, 0x64);
            // Reboot reloads register 1 from page 0 (now 0x64) and clears register 250, which
            // Upgrader mode had set to 1.
            Assert.Equal("Rebooting done!", Assert.Single(Answering(() => Click("button_reboot_camera"))));
            Assert.Equal(0x64, Reg(1));
            Assert.Equal(0, Reg(250));
        }

        [Fact]
        public void Nvm_WrittenFromAFile_ComesBackWhenReadToAFile()
        {
            string[] rows = { "0310 00 11 22 33 44 55 66 77 88 99 AA BB CC DD EE FF", "03F0 FF EE DD CC BB AA 99 88 77 66 55 44 33 22 11 00" };
            string image = TempFile("nvm_in.img", new[] { "// NVM rows", "" }.Concat(rows).ToArray());
            string dump = TempFile("nvm_out.img");

            Assert.Equal("Writing NVM done!", Assert.Single(Answering(() => Click("button_nvm_write"), image, "OK")));
            Assert.Equal("Reading NVM done!", Assert.Single(Answering(() => Click("button_nvm_read"), dump, "OK")));

            string[] lines = File.ReadAllLines(dump);
            // The dump has 64 rows of 16 bytes, and the written rows come back with the same
            // address and spacing.
            Assert.Equal(4 * 16, lines.Count(l => !l.StartsWith("//")));
            Assert.Contains(rows[0], lines);
            Assert.Contains(rows[1], lines);
        }
    }
}

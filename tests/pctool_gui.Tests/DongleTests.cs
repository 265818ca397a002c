/*
 * Checks through Form1's controls how the Camif dongle flags affect register traffic. With sharing
 * on, register writes and reads still reach the camera. Dummy mode, set by hand or by a camera
 * that does not answer, keeps writes from the camera and makes reads give 0 until a connect finds
 * the camera again.
 */
using System.Windows.Forms;
using CamIf;
using Xunit;

namespace pctool_gui.Tests
{
    public class DongleTests : Gui
    {
        [Fact]
        public void SharedDongle_StillReachesTheCamera_AndDummyModeSkipsIt()
        {
            Tick("checkBox_dongle_share", true);
            Assert.True(Camif.DongleShare);
            Scroll("trackBar_brightness", 0x44);
            Assert.Equal(0x44, Reg(1));
            SetReg(2, 0x45);
            Click("button_connect");
            Assert.Equal(0x45, Get<TrackBar>("trackBar_contrast").Value);
            Assert.Contains("(shared)", Get<TextBox>("textBox_status").Text);
            // With sharing on, reading the NVM first asks whether to turn sharing off; answering
            // No, then the save path, then OK on the done message leaves DongleShare set.
            Assert.Equal(new[] { "Dongle sharing is enabled, Dow you want to temporary disable dongle sharing to speed up programming?", "Reading NVM done!" },
                Answering(() => Click("button_nvm_read"), "No", TempFile("nvm_shared.img"), "OK"));
            Assert.True(Camif.DongleShare);
            Tick("checkBox_dongle_share", false);
            Assert.False(Camif.DongleShare);

            Camif.DongleDummy = true;
            Scroll("trackBar_brightness", 0x10);
            // In dummy mode the 0x10 write never lands and the read gives 0; once dummy mode is
            // off, register 1 still holds the earlier 0x44.
            Assert.Equal(0, Reg(1));
            Camif.DongleDummy = false;
            Assert.Equal(0x44, Reg(1));
        }

        [Fact]
        public void CameraThatDoesNotAnswer_TurnsOnDummyMode_UntilConnectedAgain()
        {
            Camif.I2CAddress = 0x72;
            // With no camera at the address, the first register write fails with a message and
            // switches dummy mode on.
            Assert.StartsWith("Access to I2CDongel failed!", Assert.Single(Answering(() => Scroll("trackBar_hue", 0x12))));
            Assert.True(Camif.DongleDummy);

            Assert.Single(Answering(() => Click("button_connect")));
            Assert.Contains("I2C answers at: 0x70, camera at 0x72 does not answer", Get<TextBox>("textBox_status").Text);

            Camif.I2CAddress = 0x70;
            Click("button_connect");
            Assert.False(Camif.DongleDummy);
            Assert.Contains("camera at 0x70 answers", Get<TextBox>("textBox_status").Text);
        }
    }
}

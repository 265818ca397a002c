/*
 * Checks that each tuning control of Form1 maps onto its Camif register. Start and connect copy
 * registers into the controls, and each slider, combo box and checkbox writes its register.
 * Controls that share a register change only their own bits, and mode choices enable the controls
 * that apply. The matrix, password, test pattern and OSD boxes check their input before writing.
 * Registers are set and read directly through the Gui helpers, so each check compares the controls
 * with what the camera holds.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace pctool_gui.Tests
{
    public class TuningTests : Gui
    {
        [Fact]
        public void Start_ShowsTheCameraRegisters_AndConnectShowsThemAgain()
        {
            // Registers are set before Start so the new Form1 reads them as it opens.
            SetReg(0x01, 0x21);
            SetReg(0x04, 5);
            SetReg(0x03, 0x01);
            SetReg(0x10, 0x03);
            SetReg(0x23, 0x01);
            SetReg(0x24, 0x20);
            SetReg(0x2c, 2);
            SetReg(0x45, 0x43);
            SetReg(0x48, 0x0a);
            SetReg(0x5c, 0x05);
            Start();

            Assert.Equal(0x21, Get<TrackBar>("trackBar_brightness").Value);
            Assert.Equal(5, Get<ComboBox>("comboBox_gamma0").SelectedIndex);
            // Register 0x03 = 0x01 ticks mirror only; 0x10 = 0x03 gives AEX mode 1 plus fixed
            // shutter, one bit each.
            Assert.True(Get<CheckBox>("checkBox_mirror").Checked);
            Assert.False(Get<CheckBox>("checkBox_flip").Checked);
            Assert.Equal(1, Get<ComboBox>("comboBox_aex_mode").SelectedIndex);
            Assert.True(Get<CheckBox>("checkBox_FixedShutter").Checked);
            // The AWB R/G slider joins 0x23 as high byte and 0x24 as low byte: 0x01 and 0x20 give
            // 0x120, shown as "0x0120".
            Assert.Equal(0x120, Get<TrackBar>("trackBar_AWB_RG").Value);
            Assert.Equal("0x0120", Get<TextBox>("textBox_readback_RG").Text);
            Assert.True(Get<CheckBox>("checkBox_CC_en").Checked);
            // CC register 0x2c = 2 means correction on, with matrix index 2 - 1 = 1.
            Assert.Equal(1, Get<ComboBox>("comboBox_ccm_select").SelectedIndex);
            Assert.Equal(1, Get<ComboBox>("comboBox_AR").SelectedIndex);
            // 0x45 = 0x43 splits into aspect-ratio index 1 in the upper bits and zoom index 3 in
            // the low bits.
            Assert.Equal(3, Get<ComboBox>("comboBox_zoom").SelectedIndex);
            Assert.Equal("0x0A", Get<TextBox>("textBox_testpattern").Text);
            // OSD register 0x5c = 0x05 ticks layer 2 (bit 2) and leaves layer 1 (bit 1) clear.
            Assert.True(Get<CheckBox>("checkBox_OSD_L2").Checked);
            Assert.False(Get<CheckBox>("checkBox_OSD_L1").Checked);
            Assert.Contains("camera at 0x70 answers", Get<TextBox>("textBox_status").Text);

            SetReg(0x02, 0x42);
            Click("button_connect");
            Assert.Equal(0x42, Get<TrackBar>("trackBar_contrast").Value);
        }

        [Fact]
        public void EachSettingWritesTheRegisterItsHandlerNames()
        {
            var sliders = new (string, int)[]
            {
                ("brightness", 0x01), ("contrast", 0x02), ("gamma0_blackcorrection", 0x05), ("gamma1_blackcorrection", 0x07),
                ("saturation", 0x08), ("hue", 0x09), ("reference", 0x0a), ("aex_upspeed", 0x0b), ("aex_downspeed", 0x0c),
                ("aex_hysteresis", 0x0d), ("dig_gain_limit", 0x0e), ("ana_gain_limit", 0x0f), ("gain", 0x11),
                ("fine_shutter", 0x12), ("blc_weight", 0x16), ("blc_hor_pos", 0x17), ("blc_ver_pos", 0x18),
                ("blc_hor_size", 0x19), ("blc_ver_size", 0x1a), ("AWB_winX", 0x1d), ("AWB_winY", 0x1e), ("AWB_xsize", 0x1f),
                ("AWB_ysize", 0x20), ("awb_speed", 0x21), ("AWB_hyst", 0x22), ("awb_rg_rat", 0x2a), ("awb_bg_rat", 0x2b),
                ("LSC_RG", 0x37), ("LSC_GG1", 0x38), ("LSC_GG2", 0x39), ("LSC_BG", 0x3a), ("LSC_sc", 0x3b), ("LSC_X", 0x3c),
                ("LSC_Y", 0x3d), ("edge_gain", 0x3f), ("BLF", 0x40), ("NF", 0x41), ("DPC", 0x42), ("DC_lvl", 0x44),
                ("OSD_L0_tr", 0x5e), ("OSD_L1_tr", 0x60), ("OSD_L2_tr", 0x62), ("OSD_L3_tr", 0x64),
            };
            foreach (var (name, register) in sliders)
            {
                // Clearing the register first makes the later read prove that the slider's own
                // handler wrote 0xa5.
                SetReg(register, 0);
                Scroll("trackBar_" + name, 0xa5);
                Assert.True(Reg(register) == 0xa5, name);
            }

            foreach (var (name, high, readback) in new[] { ("RG", 0x23, "RG"), ("GG", 0x25, "GG"), ("BG", 0x27, "BG") })
            {
                // Sixteen-bit AWB gains go high byte to the named register and low byte to the
                // next one: 0x1234 gives 0x12 and 0x34.
                Scroll("trackBar_AWB_" + name, 0x1234);
                Assert.Equal(0x12, Reg(high));
                Assert.Equal(0x34, Reg(high + 1));
                Assert.Equal("0x1234", Get<TextBox>("textBox_readback_" + readback).Text);
            }

            foreach (var (name, register) in new[] { ("gamma0", 0x04), ("gamma1", 0x06), ("flicker", 0x14), ("fixed_shutter", 0x13), ("LSC", 0x36), ("xpan", 0x46), ("ypan", 0x47) })
            {
                // Going through index 1 makes selecting 2 a real change, so the handler runs even
                // if 2 was already selected.
                Select("comboBox_" + name, 1);
                Select("comboBox_" + name, 2);
                Assert.True(Reg(register) == 2, name);
            }

            foreach (var (name, register) in new[] { ("edge", 0x3e), ("blc_show", 0x15), ("AWB_win", 0x1c), ("DC_en", 0x43) })
            {
                // Unticking first makes the tick a real change, so the handler writes 1; unticking
                // again writes 0.
                Tick("checkBox_" + name, false);
                Tick("checkBox_" + name, true);
                Assert.True(Reg(register) == 1, name);
                Tick("checkBox_" + name, false);
                Assert.True(Reg(register) == 0, name);
            }
        }

        [Fact]
        public void SharedRegisters_EachControlChangesOnlyItsOwnBits()
        {
            Tick("checkBox_mirror", false);
            Tick("checkBox_flip", false);
            // Bit 7 is set by hand so each result shows the other bits are kept: mirror adds bit 0
            // (0x81), then flip adds bit 1 and clearing mirror leaves 0x82.
            SetReg(0x03, 0x80);
            Tick("checkBox_mirror", true);
            Assert.Equal(0x81, Reg(0x03));
            Tick("checkBox_flip", true);
            Tick("checkBox_mirror", false);
            Assert.Equal(0x82, Reg(0x03));

            Select("comboBox_aex_mode", 0);
            Tick("checkBox_FixedShutter", false);
            // In register 0x10, AEX mode is bit 0 and fixed shutter bit 1, again keeping bit 7.
            SetReg(0x10, 0x80);
            Select("comboBox_aex_mode", 1);
            Assert.Equal(0x81, Reg(0x10));
            Select("comboBox_aex_mode", 0);
            Tick("checkBox_FixedShutter", true);
            Assert.Equal(0x82, Reg(0x10));

            Select("comboBox_awb_mode", 0);
            Select("comboBox_AWB_ratio_mode", 0);
            Tick("checkBox_AWB_norm", false);
            // In 0x29, ratio mode is bit 0 and normalising bit 1: 0x80 | 1 | 2 = 0x83, and ratio
            // mode 0 gives 0x82.
            SetReg(0x29, 0x80);
            Select("comboBox_AWB_ratio_mode", 1);
            Tick("checkBox_AWB_norm", true);
            Assert.Equal(0x83, Reg(0x29));
            Select("comboBox_AWB_ratio_mode", 0);
            Assert.Equal(0x82, Reg(0x29));

            // Each test-pattern colour is 10 bits. Its low byte goes to 0x49 to 0x4c and its top
            // two bits are packed into 0x4d: R in bits 7-6, G1 in 5-4, G2 in 3-2, B in 1-0. Here
            // 0x2a5, 0x1c3, 0x3ff and 0x100 give 10 01 11 01 = 0x9d.
            SetReg(0x4d, 0);
            Scroll("trackBar_TP_R", 0x2a5);
            Scroll("trackBar_TP_G1", 0x1c3);
            Scroll("trackBar_TP_G2", 0x3ff);
            Scroll("trackBar_TP_B", 0x100);
            Assert.Equal(new byte[] { 0xa5, 0xc3, 0xff, 0x00, 0x9d }, Enumerable.Range(0x49, 5).Select(Reg).ToArray());

            // Both start at 0 so the register holds only what follows: AR 1 with zoom 3 gives
            // 0x43, AR 2 keeps zoom 3 for 0x83, and zoom 5 keeps AR 2 for 0x85.
            Select("comboBox_AR", 0);
            Select("comboBox_zoom", 0);
            Select("comboBox_AR", 1);
            Select("comboBox_zoom", 3);
            Assert.Equal(0x43, Reg(0x45));
            Select("comboBox_AR", 2);
            Assert.Equal(0x83, Reg(0x45));
            Select("comboBox_zoom", 5);
            Assert.Equal(0x85, Reg(0x45));

            for (int layer = 0; layer < 4; layer++)
                Tick("checkBox_OSD_L" + layer, false);
            // With 0xf0 in 0x5c, ticking layers 0 to 3 sets bits 0 to 3 for 0xff, and unticking
            // layer 1 clears bit 1 for 0xfd.
            SetReg(0x5c, 0xf0);
            for (int layer = 0; layer < 4; layer++)
                Tick("checkBox_OSD_L" + layer, true);
            Assert.Equal(0xff, Reg(0x5c));
            Tick("checkBox_OSD_L1", false);
            Assert.Equal(0xfd, Reg(0x5c));
        }

        [Fact]
        public void AwbModeAndColourCorrection_WriteTheirCodedValues()
        {
            // AWB mode indexes 0 to 3 write coded values rather than the index: 0x00, 0x01, 0x10
            // and 0x90.
            foreach (var (index, value) in new[] { (1, 0x01), (2, 0x10), (3, 0x90), (0, 0x00) })
            {
                Select("comboBox_awb_mode", index);
                Assert.Equal(value, Reg(0x1b));
            }
            // Connect maps a register value back to an index; 0x11 gives index 4, past the four
            // indexes written above.
            foreach (var (value, index) in new[] { (0x10, 2), (0x90, 3), (0x11, 4), (0x01, 1) })
            {
                SetReg(0x1b, value);
                Click("button_connect");
                Assert.Equal(index, Get<ComboBox>("comboBox_awb_mode").SelectedIndex);
            }

            // Register 0x2c is 0 while correction is off and matrix index + 1 while it is on, so
            // index 0 writes 1.
            Tick("checkBox_CC_en", false);
            Assert.Equal(0, Reg(0x2c));
            Tick("checkBox_CC_en", true);
            foreach (int index in new[] { 1, 2, 3, 0 })
            {
                Select("comboBox_ccm_select", index);
                Assert.Equal(index + 1, Reg(0x2c));
            }
            Tick("checkBox_CC_en", false);
            Assert.Equal(0, Reg(0x2c));
            Click("button_connect");
            // Reading 0 back on connect leaves no matrix selected, so SelectedIndex is -1.
            Assert.Equal(-1, Get<ComboBox>("comboBox_ccm_select").SelectedIndex);
        }

        [Fact]
        public void Modes_EnableOnlyTheControlsThatApply()
        {
            // AWB mode 1 enables the manual gain sliders and disables the speed slider. In mode 0
            // the ratio mode decides, and ratio mode 1 disables both the gains and the ratio
            // sliders.
            Select("comboBox_awb_mode", 1);
            Assert.True(Get<TrackBar>("trackBar_AWB_RG").Enabled);
            Assert.False(Get<TrackBar>("trackBar_awb_speed").Enabled);
            Select("comboBox_awb_mode", 0);
            Select("comboBox_AWB_ratio_mode", 1);
            Assert.False(Get<TrackBar>("trackBar_AWB_RG").Enabled);
            Assert.False(Get<TrackBar>("trackBar_awb_rg_rat").Enabled);
            Select("comboBox_AWB_ratio_mode", 0);
            Assert.True(Get<TrackBar>("trackBar_awb_rg_rat").Enabled);

            Tick("checkBox_CC_en", true);
            // Matrix index 3 enables the matrix boxes and index 0 disables them; turning
            // correction off disables the matrix choice itself.
            Select("comboBox_ccm_select", 3);
            Assert.True(Get<TextBox>("textBox_set_rr").Enabled);
            Select("comboBox_ccm_select", 0);
            Assert.False(Get<TextBox>("textBox_set_rr").Enabled);
            Tick("checkBox_CC_en", false);
            Assert.False(Get<ComboBox>("comboBox_ccm_select").Enabled);

            // With AEX mode 0 the reference slider is enabled. Fixed shutter enables its shutter
            // list and disables gain, and AEX mode 1 enables gain and disables the reference.
            Select("comboBox_aex_mode", 0);
            Tick("checkBox_FixedShutter", false);
            Assert.True(Get<TrackBar>("trackBar_reference").Enabled);
            Assert.False(Get<ComboBox>("comboBox_fixed_shutter").Enabled);
            Tick("checkBox_FixedShutter", true);
            Assert.True(Get<ComboBox>("comboBox_fixed_shutter").Enabled);
            Assert.False(Get<TrackBar>("trackBar_gain").Enabled);
            Select("comboBox_aex_mode", 1);
            Assert.True(Get<TrackBar>("trackBar_gain").Enabled);
            Assert.False(Get<TrackBar>("trackBar_reference").Enabled);

            // LSC mode 0 disables the position sliders; mode 2 enables them but not the ratio
            // sliders, which mode 1 enables.
            Select("comboBox_LSC", 0);
            Assert.False(Get<TrackBar>("trackBar_LSC_X").Enabled);
            Select("comboBox_LSC", 2);
            Assert.True(Get<TrackBar>("trackBar_LSC_X").Enabled);
            Assert.False(Get<TrackBar>("trackBar_LSC_RG").Enabled);
            Select("comboBox_LSC", 1);
            Assert.True(Get<TrackBar>("trackBar_LSC_RG").Enabled);

            // Gamma curve 12 disables black correction and curve 11 enables it.
            Select("comboBox_gamma0", 12);
            Assert.False(Get<TrackBar>("trackBar_gamma0_blackcorrection").Enabled);
            Select("comboBox_gamma0", 11);
            Assert.True(Get<TrackBar>("trackBar_gamma0_blackcorrection").Enabled);

            foreach (var (check, slider) in new[] { ("edge", "edge_gain"), ("DC_en", "DC_lvl"), ("OSD_L3", "OSD_L3_tr") })
            {
                Tick("checkBox_" + check, true);
                Assert.True(Get<TrackBar>("trackBar_" + slider).Enabled, check);
                Tick("checkBox_" + check, false);
                Assert.False(Get<TrackBar>("trackBar_" + slider).Enabled, check);
            }
        }

        [Fact]
        public void ColourCorrectionMatrix_IsSetFromTheBoxes_AndGotBackIntoThem()
        {
            Tick("checkBox_CC_en", true);
            // Matrix index 3 is the choice that enables these boxes; they get 0x11, 0x22 and so on
            // up to 0x99.
            Select("comboBox_ccm_select", 3);
            string[] boxes = { "rr", "rg", "rb", "gr", "gg", "gb", "br", "bg", "bb" };
            for (int i = 0; i < boxes.Length; i++)
                Type("textBox_set_" + boxes[i], string.Format("0x{0:X2}", 0x11 * (i + 1)));
            Type("textBox_set_rgain", "0x0123");
            Type("textBox_set_bgain", "0x0456");
            // The AWB R and B high bytes are seeded with 0x7f to show that setting the matrix
            // leaves them alone.
            SetReg(0x23, 0x7f);
            SetReg(0x27, 0x7f);
            Click("button_set_ccm");

            // Gains land high byte then low byte, R at 0x4e-0x4f and B at 0x52-0x53; the nine
            // matrix values fill 0x2d to 0x35 in rr to bb order.
            Assert.Equal(new byte[] { 0x01, 0x23 }, new[] { Reg(0x4e), Reg(0x4f) });
            Assert.Equal(new byte[] { 0x04, 0x56 }, new[] { Reg(0x52), Reg(0x53) });
            Assert.Equal(new byte[] { 0x7f, 0x7f }, new[] { Reg(0x23), Reg(0x27) });
            Assert.Equal(Enumerable.Range(1, 9).Select(i => (byte)(0x11 * i)), Enumerable.Range(0x2d, 9).Select(Reg));

            foreach (string box in boxes)
                Type("textBox_set_" + box, "");
            Click("button_get_CCM");
            for (int i = 0; i < boxes.Length; i++)
                Assert.Equal(string.Format("0x{0:X2}", 0x11 * (i + 1)), Get<TextBox>("textBox_set_" + boxes[i]).Text);
            // Getting the matrix refills the nine boxes from the registers, while the R gain box
            // shows 0x0000 and register 0x4e reads 0 afterwards.
            Assert.Equal("0x0000", Get<TextBox>("textBox_set_rgain").Text);
            Assert.Equal(0, Reg(0x4e));
        }

        [Fact]
        public void Password_AcceptsHexAndDecimal_AndRefusesTheRest()
        {
            foreach (string text in new[] { "0x1234", "4660" })
            {
                SetReg(252, 0);
                SetReg(253, 0);
                Type("textBox_password", text);
                Assert.Empty(Answering(() => Click("button_set_password")));
                Assert.Equal(new byte[] { 0x34, 0x12 }, new[] { Reg(252), Reg(253) });
                Assert.Equal("password", Get<TextBox>("textBox_password").Text);
            }
            foreach (string text in new[] { "secret", "70000" })
            {
                SetReg(252, 0);
                SetReg(253, 0);
                Type("textBox_password", text);
                Assert.StartsWith("Wrong Password", Assert.Single(Answering(() => Click("button_set_password"))));
                Assert.Equal(new byte[] { 0, 0 }, new[] { Reg(252), Reg(253) });
            }
        }

        [Fact]
        public void TestPatternAndOsdValues_AreSetWithinRange_AndSteppedWithin0To1D()
        {
            // The test pattern and the four OSD layers go through the same checks; the OSD value
            // registers are 0x5d + 2 × layer, from 0x5d to 0x63.
            var targets = new[] { ("testpattern", "button_testpattern", "button_TP_up", "button_TP_down", 0x48) }
                .Concat(Enumerable.Range(0, 4).Select(l => ("OSD_L" + l, "button_OSD_L" + l + "_set", "button_OSD_L" + l + "_up", "button_OSD_L" + l + "_down", 0x5d + 2 * l)));
            foreach (var (box, set, up, down, register) in targets)
            {
                if (box.StartsWith("OSD"))
                    Tick("checkBox_" + box, true);
                Type("textBox_" + box, "0x1C");
                Click(set);
                Assert.True(Reg(register) == 0x1c, box);

                // Up and down step by one and stop at 0x1D and 0x00: up from 0x1C gives 0x1D and
                // stays there, down from 0x00 stays, and up from it gives 0x01.
                Click(up);
                Assert.Equal("0x1D", Get<TextBox>("textBox_" + box).Text);
                Click(up);
                Assert.Equal("0x1D", Get<TextBox>("textBox_" + box).Text);
                Type("textBox_" + box, "0x00");
                Click(down);
                Assert.Equal("0x00", Get<TextBox>("textBox_" + box).Text);
                Click(up);
                Assert.Equal("0x01", Get<TextBox>("textBox_" + box).Text);

                // 300 is out of range, so set shows a message and the register keeps 0x1c.
                Type("textBox_" + box, "300");
                Assert.StartsWith("Wrong value", Assert.Single(Answering(() => Click(set))));
                Assert.True(Reg(register) == 0x1c, box);
            }
        }
    }
}

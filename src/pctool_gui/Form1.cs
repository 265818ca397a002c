/*
 * Shows and edits a camera's registers over an I2C dongle in a Windows Forms panel. At start, and
 * on each Connect, the form reads every entry of the shared Camreg.register array from the camera
 * through CamIf.Camif. UpdateForm then turns those bytes into slider positions, list selections
 * and check marks, and the *_check helpers enable only the controls that apply to the current
 * mode. Each user change goes the other way: a handler builds the new byte, often by
 * read-modify-write on one bit, and WriteReg sends it to the camera and stores it in
 * Camreg.register. BoxFlag stops list and check-box handlers from writing while the form sets
 * those controls itself.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.IO.Ports;
using CamReg;

namespace pctool_gui
{
    /// <summary>
    /// The camera registers under the names the form uses.
    /// </summary>
    enum REG : byte
    {
        /// <summary>
        /// Each member takes its value from a Camreg constant, so a cast to byte or int gives the
        /// register address. That address is used both for the camera (WriteReg, ReadReg) and as
        /// the index into Camreg.register.
        /// </summary>
        brightness = Camreg.REG_BRIGHTNESS,
        contrast = Camreg.REG_CONTRAST,
        flip_mirror = Camreg.REG_MIRROR_FLIP,
        gamma0_mode = Camreg.REG_GAMMA0,
        gamma0_black_corr = Camreg.REG_GAMMA0_BC,
        gamma1_mode = Camreg.REG_GAMMA1,
        gamma1_black_corr = Camreg.REG_GAMMA1_BC,
        satuation = Camreg.REG_SATURATION,
        hue = Camreg.REG_HUE,
        aex_reference = Camreg.REG_AEX_REFERENCE,
        aex_up_speed = Camreg.REG_AEX_UPSPEED,
        aex_down_speed = Camreg.REG_AEX_DOWNSPEED,
        aex_hysteresis = Camreg.REG_AEX_HYSTERESIS,
        digital_gain_limit = Camreg.REG_AEX_DIG_GAIN_LIM,
        analog_gain_limit = Camreg.REG_AEX_ANA_GAIN_LIM,
        aex_fix_mode = Camreg.REG_AEX_MODE,
        fx_analog_gain = Camreg.REG_AEX_GAIN,
        fine_fixed_shutter = Camreg.REG_AEX_SHUTTER_FINE,
        aex_shutter_list = Camreg.REG_AEX_SHUTTER_FIXED,
        flicker_mode = Camreg.REG_FLICKER,
        backlight_ctrl = Camreg.REG_BLC_MODE_SHOW,
        backlight_weight = Camreg.REG_BLC_GAIN_WEIGHT,
        backlight_xpos = Camreg.REG_BLC_WINDOW_POS_HOR,
        backlight_ypos = Camreg.REG_BLC_WINDOW_POS_VER,
        backlight_xsize = Camreg.REG_BLC_WINDOW_SIZE_HOR,
        backlight_ysize = Camreg.REG_BLC_WINDOW_SIZE_VER,
        awb_mode = Camreg.REG_AWB_MODE,
        awb_speed = Camreg.REG_AWB_SPEED,
        /// <summary>
        /// The three white balance gains are 16-bit values split over a hi and a lo register. For
        /// example, hi 0x01 and lo 0x20 give 0x0120, which is 288 on the slider.
        /// </summary>
        awb_red_gain_hi = Camreg.REG_AWB_RG_H,
        awb_red_gain_lo = Camreg.REG_AWB_RG_L,
        awb_green_gain_hi = Camreg.REG_AWB_GG_H,
        awb_green_gain_lo = Camreg.REG_AWB_GG_L,
        awb_blue_gain_hi = Camreg.REG_AWB_BG_H,
        awb_blue_gain_lo = Camreg.REG_AWB_BG_L,
        AWB_ratio_mode = Camreg.REG_AWB_RAT_MODE,
        color_cor_mode = Camreg.REG_CC_EN,
        ccm_11 = Camreg.REG_CCR_M11,
        ccm_12 = Camreg.REG_CCR_M12,
        ccm_13 = Camreg.REG_CCR_M13,
        ccm_21 = Camreg.REG_CCR_M21,
        ccm_22 = Camreg.REG_CCR_M22,
        ccm_23 = Camreg.REG_CCR_M23,
        ccm_31 = Camreg.REG_CCR_M31,
        ccm_32 = Camreg.REG_CCR_M32,
        ccm_33 = Camreg.REG_CCR_M33,
        edge_en = Camreg.REG_EDGE_MODE,
        edge_gain = Camreg.REG_EDGE_GAIN,
        /// <summary>
        /// These six hi/lo pairs are the gains that the colour-correction code zeroes, reads back
        /// and writes. They are separate registers from the awb_*_gain pairs above.
        /// </summary>
        red_gain_hi = Camreg.REG_GET_AWB_RG_H,
        red_gain_lo = Camreg.REG_GET_AWB_RG_L,
        green_gain_hi = Camreg.REG_GET_AWB_GG_H,
        green_gain_lo = Camreg.REG_GET_AWB_GG_L,
        blue_gain_hi = Camreg.REG_GET_AWB_BG_H,
        blue_gain_lo = Camreg.REG_GET_AWB_BG_L
    }

    /// <summary>
    /// The colour-correction presets, in the order of Camreg.ccm_select.
    /// </summary>
    enum CCM_MODE { NORMAL, INDOOR1, INDOOR2, PC }

    /***************************************/
    /*          Class Definition           */
    /***************************************/
    public partial class Form1 : Form
    {
        /// <summary>
        /// False while Updatecombobox or Updatecheckbox sets a control from the register file, so
        /// that its handler writes nothing back; true once the form is filled.
        /// </summary>
        private bool BoxFlag = false;

        public Form1()
        {
            // The lists are filled before button_connect_Click runs because UpdateForm selects
            // their items by index. Updatecombobox compares each index with Items.Count, so the
            // items must already be present.
            InitializeComponent();
            comboBox_gamma0.Items.AddRange(Camreg.gamma0);
            comboBox_gamma1.Items.AddRange(Camreg.gamma1);
            comboBox_aex_mode.Items.AddRange(Camreg.aex_mode);
            comboBox_flicker.Items.AddRange(Camreg.aex_flicker);
            comboBox_fixed_shutter.Items.AddRange(Camreg.aex_fixed_shutter);
            comboBox_awb_mode.Items.AddRange(Camreg.awb_mode);
            comboBox_AWB_ratio_mode.Items.AddRange(Camreg.awb_ratio_mode);
            comboBox_ccm_select.Items.AddRange(Camreg.ccm_select);
            comboBox_LSC.Items.AddRange(Camreg.lsc_mode);
            comboBox_AR.Items.AddRange(Camreg.AR);
            comboBox_zoom.Items.AddRange(Camreg.zoom);
            comboBox_xpan.Items.AddRange(Camreg.xpan);
            comboBox_ypan.Items.AddRange(Camreg.ypan);
            // The handler is called directly so that starting the form connects, shows the status
            // and fills every control, just as a click on Connect does; it does not use its sender
            // or event arguments.
            button_connect_Click(this, EventArgs.Empty);
        }

        /// <summary>
        /// Connects to the dongle again, shows which I2C addresses answered, and fills the form
        /// from the camera's registers.
        /// </summary>
        private void button_connect_Click(object sender, EventArgs e)
        {
            // The order matters: the connection comes first, because GetStatus pings the bus and
            // UpdateGuiFromRegisters reads all registers through it.
            CamIf.Camif.Connect();
            textBox_status.Text = GetStatus();
            UpdateGuiFromRegisters();
        }

        /// <summary>
        /// With sharing on, each access opens the dongle and closes it afterwards, so it is closed
        /// here; with sharing off it is opened and stays open.
        /// </summary>
        private void checkBox_dongle_share_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBox_dongle_share.Checked)
            {
                // The dongle is closed before the sharing flag is set, so no handle opened under
                // the old mode stays held.
                CamIf.Camif.CloseDongle();
                CamIf.Camif.DongleShare = true;
            }
            else
            {
                CamIf.Camif.DongleShare = false;
                CamIf.Camif.UseDongle();
            }
        }

        /// <summary>
        /// The dongle and camera state: the I2C addresses that answered a ping, and whether the
        /// camera answers at its own address.
        /// </summary>
        private string GetStatus()
        {
            // In dummy mode it returns early and touches neither the bus nor the I2C list.
            if (CamIf.Camif.DongleDummy)
                return "No I2C dongle: dummy mode, the camera is not accessed";

            // FindI2C is called first so that I2CList holds the result of this ping rather than an
            // older one.
            CamIf.Camif.FindI2C();
            // A zero entry ends the list, and each address is shown as two hex digits. For
            // example, entries 0x21, 0x3C, 0 give "0x21 0x3C"; an empty result is shown as "none"
            // below.
            string found = string.Join(" ", CamIf.Camif.I2CList.TakeWhile(a => a != 0).Select(a => string.Format("0x{0:X2}", a)));
            // DongleNumber is counted from zero and shown from one, so dongle 0 of 2 reads "Dongle
            // 1 of 2". CheckI2C pings the camera's own address separately from the list.
            return string.Format("Dongle {0} of {1}{2}, I2C answers at: {3}, camera at 0x{4:X2} {5}",
                CamIf.Camif.DongleNumber + 1, CamIf.Camif.NrofDongles, CamIf.Camif.DongleShare ? " (shared)" : "",
                found == "" ? "none" : found, CamIf.Camif.I2CAddress, CamIf.Camif.CheckI2C() ? "answers" : "does not answer");
        }

        /// <summary>
        /// Waits until the camera acknowledges on the bus, with text shown in the status box
        /// meanwhile. A timeout is shown there too and gives false.
        /// </summary>
        private bool Waiti2cReady(string text)
        {
            // Refresh repaints the box at once. WaitForI2C blocks the UI thread, so without it the
            // "..." text would not appear before the wait ends.
            textBox_status.Text = text + " ...";
            textBox_status.Refresh();
            if (!CamIf.Camif.WaitForI2C())
            {
                textBox_status.Text = text + ": timeout, the camera does not answer";
                return false;
            }
            textBox_status.Text = text + ": done";
            return true;
        }

        /// <summary>
        /// Reads the camera's whole register file into Camreg.register and shows it in the form.
        /// </summary>
        private void UpdateGuiFromRegisters()
        {
            // This makes one bus read per entry, in address order. ReadReg stores each byte in the
            // register file, so UpdateForm afterwards works only on the cached copy.
            for (int address = 0; address < Camreg.register.Length; address++)
            {
                ReadReg((byte)address);
            }
            UpdateForm();
        }

        /// <summary>
        /// Writes a camera register and keeps the register file in step.
        /// </summary>
        private void WriteReg(byte address, byte value)
        {
            // The camera is written first. If that call throws, Camreg.register keeps its old
            // value and stays equal to what was last confirmed.
            CamIf.Camif.WriteReg(address, value);
            Camreg.register[address] = value;
        }

        /// <summary>
        /// Reads a camera register into the register file and returns it.
        /// </summary>
        private byte ReadReg(byte address)
        {
            // The cache is refreshed on every read. The read-modify-write handlers therefore start
            // from the camera's current byte, not from a stale copy.
            Camreg.register[address] = CamIf.Camif.ReadReg(address);
            return Camreg.register[address];
        }

        /// <summary>
        /// Returns whether one bit is set. For example, data 0x06 and bit 1 give (0x06 &gt;&gt; 1)
        /// &amp; 1 = 1, so the result is true.
        /// </summary>
        private bool getbit(byte data, int bit)
        {
            return ((data >> bit) & 0x01) == 0x01;
        }

        /// <summary>
        /// Returns data with one bit forced on or off and all other bits kept. For example, 0x01
        /// with bit 1 set gives 0x03; 0x03 with bit 1 cleared gives 0x01 again.
        /// </summary>
        private byte setbit(byte data, int bit, bool value)
        {
            if (value)
                return (byte)(data | (1 << bit));
            return (byte)(data & ~(1 << bit));
        }

        /// <summary>
        /// The black correction applies to the fixed gamma values (indices 0 to 11); the custom
        /// curves carry their own.
        /// </summary>
        private void gamma0_check(ComboBox mybox)
        {
            trackBar_gamma0_blackcorrection.Enabled = mybox.SelectedIndex < 12;
        }

        /// <summary>
        /// Uses the same rule as gamma0_check, for the second gamma curve and its own slider.
        /// </summary>
        private void gamma1_check(ComboBox mybox)
        {
            trackBar_gamma1_blackcorrection.Enabled = mybox.SelectedIndex < 12;
        }

        /// <summary>
        /// The edge gain slider is usable only while edge enhancement is ticked.
        /// </summary>
        private void Edge_check(CheckBox mybox)
        {
            trackBar_edge_gain.Enabled = mybox.Checked;
        }

        /// <summary>
        /// The slider next to the DC check box is usable only while that box is ticked.
        /// </summary>
        private void DC_check(CheckBox mybox)
        {
            trackBar_DC_lvl.Enabled = mybox.Checked;
        }

        /// <summary>
        /// Automatic exposure (index 0) enables the controls of the exposure loop, manual enables
        /// the fixed gain. The shutter list and the fine shutter are enabled in manual mode, and in
        /// automatic mode while the fixed shutter is ticked.
        /// </summary>
        private void AEX_mode_check(ComboBox mybox)
        {
            bool automatic = mybox.SelectedIndex == 0;
            trackBar_reference.Enabled = automatic;
            trackBar_aex_upspeed.Enabled = automatic;
            trackBar_aex_downspeed.Enabled = automatic;
            trackBar_aex_hysteresis.Enabled = automatic;
            trackBar_ana_gain_limit.Enabled = automatic;
            trackBar_dig_gain_limit.Enabled = automatic;
            comboBox_flicker.Enabled = automatic;
            checkBox_FixedShutter.Enabled = automatic;
            trackBar_gain.Enabled = !automatic;
            // For example, in automatic mode with the fixed shutter unticked, both shutter
            // controls are disabled; ticking it enables them without leaving automatic mode.
            comboBox_fixed_shutter.Enabled = !automatic || checkBox_FixedShutter.Checked;
            trackBar_fine_shutter.Enabled = !automatic || checkBox_FixedShutter.Checked;
        }

        /// <summary>
        /// Off (index 0) disables the lens-shading sliders. Manual enables them all; automatic
        /// keeps the centre and scale and disables the four channel gains, which the camera tunes.
        /// </summary>
        private void LSC_check(ComboBox mybox)
        {
            bool on = mybox.SelectedIndex > 0;
            bool manual = mybox.SelectedIndex == 1;
            trackBar_LSC_sc.Enabled = on;
            trackBar_LSC_X.Enabled = on;
            trackBar_LSC_Y.Enabled = on;
            trackBar_LSC_RG.Enabled = manual;
            trackBar_LSC_GG1.Enabled = manual;
            trackBar_LSC_GG2.Enabled = manual;
            trackBar_LSC_BG.Enabled = manual;
        }

        /// <summary>
        /// Check box update, the twin of Updatecombobox.
        /// </summary>
        private void Updatecheckbox(CheckBox mybox, bool state)
        {
            /* flag off */
            BoxFlag = false;
            // Setting Checked raises CheckedChanged. With BoxFlag false, that handler writes
            // nothing back to the camera. After this call BoxFlag is true, whatever it was before.
            mybox.Checked = state;
            /* flag on */
            BoxFlag = true;
        }


        private void check_AWB_mode(ComboBox mybox)
        {
            // Index 0 is the automatic loop; every other index, including 4 from replace_awb,
            // takes the else branch with fixed gains.
            if (mybox.SelectedIndex == 0)
            {
                trackBar_AWB_RG.Enabled = false;
                trackBar_AWB_GG.Enabled = false;
                trackBar_AWB_BG.Enabled = false;
                trackBar_awb_speed.Enabled = true;
                trackBar_AWB_hyst.Enabled = true;
                checkBox_AWB_norm.Enabled = true;
                comboBox_AWB_ratio_mode.Enabled = true;
                // The ratio sliders are enabled only in automatic mode and only while ratio mode
                // index 0 is selected; comboBox_AWB_ratio_mode's handler calls this method again
                // when that index changes.
                if (comboBox_AWB_ratio_mode.SelectedIndex == 0)
                {
                    trackBar_awb_rg_rat.Enabled = true;
                    trackBar_awb_bg_rat.Enabled = true;
                }
                else
                {
                    trackBar_awb_rg_rat.Enabled = false;
                    trackBar_awb_bg_rat.Enabled = false;
                }
            }
            else
            {
                trackBar_AWB_RG.Enabled = true;
                trackBar_AWB_GG.Enabled = true;
                trackBar_AWB_BG.Enabled = true;
                trackBar_awb_speed.Enabled = false;
                trackBar_AWB_hyst.Enabled = false;
                checkBox_AWB_norm.Enabled = false;
                comboBox_AWB_ratio_mode.Enabled = false;
                trackBar_awb_rg_rat.Enabled = false;
                trackBar_awb_bg_rat.Enabled = false;
                // Entering a fixed-gain mode reloads the three gain sliders from the cached hi/lo
                // pairs, so they show the gains the camera holds. A value above a slider's Maximum
                // is shown as 0 by Updatetrackbar.
                Updatetrackbar(trackBar_AWB_RG, Camreg.register[(int)REG.awb_red_gain_hi] << 8 | Camreg.register[(int)REG.awb_red_gain_lo]);
                Updatetrackbar(trackBar_AWB_GG, Camreg.register[(int)REG.awb_green_gain_hi] << 8 | Camreg.register[(int)REG.awb_green_gain_lo]);
                Updatetrackbar(trackBar_AWB_BG, Camreg.register[(int)REG.awb_blue_gain_hi] << 8 | Camreg.register[(int)REG.awb_blue_gain_lo]);
            }
        }

        /// <summary>
        /// Maps the awb_mode register byte to a list index, the inverse of
        /// comboBox_awb_mode_SelectedIndexChanged: 0 and 1 map to themselves, 0x10 to 2, 0x11 to 4,
        /// and any other value to 3. For example, 0x90, which the handler writes for index 3, maps
        /// back to 3.
        /// </summary>
        private int replace_awb()
        {
            int awb_mode;
            int reg_awb_mode = Camreg.register[(int)REG.awb_mode];
            if(reg_awb_mode < 2)
            {
                awb_mode = reg_awb_mode;
            }
            else if(reg_awb_mode == 0x10)
            {
                awb_mode = 2;
            }
            else if (reg_awb_mode == 0x11)
            {
                awb_mode = 4;
            }
            else
            {
                awb_mode = 3;
            }
            return (awb_mode);
        }

        /// <summary>
        /// The preset list and the nine coefficient boxes follow the enable tick. This enables all
        /// nine even when a preset is selected; only comboBox_ccm_select's handler disables them
        /// again for a preset.
        /// </summary>
        private void CC_en_check(CheckBox mybox) 
        {
            if (mybox.Checked)
            {
                comboBox_ccm_select.Enabled = true;
                textBox_set_rr.Enabled = true;
                textBox_set_rg.Enabled = true;
                textBox_set_rb.Enabled = true;
                textBox_set_gr.Enabled = true;
                textBox_set_gg.Enabled = true;
                textBox_set_gb.Enabled = true;
                textBox_set_br.Enabled = true;
                textBox_set_bg.Enabled = true;
                textBox_set_bb.Enabled = true;
            }
            else
            {
                comboBox_ccm_select.Enabled = false;
                textBox_set_rr.Enabled = false;
                textBox_set_rg.Enabled = false;
                textBox_set_rb.Enabled = false;
                textBox_set_gr.Enabled = false;
                textBox_set_gg.Enabled = false;
                textBox_set_gb.Enabled = false;
                textBox_set_br.Enabled = false;
                textBox_set_bg.Enabled = false;
                textBox_set_bb.Enabled = false;
            }
        }


        /// <summary>
        /// Each OSD layer's tick enables or disables that layer's up, down and set buttons, its
        /// text box and its slider; OSD1_check to OSD3_check do the same for layers 1 to 3.
        /// </summary>
        private void OSD0_check(CheckBox mybox)
        {
            if (mybox.Checked)
            {
                button_OSD_L0_up.Enabled = true;
                button_OSD_L0_down.Enabled = true;
                textBox_OSD_L0.Enabled = true;
                button_OSD_L0_set.Enabled = true;
                trackBar_OSD_L0_tr.Enabled = true;
            }
            else
            {
                button_OSD_L0_up.Enabled = false;
                button_OSD_L0_down.Enabled = false;
                textBox_OSD_L0.Enabled = false;
                button_OSD_L0_set.Enabled = false;
                trackBar_OSD_L0_tr.Enabled = false;
            }
        }

        private void OSD1_check(CheckBox mybox)
        {
            if (mybox.Checked)
            {
                button_OSD_L1_up.Enabled = true;
                button_OSD_L1_down.Enabled = true;
                textBox_OSD_L1.Enabled = true;
                button_OSD_L1_set.Enabled = true;
                trackBar_OSD_L1_tr.Enabled = true;
            }
            else
            {
                button_OSD_L1_up.Enabled = false;
                button_OSD_L1_down.Enabled = false;
                textBox_OSD_L1.Enabled = false;
                button_OSD_L1_set.Enabled = false;
                trackBar_OSD_L1_tr.Enabled = false;
            }
        }

        private void OSD2_check(CheckBox mybox)
        {
            if (mybox.Checked)
            {
                button_OSD_L2_up.Enabled = true;
                button_OSD_L2_down.Enabled = true;
                textBox_OSD_L2.Enabled = true;
                button_OSD_L2_set.Enabled = true;
                trackBar_OSD_L2_tr.Enabled = true;
            }
            else
            {
                button_OSD_L2_up.Enabled = false;
                button_OSD_L2_down.Enabled = false;
                textBox_OSD_L2.Enabled = false;
                button_OSD_L2_set.Enabled = false;
                trackBar_OSD_L2_tr.Enabled = false;
            }
        }

        private void OSD3_check(CheckBox mybox)
        {
            if (mybox.Checked)
            {
                button_OSD_L3_up.Enabled = true;
                button_OSD_L3_down.Enabled = true;
                textBox_OSD_L3.Enabled = true;
                button_OSD_L3_set.Enabled = true;
                trackBar_OSD_L3_tr.Enabled = true;
            }
            else
            {
                button_OSD_L3_up.Enabled = false;
                button_OSD_L3_down.Enabled = false;
                textBox_OSD_L3.Enabled = false;
                button_OSD_L3_set.Enabled = false;
                trackBar_OSD_L3_tr.Enabled = false;
            }
        }
        /// <summary>
        /// ドロップダウンリストの表示更新
        /// </summary>
        private void Updatecombobox(ComboBox mybox, int index)
        {
            /* flag off */
            BoxFlag = false;
            /* BoxのInidex */
            if (index < mybox.Items.Count)
            {
                // SelectedIndex raises SelectedIndexChanged when the value differs, which is why
                // BoxFlag is cleared first. A negative index passes this test; -1 clears the
                // selection, as UpdateForm does for colour correction turned off.
                mybox.SelectedIndex = index;
            }
            else
            {
                // An index beyond the list falls back to the first item. For example, register
                // value 7 in a four-item list selects index 0.
                mybox.SelectedIndex = 0;
            }
            /* flag on */
            BoxFlag = true;
        }

        /// <summary>
        /// トラックバー更新
        /// </summary>
        private void Updatetrackbar(TrackBar mybar, int val)
        {
            /* バーの表示状態更新 */
            if (val <= mybar.Maximum)
            {
                // No flag is needed here: TrackBar raises Scroll only for user moves, not when
                // Value is set in code, so no slider handler writes back during a refresh.
                mybar.Value = val;
            }
            else
            {
                // A value above the slider's range is shown as 0 rather than clipped to Maximum,
                // while the register itself keeps its value.
                mybar.Value = 0;
            }
        }

        /// <summary>
        /// Fills the controls from the cached register file only, without bus access;
        /// UpdateGuiFromRegisters must read the camera first. Each *_check call comes after the
        /// controls it depends on, so the enabling reflects the new values.
        /// </summary>
        private void UpdateForm()
        {
            Updatetrackbar(trackBar_brightness, Camreg.register[(int)REG.brightness]);
            Updatetrackbar(trackBar_contrast, Camreg.register[(int)REG.contrast]);
            Updatetrackbar(trackBar_saturation, Camreg.register[(int)REG.satuation]);
            Updatetrackbar(trackBar_hue, Camreg.register[(int)REG.hue]);
            Updatecombobox(comboBox_gamma0, Camreg.register[(int)REG.gamma0_mode]);
            Updatetrackbar(trackBar_gamma0_blackcorrection, Camreg.register[(int)REG.gamma0_black_corr]);
            Updatecombobox(comboBox_gamma1, Camreg.register[(int)REG.gamma1_mode]);
            Updatetrackbar(trackBar_gamma1_blackcorrection, Camreg.register[(int)REG.gamma1_black_corr]);
            gamma0_check(comboBox_gamma0);
            gamma1_check(comboBox_gamma1);
            // Mirror is bit 0 and flip is bit 1 of the same register. Their handlers rewrite only
            // their own bit.
            Updatecheckbox(checkBox_mirror, getbit(Camreg.register[(int)REG.flip_mirror], 0));
            Updatecheckbox(checkBox_flip, getbit(Camreg.register[(int)REG.flip_mirror], 1));
            Updatecheckbox(checkBox_edge, getbit(Camreg.register[(int)REG.edge_en], 0));
            Updatetrackbar(trackBar_edge_gain, Camreg.register[(int)REG.edge_gain]);
            Edge_check(checkBox_edge);
            // Bit 0 of aex_fix_mode selects the list index (0 automatic, 1 manual), and bit 1 is
            // the fixed-shutter tick. For example, 0x02 gives automatic with the fixed shutter
            // ticked.
            Updatecombobox(comboBox_aex_mode, Camreg.register[(int)REG.aex_fix_mode] & 0x01);
            Updatecheckbox(checkBox_FixedShutter, getbit(Camreg.register[(int)REG.aex_fix_mode], 1));
            Updatetrackbar(trackBar_reference, Camreg.register[(int)REG.aex_reference]);
            Updatetrackbar(trackBar_fine_shutter, Camreg.register[(int)REG.fine_fixed_shutter]);
            Updatetrackbar(trackBar_gain, Camreg.register[(int)REG.fx_analog_gain]);
            Updatecombobox(comboBox_flicker, Camreg.register[(int)REG.flicker_mode]);
            Updatecombobox(comboBox_fixed_shutter, Camreg.register[(int)REG.aex_shutter_list]);
            Updatetrackbar(trackBar_ana_gain_limit, Camreg.register[(int)REG.analog_gain_limit]);
            Updatetrackbar(trackBar_dig_gain_limit, Camreg.register[(int)REG.digital_gain_limit]);
            Updatetrackbar(trackBar_aex_hysteresis, Camreg.register[(int)REG.aex_hysteresis]);
            Updatetrackbar(trackBar_aex_upspeed, Camreg.register[(int)REG.aex_up_speed]);
            Updatetrackbar(trackBar_aex_downspeed, Camreg.register[(int)REG.aex_down_speed]);
            // AEX_mode_check runs only after both the mode list and the fixed-shutter box are set,
            // because it reads both.
            AEX_mode_check(comboBox_aex_mode);
            int awb_mode = replace_awb();
            Updatecombobox(comboBox_awb_mode, awb_mode);
            // Bit 0 of this register is the ratio mode index; bit 1 is the normalisation tick set
            // further down.
            Updatecombobox(comboBox_AWB_ratio_mode, Camreg.register[(int)REG.AWB_ratio_mode] & 0x01);
            Updatetrackbar(trackBar_AWB_RG, Camreg.register[(int)REG.awb_red_gain_hi] << 8 | Camreg.register[(int)REG.awb_red_gain_lo]);
            Updatetrackbar(trackBar_AWB_GG, Camreg.register[(int)REG.awb_green_gain_hi] << 8 | Camreg.register[(int)REG.awb_green_gain_lo]);
            Updatetrackbar(trackBar_AWB_BG, Camreg.register[(int)REG.awb_blue_gain_hi] << 8 | Camreg.register[(int)REG.awb_blue_gain_lo]);
            // The readback boxes show the cached 16-bit gains as four hex digits. For example, hi
            // 0x01 and lo 0x20 give "0x0120".
            textBox_readback_RG.Text = string.Format("0x{0:X4}", Camreg.register[(int)REG.awb_red_gain_hi] << 8 | Camreg.register[(int)REG.awb_red_gain_lo]);
            textBox_readback_GG.Text = string.Format("0x{0:X4}", Camreg.register[(int)REG.awb_green_gain_hi] << 8 | Camreg.register[(int)REG.awb_green_gain_lo]);
            textBox_readback_BG.Text = string.Format("0x{0:X4}", Camreg.register[(int)REG.awb_blue_gain_hi] << 8 | Camreg.register[(int)REG.awb_blue_gain_lo]);
            Updatecheckbox(checkBox_AWB_norm, getbit(Camreg.register[(int)REG.AWB_ratio_mode], 1));
            Updatetrackbar(trackBar_awb_speed, Camreg.register[(int)REG.awb_speed]);
            Updatetrackbar(trackBar_AWB_hyst, Camreg.register[Camreg.REG_AWB_HYST]);
            Updatetrackbar(trackBar_awb_rg_rat, Camreg.register[Camreg.REG_AWB_RG_RAT]);
            Updatetrackbar(trackBar_awb_bg_rat, Camreg.register[Camreg.REG_AWB_BG_RAT]);
            // check_AWB_mode runs after the ratio list is set because it reads that list's index
            // to enable the ratio sliders.
            check_AWB_mode(comboBox_awb_mode);
            // The register holds the preset index plus one, with 0 meaning off. For example, 2
            // selects INDOOR1 and ticks the enable box, while 0 passes -1 and clears the
            // selection.
            Updatecombobox(comboBox_ccm_select, Camreg.register[(int)REG.color_cor_mode] - 1);
            Updatecheckbox(checkBox_CC_en, Camreg.register[(int)REG.color_cor_mode] > 0);
            CC_en_check(checkBox_CC_en);
            Updatecheckbox(checkBox_DC_en, getbit(Camreg.register[Camreg.REG_DC_EN], 0));
            Updatetrackbar(trackBar_DC_lvl, Camreg.register[Camreg.REG_DC_LVL]);
            DC_check(checkBox_DC_en);
            textBox_testpattern.Text = string.Format("0x{0:X2}", Camreg.register[Camreg.REG_TP_CTRL]);
            // Each test-pattern level is 10 bits. The low 8 bits are in its own register, and the
            // top two are a bit pair of REG_TP_RGB moved up to bits 9 and 8: R from bits 7-6, G1
            // from 5-4, G2 from 3-2, B from 1-0. For example, REG_TP_RGB 0x40 and REG_TP_R 0x10
            // give 0x100 | 0x10 = 272.
            Updatetrackbar(trackBar_TP_R, (Camreg.register[Camreg.REG_TP_RGB] & 0xc0) << 2 | Camreg.register[Camreg.REG_TP_R]);
            Updatetrackbar(trackBar_TP_G1, (Camreg.register[Camreg.REG_TP_RGB] & 0x30) << 4 | Camreg.register[Camreg.REG_TP_G1]);
            Updatetrackbar(trackBar_TP_G2, (Camreg.register[Camreg.REG_TP_RGB] & 0x0c) << 6 | Camreg.register[Camreg.REG_TP_G2]);
            Updatetrackbar(trackBar_TP_B, (Camreg.register[Camreg.REG_TP_RGB] & 0x03) << 8 | Camreg.register[Camreg.REG_TP_B]);
            Updatecheckbox(checkBox_blc_show, getbit(Camreg.register[(int)REG.backlight_ctrl], 0));
            Updatetrackbar(trackBar_blc_weight, Camreg.register[(int)REG.backlight_weight]);
            Updatetrackbar(trackBar_blc_hor_pos, Camreg.register[(int)REG.backlight_xpos]);
            Updatetrackbar(trackBar_blc_ver_pos, Camreg.register[(int)REG.backlight_ypos]);
            Updatetrackbar(trackBar_blc_hor_size, Camreg.register[(int)REG.backlight_xsize]);
            Updatetrackbar(trackBar_blc_ver_size, Camreg.register[(int)REG.backlight_ysize]);
            Updatecheckbox(checkBox_AWB_win, getbit(Camreg.register[Camreg.REG_AWB_WIN_SH], 0));
            Updatetrackbar(trackBar_AWB_winX, Camreg.register[Camreg.REG_AWB_X]);
            Updatetrackbar(trackBar_AWB_winY, Camreg.register[Camreg.REG_AWB_Y]);
            Updatetrackbar(trackBar_AWB_xsize, Camreg.register[Camreg.REG_AWB_XSIZE]);
            Updatetrackbar(trackBar_AWB_ysize, Camreg.register[Camreg.REG_AWB_YSIZE]);
            Updatetrackbar(trackBar_BLF, Camreg.register[Camreg.REG_NOISE_BLF]);
            Updatetrackbar(trackBar_NF, Camreg.register[Camreg.REG_NOISE_NF]);
            Updatetrackbar(trackBar_DPC, Camreg.register[Camreg.REG_NOISE_DPC]);
            Updatecombobox(comboBox_LSC, Camreg.register[Camreg.REG_LSC_EN]);
            Updatetrackbar(trackBar_LSC_sc, Camreg.register[Camreg.REG_LSC_SC]);
            Updatetrackbar(trackBar_LSC_X, Camreg.register[Camreg.REG_LSC_X]);
            Updatetrackbar(trackBar_LSC_Y, Camreg.register[Camreg.REG_LSC_Y]);
            Updatetrackbar(trackBar_LSC_RG, Camreg.register[Camreg.REG_LSC_RG]);
            Updatetrackbar(trackBar_LSC_GG1, Camreg.register[Camreg.REG_LSC_GG1]);
            Updatetrackbar(trackBar_LSC_GG2, Camreg.register[Camreg.REG_LSC_GG2]);
            Updatetrackbar(trackBar_LSC_BG, Camreg.register[Camreg.REG_LSC_BG]);
            LSC_check(comboBox_LSC);
            // One register holds two fields: bits 7-6 are the AR index and bits 2-0 the zoom
            // index. For example, 0x83 gives AR 2 and zoom 3.
            Updatecombobox(comboBox_AR, (Camreg.register[Camreg.REG_ZOOM] & 0xc0) >> 6);
            Updatecombobox(comboBox_zoom, Camreg.register[Camreg.REG_ZOOM] & 0x07);
            Updatecombobox(comboBox_xpan, Camreg.register[Camreg.REG_XPAN]);
            Updatecombobox(comboBox_ypan, Camreg.register[Camreg.REG_YPAN]);
            // Bit n of REG_OSD_EN enables OSD layer n, for n from 0 to 3. Each layer's value is
            // shown as two hex digits.
            Updatecheckbox(checkBox_OSD_L0, getbit(Camreg.register[Camreg.REG_OSD_EN], 0));
            textBox_OSD_L0.Text = string.Format("0x{0:X2}", Camreg.register[Camreg.REG_OSD0]);
            Updatetrackbar(trackBar_OSD_L0_tr, Camreg.register[Camreg.REG_OSD0_tr]);
            OSD0_check(checkBox_OSD_L0);
            Updatecheckbox(checkBox_OSD_L1, getbit(Camreg.register[Camreg.REG_OSD_EN], 1));
            textBox_OSD_L1.Text = string.Format("0x{0:X2}", Camreg.register[Camreg.REG_OSD1]);
            Updatetrackbar(trackBar_OSD_L1_tr, Camreg.register[Camreg.REG_OSD1_tr]);
            OSD1_check(checkBox_OSD_L1);
            Updatecheckbox(checkBox_OSD_L2, getbit(Camreg.register[Camreg.REG_OSD_EN], 2));
            textBox_OSD_L2.Text = string.Format("0x{0:X2}", Camreg.register[Camreg.REG_OSD2]);
            Updatetrackbar(trackBar_OSD_L2_tr, Camreg.register[Camreg.REG_OSD2_tr]);
            OSD2_check(checkBox_OSD_L2);
            Updatecheckbox(checkBox_OSD_L3, getbit(Camreg.register[Camreg.REG_OSD_EN], 3));
            textBox_OSD_L3.Text = string.Format("0x{0:X2}", Camreg.register[Camreg.REG_OSD3]);
            Updatetrackbar(trackBar_OSD_L3_tr, Camreg.register[Camreg.REG_OSD3_tr]);
            OSD3_check(checkBox_OSD_L3);
        }

        /// <summary>
        /// Slider handlers write the slider value as the whole register byte. Because Scroll fires
        /// only on user moves, they need no BoxFlag check; the same holds for every *_Scroll
        /// handler below.
        /// </summary>
        private void trackBar_brightness_Scroll(object sender, EventArgs e)
        {
            WriteReg((byte)REG.brightness, (byte)trackBar_brightness.Value);
        }


        private void trackBar_contrast_Scroll(object sender, EventArgs e)
        {
            WriteReg((byte)REG.contrast, (byte)trackBar_contrast.Value);
        }

        private void trackBar_saturation_Scroll(object sender, EventArgs e)
        {
            WriteReg((byte)REG.satuation, (byte)trackBar_saturation.Value);
        }


        private void trackBar_hue_Scroll(object sender, EventArgs e)
        {
            WriteReg((byte)REG.hue, (byte)trackBar_hue.Value);
        }


        private void comboBox_gamma0_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (BoxFlag)
            {
                // The list index is written as the register value, matching UpdateForm, which
                // selects the index equal to the register.
                WriteReg((byte)REG.gamma0_mode, (byte)(comboBox_gamma0.SelectedIndex));
                gamma0_check(comboBox_gamma0);
            }
        }

        /// <summary>
        /// Writes the gamma0 black-correction slider value as the whole register byte.
        /// </summary>
        private void trackBar_gamma0_blackcorrection_Scroll(object sender, EventArgs e)
        {
            WriteReg((byte)REG.gamma0_black_corr, (byte)trackBar_gamma0_blackcorrection.Value);
        }
        private void comboBox_gamma1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (BoxFlag)
            {
                // This works as for gamma0: the index is the register value, and the
                // black-correction slider is enabled for indices below 12.
                WriteReg((byte)REG.gamma1_mode, (byte)(comboBox_gamma1.SelectedIndex));
                gamma1_check(comboBox_gamma1);
            }
        }
        private void trackBar_gamma1_blackcorrection_Scroll(object sender, EventArgs e)
        {
            WriteReg((byte)REG.gamma1_black_corr, (byte)trackBar_gamma1_blackcorrection.Value);
        }

        private void checkBox_flip_CheckedChanged(object sender, EventArgs e)
        {
            if (BoxFlag)
            {
                byte data;
                // The register is read from the camera, not the cache, so the mirror bit the
                // camera holds is kept while bit 1 changes.
                data = ReadReg((byte)REG.flip_mirror);
                data = setbit(data, 1, checkBox_flip.Checked);
                WriteReg((byte)REG.flip_mirror, data);
            }
        }

        private void checkBox_mirror_CheckedChanged(object sender, EventArgs e)
        {
            if (BoxFlag)
            {
                byte data;
                // This is the twin of the flip handler: a fresh read, then only bit 0 is changed.
                data = ReadReg((byte)REG.flip_mirror);
                data = setbit(data, 0, checkBox_mirror.Checked);
                WriteReg((byte)REG.flip_mirror, data);
            }
        }

        private void checkBox_edge_CheckedChanged(object sender, EventArgs e)
        {
            if (BoxFlag)
            {
                // The slider is enabled before the write so the form follows the tick even if the
                // write throws.
                Edge_check(checkBox_edge);
                if (checkBox_edge.Checked)
                {
                    // The whole byte is written as 1 or 0, so any other bits of this register end
                    // as 0. UpdateForm reads only bit 0.
                    WriteReg((byte)REG.edge_en, 0x01);
                }
                else
                {
                    WriteReg((byte)REG.edge_en, 0x00);
                }
            }           
        }

        private void trackBar_edge_gain_Scroll(object sender, EventArgs e)
        {
            WriteReg((byte)REG.edge_gain, (byte)trackBar_edge_gain.Value);
        }


        /// <summary>
        /// Each exposure-loop slider writes its value directly. These sliders are enabled only in
        /// automatic mode.
        /// </summary>
        private void trackBar_reference_Scroll(object sender, EventArgs e)
        {
            WriteReg((byte)REG.aex_reference, (byte)trackBar_reference.Value);
        }

        private void trackBar_ana_gain_limit_Scroll(object sender, EventArgs e)
        {
            WriteReg((byte)REG.analog_gain_limit, (byte)trackBar_ana_gain_limit.Value);
        }

        private void trackBar_dig_gain_limit_Scroll(object sender, EventArgs e)
        {
            WriteReg((byte)REG.digital_gain_limit, (byte)trackBar_dig_gain_limit.Value);
        }


        /// <summary>
        /// The fine shutter and fixed gain sliders write their value directly; AEX_mode_check
        /// decides when they are usable.
        /// </summary>
        private void trackBar_fine_shutter_Scroll(object sender, EventArgs e)
        {
            WriteReg((byte)REG.fine_fixed_shutter, (byte)trackBar_fine_shutter.Value);
        }
        private void trackBar_gain_Scroll(object sender, EventArgs e)
        {
            WriteReg((byte)REG.fx_analog_gain, (byte)trackBar_gain.Value);
        }
        private void comboBox_aex_mode_SelectedIndexChanged(object sender, EventArgs e)
        {
            if(BoxFlag)
            {
                // Enabling is updated first. Then only bit 0 changes: 0xfe clears it and 0x01 sets
                // it, so the fixed-shutter bit survives. For example, 0x03 becomes 0x02 when
                // automatic is chosen.
                AEX_mode_check(comboBox_aex_mode);
                if (comboBox_aex_mode.SelectedIndex == 0)
                {
                    WriteReg((byte)REG.aex_fix_mode, (byte)(0xfe & ReadReg((byte)REG.aex_fix_mode)));
                }
                else
                {
                    WriteReg((byte)REG.aex_fix_mode, (byte)( 0x01 | ReadReg((byte)REG.aex_fix_mode)));
                }
            }
        }

        private void comboBox_fixed_shutter_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (BoxFlag)
            {
                // The shutter list index is written as the register value, the same mapping
                // UpdateForm reads back.
                WriteReg((byte)REG.aex_shutter_list, (byte)(comboBox_fixed_shutter.SelectedIndex));
            }
        }

        private void comboBox_flicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (BoxFlag)
            {
                // The flicker list index is stored directly as the register value.
                WriteReg((byte)REG.flicker_mode, (byte)(comboBox_flicker.SelectedIndex));
            }
        }
        /***************************************/
        /*           Event Function            */
        /***************************************/

        private void checkBox_FixedShutter_CheckedChanged(object sender, EventArgs e)
        {
            if (BoxFlag)
            {
                // AEX_mode_check runs first because the shutter controls' enabling depends on this
                // tick. Bit 1 is then set with 0x02 or cleared with 0xfd. For example, 0x01
                // becomes 0x03 when ticked.
                AEX_mode_check(comboBox_aex_mode);
                if (checkBox_FixedShutter.Checked)
                {
                    WriteReg((byte)REG.aex_fix_mode, (byte)(0x02 | ReadReg((byte)REG.aex_fix_mode)));
                }
                else
                {
                    WriteReg((byte)REG.aex_fix_mode, (byte)(0xfd & ReadReg((byte)REG.aex_fix_mode)));
                }
            }
        }

        private void checkBox_AWB_norm_CheckedChanged(object sender, EventArgs e)
        {
            if (BoxFlag)
            {

                // Only bit 1 of the ratio-mode register changes; bit 0, the ratio mode index, is
                // kept from a fresh camera read.
                if (checkBox_AWB_norm.Checked)
                {
                    WriteReg((byte)REG.AWB_ratio_mode, (byte)(0x02 | ReadReg((byte)REG.AWB_ratio_mode)));
                }
                else
                {
                    WriteReg((byte)REG.AWB_ratio_mode, (byte)(0xfd & ReadReg((byte)REG.AWB_ratio_mode)));
                }
            }
        }

        /// <summary>
        /// The hysteresis and speed sliders of the exposure loop write their value straight to the
        /// register.
        /// </summary>
        private void trackBar_aex_hysteresis_Scroll(object sender, EventArgs e)
        {
            WriteReg((byte)REG.aex_hysteresis, (byte)trackBar_aex_hysteresis.Value);
        }


        private void trackBar_aex_upspeed_Scroll(object sender, EventArgs e)
        {
            WriteReg((byte)REG.aex_up_speed, (byte)trackBar_aex_upspeed.Value);
        }

        private void trackBar_aex_downspeed_Scroll(object sender, EventArgs e)
        {
            WriteReg((byte)REG.aex_down_speed, (byte)trackBar_aex_downspeed.Value);
        }

        private void checkBox_blc_show_CheckedChanged(object sender, EventArgs e)
        {
            if (BoxFlag)
            {
                // The whole byte is written as 1 or 0, while UpdateForm reads only bit 0 of it.
                if (checkBox_blc_show.Checked)
                {
                    WriteReg((byte)REG.backlight_ctrl, 0x01);
                }
                else
                {
                    WriteReg((byte)REG.backlight_ctrl, 0x00);
                }
            }
        }

        /// <summary>
        /// Each backlight window slider writes its value as one byte, so positions and sizes fit 0
        /// to 255.
        /// </summary>
        private void trackBar_blc_weight_Scroll(object sender, EventArgs e)
        {
            WriteReg((byte)REG.backlight_weight, (byte)trackBar_blc_weight.Value);
        }

        private void trackBar_blc_hor_pos_Scroll(object sender, EventArgs e)
        {
            WriteReg((byte)REG.backlight_xpos, (byte)trackBar_blc_hor_pos.Value);
        }

        private void trackBar_blc_ver_pos_Scroll(object sender, EventArgs e)
        {
            WriteReg((byte)REG.backlight_ypos, (byte)trackBar_blc_ver_pos.Value);
        }

        private void trackBar_blc_hor_size_Scroll(object sender, EventArgs e)
        {
            WriteReg((byte)REG.backlight_xsize, (byte)trackBar_blc_hor_size.Value);
        }

        private void trackBar_blc_ver_size_Scroll(object sender, EventArgs e)
        {
            WriteReg((byte)REG.backlight_ysize, (byte)trackBar_blc_ver_size.Value);
        }


        private void trackBar_blue_gain_Scroll(object sender, EventArgs e)
        {
            // The 16-bit slider value is split into two writes, lo first. For example, 0x0120
            // writes 0x20 to lo and then 0x01 to hi. The readback box is set from the slider, not
            // read from the camera.
            WriteReg((byte)REG.awb_blue_gain_lo, (byte)(trackBar_AWB_BG.Value&0xff));
            WriteReg((byte)REG.awb_blue_gain_hi, (byte)((trackBar_AWB_BG.Value>>8) & 0xff));
            textBox_readback_BG.Text = string.Format("0x{0:X4}", trackBar_AWB_BG.Value);
        }
        private void trackBar_red_gain_Scroll(object sender, EventArgs e)
        {
            // Same split as for blue: lo byte, then hi byte, then the box shows the slider value
            // as four hex digits.
            WriteReg((byte)REG.awb_red_gain_lo, (byte)(trackBar_AWB_RG.Value & 0xff));
            WriteReg((byte)REG.awb_red_gain_hi, (byte)((trackBar_AWB_RG.Value >> 8) & 0xff));
            textBox_readback_RG.Text = string.Format("0x{0:X4}", trackBar_AWB_RG.Value);
        }
        private void trackBar_awb_speed_Scroll(object sender, EventArgs e)
        {
            // The AWB speed slider writes its value directly; it is enabled only in automatic
            // mode.
            WriteReg((byte)REG.awb_speed, (byte)trackBar_awb_speed.Value);
        }

        private void comboBox_awb_mode_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (BoxFlag)
            {
                // Enabling follows first. Then the index is mapped to the register: 0 and 1
                // unchanged, 2 to 0x10, 3 to 0x90, the values replace_awb maps back. Any other
                // index leaves the register as is.
                check_AWB_mode(comboBox_awb_mode);

                if (comboBox_awb_mode.SelectedIndex <2)
                {
                    WriteReg((byte)REG.awb_mode, (byte)comboBox_awb_mode.SelectedIndex);
                }
                else if(comboBox_awb_mode.SelectedIndex == 2)
                {
                    WriteReg((byte)REG.awb_mode, 0x10);
                }
                else if(comboBox_awb_mode.SelectedIndex == 3)
                {
                    WriteReg((byte)REG.awb_mode, 0x90);
                }
            }
        }


        private void comboBox_AWB_ratio_mode_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (BoxFlag)
            {
                // check_AWB_mode is called again because the ratio sliders' enabling depends on
                // this list's index. Only bit 0 is then changed, keeping the normalisation bit.
                check_AWB_mode(comboBox_awb_mode);

                if (comboBox_AWB_ratio_mode.SelectedIndex == 0)
                {
                    WriteReg((byte)REG.AWB_ratio_mode, (byte)(ReadReg((byte)REG.AWB_ratio_mode) & 0xfe));
                }
                else
                {
                    WriteReg((byte)REG.AWB_ratio_mode, (byte)(ReadReg((byte)REG.AWB_ratio_mode) | 0x01));
                }
            }
        }

        private void comboBox_ccm_select_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Nothing is written unless colour correction is ticked. The register takes the preset
            // index plus one, for example INDOOR2 (2) gives 3, which UpdateForm turns back into
            // index 2.
            if (BoxFlag && checkBox_CC_en.Checked)
            {
                switch (comboBox_ccm_select.SelectedIndex)
                {
                    case (int)CCM_MODE.NORMAL:
                        WriteReg((byte)REG.color_cor_mode, (byte)CCM_MODE.NORMAL + 1);
                        // A preset zeroes the three hi/lo gain pairs, then reads them back from
                        // the camera. The boxes therefore show what the camera holds after the
                        // write, not the zero that was sent.
                        WriteReg((byte)REG.red_gain_hi, 0);
                        WriteReg((byte)REG.red_gain_lo, 0);
                        // The hi read is shifted up and combined with the lo read. For example, hi
                        // 0x00 and lo 0x00 give "0x0000".
                        textBox_set_rgain.Text = string.Format("0x{0:X4}", ReadReg((byte)REG.red_gain_hi) << 8 | ReadReg((byte)REG.red_gain_lo));
                        WriteReg((byte)REG.green_gain_hi, 0);
                        WriteReg((byte)REG.green_gain_lo, 0);
                        textBox_set_ggain.Text = string.Format("0x{0:X4}", ReadReg((byte)REG.green_gain_hi) << 8 | ReadReg((byte)REG.green_gain_lo));
                        WriteReg((byte)REG.blue_gain_hi, 0);
                        WriteReg((byte)REG.blue_gain_lo, 0);
                        textBox_set_bgain.Text = string.Format("0x{0:X4}", ReadReg((byte)REG.blue_gain_hi) << 8 | ReadReg((byte)REG.blue_gain_lo));
                        // The nine coefficient boxes are filled by camera reads and disabled, so a
                        // preset's matrix is shown but not editable.
                        textBox_set_rr.Enabled = false;
                        textBox_set_rr.Text = string.Format("0x{0:X2}", ReadReg((byte)REG.ccm_11));
                        textBox_set_rg.Enabled = false;
                        textBox_set_rg.Text = string.Format("0x{0:X2}", ReadReg((byte)REG.ccm_12));
                        textBox_set_rb.Enabled = false;
                        textBox_set_rb.Text = string.Format("0x{0:X2}", ReadReg((byte)REG.ccm_13));
                        textBox_set_gr.Enabled = false;
                        textBox_set_gr.Text = string.Format("0x{0:X2}", ReadReg((byte)REG.ccm_21));
                        textBox_set_gg.Enabled = false;
                        textBox_set_gg.Text = string.Format("0x{0:X2}", ReadReg((byte)REG.ccm_22));
                        textBox_set_gb.Enabled = false;
                        textBox_set_gb.Text = string.Format("0x{0:X2}", ReadReg((byte)REG.ccm_23));
                        textBox_set_br.Enabled = false;
                        textBox_set_br.Text = string.Format("0x{0:X2}", ReadReg((byte)REG.ccm_31));
                        textBox_set_bg.Enabled = false;
                        textBox_set_bg.Text = string.Format("0x{0:X2}", ReadReg((byte)REG.ccm_32));
                        textBox_set_bb.Enabled = false;
                        textBox_set_bb.Text = string.Format("0x{0:X2}", ReadReg((byte)REG.ccm_33));

                        break;
                    // INDOOR1 repeats the NORMAL steps with its own mode value, 2.
                    case (int)CCM_MODE.INDOOR1:
                        WriteReg((byte)REG.color_cor_mode, (byte)CCM_MODE.INDOOR1 + 1);
                        WriteReg((byte)REG.red_gain_hi, 0);
                        WriteReg((byte)REG.red_gain_lo, 0);
                        textBox_set_rgain.Text = string.Format("0x{0:X4}", ReadReg((byte)REG.red_gain_hi) << 8 | ReadReg((byte)REG.red_gain_lo));
                        WriteReg((byte)REG.green_gain_hi, 0);
                        WriteReg((byte)REG.green_gain_lo, 0);
                        textBox_set_ggain.Text = string.Format("0x{0:X4}", ReadReg((byte)REG.green_gain_hi) << 8 | ReadReg((byte)REG.green_gain_lo));
                        WriteReg((byte)REG.blue_gain_hi, 0);
                        WriteReg((byte)REG.blue_gain_lo, 0);
                        textBox_set_bgain.Text = string.Format("0x{0:X4}", ReadReg((byte)REG.blue_gain_hi) << 8 | ReadReg((byte)REG.blue_gain_lo));
                        textBox_set_rr.Enabled = false;
                        textBox_set_rr.Text = string.Format("0x{0:X2}", ReadReg((byte)REG.ccm_11));
                        textBox_set_rg.Enabled = false;
                        textBox_set_rg.Text = string.Format("0x{0:X2}", ReadReg((byte)REG.ccm_12));
                        textBox_set_rb.Enabled = false;
                        textBox_set_rb.Text = string.Format("0x{0:X2}", ReadReg((byte)REG.ccm_13));
                        textBox_set_gr.Enabled = false;
                        textBox_set_gr.Text = string.Format("0x{0:X2}", ReadReg((byte)REG.ccm_21));
                        textBox_set_gg.Enabled = false;
                        textBox_set_gg.Text = string.Format("0x{0:X2}", ReadReg((byte)REG.ccm_22));
                        textBox_set_gb.Enabled = false;
                        textBox_set_gb.Text = string.Format("0x{0:X2}", ReadReg((byte)REG.ccm_23));
                        textBox_set_br.Enabled = false;
                        textBox_set_br.Text = string.Format("0x{0:X2}", ReadReg((byte)REG.ccm_31));
                        textBox_set_bg.Enabled = false;
                        textBox_set_bg.Text = string.Format("0x{0:X2}", ReadReg((byte)REG.ccm_32));
                        textBox_set_bb.Enabled = false;
                        textBox_set_bb.Text = string.Format("0x{0:X2}", ReadReg((byte)REG.ccm_33));
                        break;
                    // INDOOR2 repeats the NORMAL steps with its own mode value, 3.
                    case (int)CCM_MODE.INDOOR2:
                        WriteReg((byte)REG.color_cor_mode, (byte)CCM_MODE.INDOOR2 + 1);
                        WriteReg((byte)REG.red_gain_hi, 0);
                        WriteReg((byte)REG.red_gain_lo, 0);
                        textBox_set_rgain.Text = string.Format("0x{0:X4}", ReadReg((byte)REG.red_gain_hi) << 8 | ReadReg((byte)REG.red_gain_lo));
                        WriteReg((byte)REG.green_gain_hi, 0);
                        WriteReg((byte)REG.green_gain_lo, 0);
                        textBox_set_ggain.Text = string.Format("0x{0:X4}", ReadReg((byte)REG.green_gain_hi) << 8 | ReadReg((byte)REG.green_gain_lo));
                        WriteReg((byte)REG.blue_gain_hi, 0);
                        WriteReg((byte)REG.blue_gain_lo, 0);
                        textBox_set_bgain.Text = string.Format("0x{0:X4}", ReadReg((byte)REG.blue_gain_hi) << 8 | ReadReg((byte)REG.blue_gain_lo));
                        textBox_set_rr.Enabled = false;
                        textBox_set_rr.Text = string.Format("0x{0:X2}", ReadReg((byte)REG.ccm_11));
                        textBox_set_rg.Enabled = false;
                        textBox_set_rg.Text = string.Format("0x{0:X2}", ReadReg((byte)REG.ccm_12));
                        textBox_set_rb.Enabled = false;
                        textBox_set_rb.Text = string.Format("0x{0:X2}", ReadReg((byte)REG.ccm_13));
                        textBox_set_gr.Enabled = false;
                        textBox_set_gr.Text = string.Format("0x{0:X2}", ReadReg((byte)REG.ccm_21));
                        textBox_set_gg.Enabled = false;
                        textBox_set_gg.Text = string.Format("0x{0:X2}", ReadReg((byte)REG.ccm_22));
                        textBox_set_gb.Enabled = false;
                        textBox_set_gb.Text = string.Format("0x{0:X2}", ReadReg((byte)REG.ccm_23));
                        textBox_set_br.Enabled = false;
                        textBox_set_br.Text = string.Format("0x{0:X2}", ReadReg((byte)REG.ccm_31));
                        textBox_set_bg.Enabled = false;
                        textBox_set_bg.Text = string.Format("0x{0:X2}", ReadReg((byte)REG.ccm_32));
                        textBox_set_bb.Enabled = false;
                        textBox_set_bb.Text = string.Format("0x{0:X2}", ReadReg((byte)REG.ccm_33));
                        break;
                    case (int)CCM_MODE.PC:
                        // PC writes mode 4 and only enables the nine boxes. The gains and
                        // coefficients stay as they are until button_set_ccm_Click writes the
                        // boxes.
                        WriteReg((byte)REG.color_cor_mode, (byte)CCM_MODE.PC+1);
                        textBox_set_rr.Enabled = true;
                        textBox_set_rg.Enabled = true;
                        textBox_set_rb.Enabled = true;
                        textBox_set_gr.Enabled = true;
                        textBox_set_gg.Enabled = true;
                        textBox_set_gb.Enabled = true;
                        textBox_set_br.Enabled = true;
                        textBox_set_bg.Enabled = true;
                        textBox_set_bb.Enabled = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Parses each box as hex and writes it. Convert.ToInt32 throws on empty or non-hex text,
        /// in which case the writes already made stay applied. The gains go to the same hi and lo
        /// registers that the presets and button_get_CCM_Click show in the boxes, not to the white
        /// balance gains, and each coefficient is truncated to its low byte. textBox_set_ggain is
        /// not written by this method.
        /// </summary>
        private void button_set_ccm_Click(object sender, EventArgs e)
        {
            // The boxes hold text such as "0x0120", which Convert.ToInt32 with base 16 accepts
            // with its 0x prefix. That gives 288, written as hi 0x01 and lo 0x20. Anything above
            // 0xFFFF loses its upper bits in the byte casts.
            WriteReg((byte)REG.red_gain_hi, (byte)(Convert.ToInt32(textBox_set_rgain.Text, 16) >> 8));
            WriteReg((byte)REG.red_gain_lo, (byte)(Convert.ToInt32(textBox_set_rgain.Text, 16) & 0xff));
            WriteReg((byte)REG.blue_gain_hi, (byte)(Convert.ToInt32(textBox_set_bgain.Text, 16) >> 8));
            WriteReg((byte)REG.blue_gain_lo, (byte)(Convert.ToInt32(textBox_set_bgain.Text, 16) & 0xff));
            // The coefficients go in matrix order, row by row: rr, rg, rb to ccm_11 to ccm_13,
            // then the g and b rows.
            WriteReg((byte)REG.ccm_11, (byte)Convert.ToInt32(textBox_set_rr.Text,16));
            WriteReg((byte)REG.ccm_12, (byte)Convert.ToInt32(textBox_set_rg.Text, 16));
            WriteReg((byte)REG.ccm_13, (byte)Convert.ToInt32(textBox_set_rb.Text, 16));
            WriteReg((byte)REG.ccm_21, (byte)Convert.ToInt32(textBox_set_gr.Text, 16));
            WriteReg((byte)REG.ccm_22, (byte)Convert.ToInt32(textBox_set_gg.Text, 16));
            WriteReg((byte)REG.ccm_23, (byte)Convert.ToInt32(textBox_set_gb.Text, 16));
            WriteReg((byte)REG.ccm_31, (byte)Convert.ToInt32(textBox_set_br.Text, 16));
            WriteReg((byte)REG.ccm_32, (byte)Convert.ToInt32(textBox_set_bg.Text, 16));
            WriteReg((byte)REG.ccm_33, (byte)Convert.ToInt32(textBox_set_bb.Text, 16));

        }

        private void textBox_password_Click(object sender, EventArgs e)
        {
            // Clicking the box empties it, so the next entry starts from empty text.
            textBox_password.Text = "";
        }
    }
}

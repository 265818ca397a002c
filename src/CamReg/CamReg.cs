/*
 * Gathers the camera's register map for the tool. It holds string tables that label the choices of
 * several settings, byte constants that name register addresses and command codes, and a 256-entry
 * array that mirrors the register file. Nothing here performs bus access. The comments on the save
 * commands tie them to the save register and to the password registers. Because every address is a
 * byte, the register array has a slot for each possible one, so any constant here indexes it
 * without a range check.
 */
using System;

namespace CamReg
{
    public class Camreg
    {
        /// <summary>
        /// Each table is a readonly field: the array reference is fixed, but any caller can still
        /// reassign its elements.
        /// </summary>
        public static readonly string[] aex_mode = new string[] { "Automatic", "Manual" };
        public static readonly string[] aex_flicker = new string[] { "OFF", "50Hz", "60Hz", "Automatic" };
        /// <summary>
        /// gamma0 and gamma1 hold the same 14 labels: twelve fixed values from 0.45 to 1.00 in
        /// steps of 0.05, then two custom entries at indices 12 and 13.
        /// </summary>
        public static readonly string[] gamma0 = new string[] { "0.45", "0.50", "0.55", "0.60", "0.65", "0.70", "0.75", "0.80", "0.85", "0.90", "0.95", "1.00", "Custom gamma 1", "Custom gamma 2" };
        public static readonly string[] gamma1 = new string[] { "0.45", "0.50", "0.55", "0.60", "0.65", "0.70", "0.75", "0.80", "0.85", "0.90", "0.95", "1.00", "Custom gamma 1", "Custom gamma 2" };
        /// <summary>
        /// 31 shutter labels, ordered from the longest, 1/50 at index 0, to the shortest, 1/20000
        /// at index 30.
        /// </summary>
        public static readonly string[] aex_fixed_shutter = new string[] { "1/50", "1/60", "1/70", "1/75", "1/80", "1/90", "1/100", "1/120", "1/150", "1/180", "1/200", "1/250", "1/300", "1/400", "1/500", "1/600", "1/700", "1/750", "1/800", "1/900", "1/1000", "1/2000", "1/3000", "1/4000", "1/5000", "1/6000", "1/7000", "1/8000", "1/9000", "1/10000", "1/20000" };
        public static readonly string[] awb_mode = new string[] { "Automatic", "Manual", "Push to White (auto)", "Push to White (manual)", "Push to White finished (RO)" };
        public static readonly string[] lsc_mode = new string[] { "OFF", "Manual", "Automatic" };
        public static readonly string[] awb_ratio_mode = new string[] { "Manual", "Automatic" };
        public static readonly string[] ccm_select = new string[] { "Low temperature", "Mid temperature", "High temperature", "Manual" };
        public static readonly string[] AR = new string[] { "4:3", "16:9", "Fullscreen" };
        /// <summary>
        /// Zoom labels step by 0.5, from 1x at index 0 to 3.5x at index 5. AR, xpan and ypan hold
        /// three labels each.
        /// </summary>
        public static readonly string[] zoom = new string[] { "1x", "1.5x", "2x", "2.5x", "3x", "3.5x" };
        public static readonly string[] xpan = new string[] { "Left", "Middle", "Right" };
        public static readonly string[] ypan = new string[] { "Top", "Middle", "Bottom" };
        
        // Camera registers
        public const byte REG_DUMMY = 0x00;
        /// <summary>
        /// Register constants are const, so their values are compiled into every caller; a change
        /// here reaches another assembly only after that assembly is rebuilt. Addresses 0x01 to
        /// 0x64 run without gaps.
        /// </summary>
        public const byte REG_BRIGHTNESS = 0x01;
        public const byte REG_CONTRAST = 0x02;
        public const byte REG_MIRROR_FLIP = 0x03;
        public const byte REG_GAMMA0 = 0x04;
        public const byte REG_GAMMA0_BC = 0x05;
        public const byte REG_GAMMA1 = 0x06;
        public const byte REG_GAMMA1_BC = 0x07;
        public const byte REG_SATURATION = 0x08;
        public const byte REG_HUE = 0x09;
        public const byte REG_AEX_REFERENCE = 0x0a;
        public const byte REG_AEX_UPSPEED = 0x0b;
        public const byte REG_AEX_DOWNSPEED = 0x0c;
        public const byte REG_AEX_HYSTERESIS = 0x0d;
        public const byte REG_AEX_DIG_GAIN_LIM = 0x0e;
        public const byte REG_AEX_ANA_GAIN_LIM = 0x0f;
        public const byte REG_AEX_MODE = 0x10;
        public const byte REG_AEX_GAIN = 0x11;
        public const byte REG_AEX_SHUTTER_FINE = 0x12;
        public const byte REG_AEX_SHUTTER_FIXED = 0x13;
        public const byte REG_FLICKER = 0x14;
        public const byte REG_BLC_MODE_SHOW = 0x15;
        public const byte REG_BLC_GAIN_WEIGHT = 0x16;
        public const byte REG_BLC_WINDOW_POS_HOR = 0x17;
        public const byte REG_BLC_WINDOW_POS_VER = 0x18;
        public const byte REG_BLC_WINDOW_SIZE_HOR = 0x19;
        public const byte REG_BLC_WINDOW_SIZE_VER = 0x1a;
        public const byte REG_AWB_MODE = 0x1b;
        public const byte REG_AWB_WIN_SH = 0x1c;
        public const byte REG_AWB_X = 0x1d;
        public const byte REG_AWB_Y = 0x1e;
        public const byte REG_AWB_XSIZE = 0x1f;
        public const byte REG_AWB_YSIZE = 0x20;
        public const byte REG_AWB_SPEED = 0x21;
        public const byte REG_AWB_HYST = 0x22;
        /// <summary>
        /// Each _H and _L pair sits at consecutive addresses with _H first; for example,
        /// REG_AWB_RG_H is 0x23 and REG_AWB_RG_L is 0x24.
        /// </summary>
        public const byte REG_AWB_RG_H = 0x23;
        public const byte REG_AWB_RG_L = 0x24;
        public const byte REG_AWB_GG_H = 0x25;
        public const byte REG_AWB_GG_L = 0x26;
        public const byte REG_AWB_BG_H = 0x27;
        public const byte REG_AWB_BG_L = 0x28;
        public const byte REG_AWB_RAT_MODE = 0x29;
        public const byte REG_AWB_RG_RAT = 0x2a;
        public const byte REG_AWB_BG_RAT = 0x2b;
        public const byte REG_CC_EN = 0x2c;
        /// <summary>
        /// Nine consecutive registers, 0x2d to 0x35, named row by row from M11 to M33.
        /// </summary>
        public const byte REG_CCR_M11 = 0x2d;
        public const byte REG_CCR_M12 = 0x2e;
        public const byte REG_CCR_M13 = 0x2f;
        public const byte REG_CCR_M21 = 0x30;
        public const byte REG_CCR_M22 = 0x31;
        public const byte REG_CCR_M23 = 0x32;
        public const byte REG_CCR_M31 = 0x33;
        public const byte REG_CCR_M32 = 0x34;
        public const byte REG_CCR_M33 = 0x35;
        public const byte REG_LSC_EN = 0x36;
        public const byte REG_LSC_RG = 0x37;
        public const byte REG_LSC_GG1 = 0x38;
        public const byte REG_LSC_GG2 = 0x39;
        public const byte REG_LSC_BG = 0x3a;
        public const byte REG_LSC_SC = 0x3b;
        public const byte REG_LSC_X = 0x3c;
        public const byte REG_LSC_Y = 0x3d;
        public const byte REG_EDGE_MODE = 0x3e;
        public const byte REG_EDGE_GAIN = 0x3f;
        public const byte REG_NOISE_BLF = 0x40;
        public const byte REG_NOISE_NF = 0x41;
        public const byte REG_NOISE_DPC = 0x42;
        public const byte REG_DC_EN = 0x43;
        public const byte REG_DC_LVL = 0x44;
        public const byte REG_ZOOM = 0x45;
        public const byte REG_XPAN = 0x46;
        public const byte REG_YPAN = 0x47;
        public const byte REG_TP_CTRL = 0x48;
        public const byte REG_TP_R = 0x49;
        public const byte REG_TP_G1 = 0x4a;
        public const byte REG_TP_G2 = 0x4b;
        public const byte REG_TP_B = 0x4c;
        public const byte REG_TP_RGB = 0x4d;
        /// <summary>
        /// Laid out like REG_AWB_RG_H to REG_AWB_BG_L: six consecutive registers with _H first, at
        /// 0x4e to 0x53.
        /// </summary>
        public const byte REG_GET_AWB_RG_H = 0x4e;
        public const byte REG_GET_AWB_RG_L = 0x4f;
        public const byte REG_GET_AWB_GG_H = 0x50;
        public const byte REG_GET_AWB_GG_L = 0x51;
        public const byte REG_GET_AWB_BG_H = 0x52;
        public const byte REG_GET_AWB_BG_L = 0x53;
        public const byte REG_ENC_SYNC = 0x54;
        public const byte REG_ENC_BLANK = 0x55;
        public const byte REG_ENC_PED = 0x56;
        public const byte REG_ENC_BURST = 0x57;
        public const byte REG_ENC_Y = 0x58;
        public const byte REG_ENC_U = 0x59;
        public const byte REG_ENC_V = 0x5a;
        public const byte REG_ENC_SC = 0x5b;

        // OSD
        public const byte REG_STATUS_CONTROL = 0x00;
        /// <summary>
        /// REG_STATUS_CONTROL and REG_STATUS_RESULT both equal 0x00, the same address as REG_DUMMY,
        /// and differ from REG_STATUS at 0xFA.
        /// </summary>
        public const byte REG_STATUS_RESULT = 0x00;
        
        /// <summary>
        /// REG_OSD_EN at 0x5c is followed by four pairs, each REG_OSDn directly followed by
        /// REG_OSDn_tr, ending at 0x64.
        /// </summary>
        public const byte REG_OSD_EN = 0x5c;
        public const byte REG_OSD0 = 0x5d;
        public const byte REG_OSD0_tr = 0x5e;
        public const byte REG_OSD1 = 0x5f;
        public const byte REG_OSD1_tr = 0x60;
        public const byte REG_OSD2 = 0x61;
        public const byte REG_OSD2_tr = 0x62;
        public const byte REG_OSD3 = 0x63;
        public const byte REG_OSD3_tr = 0x64;

        /// <summary>
        /// No constant names 0x65 to 0xEA, though the register array keeps slots for them. The
        /// upper block has further gaps at 0xEC, 0xED, 0xF4, 0xF5 and 0xF9.
        /// </summary>
        public const byte REG_UPGRADER = 0xEB;
        /// <summary>
        /// Minor sits at the lower address and major directly after it, the same order as
        /// REG_MICRO_SW_VERSION_MINOR and _MAJOR at 0xFE and 0xFF.
        /// </summary>
        public const byte REG_NVM_VERSION_MINOR = 0xEE;
        public const byte REG_NVM_VERSION_MAJOR = 0xEF;
        public const byte REG_SAVE_RESTART = 0xF0;
        public const byte REG_CAMERA_TYPE = 0xF1;
        public const byte REG_CAMERA_FRAMERATE = 0xF2;
        public const byte REG_CAMERA_MODEL = 0xF3;
        public const byte REG_I2C_ADDRESS = 0xF6;
        public const byte REG_I2C_CONTROL = 0xF7;
        public const byte REG_BOOTLOAD = 0xF8;
        public const byte REG_STATUS = 0xFA;
        public const byte REG_MICRO_SW_STATUS = 0xFB;
        /// <summary>
        /// LSB at 0xFC comes before MSB at 0xFD; the save-command comments below say the factory
        /// commands need both.
        /// </summary>
        public const byte REG_PASSWORD_LSB = 0xFC;
        public const byte REG_PASSWORD_MSB = 0xFD;
        public const byte REG_MICRO_SW_VERSION_MINOR = 0xFE;
        public const byte REG_MICRO_SW_VERSION_MAJOR = 0xFF;

        //---------------------
        // Save commands to REG_SAVE register
        //---------------------
        // Save the content of register file in User Memory
        public const byte SAVE_USER_REG = 0x01;
        // Save the calibration values of USER registers in User Memory
        public const byte SAVE_USER_CAL = 0x02;
        // Save the content of the register file in Factory Memory (password needed
        // in REG_PASSWORD_MSB and REG_PASSWORD_LSB)
        public const byte SAVE_FACTORY_REG = 0x03;
        // Save the calibration values of USER registers in Factory Memory
        // (password needed in REG_PASSWORD_MSB and REG_PASSWORD_LSB)
        public const byte SAVE_FACTORY_CAL = 0x04;
        // Copy the default values (input by MFC) in User Memory
        public const byte RESET_USER_REG = 0x05;
        // Copy the FACTORY values (stored in Factory Mem) in User Memory
        // (password needed in REG_PASSWORD_MSB and REG_PASSWORD_LSB)
        public const byte RESET_FACTORY_REG = 0x06;
        // Recover the content of register file from User Memory
        public const byte RECOVER_USER_REG = 0x07;
        // Recover the calibration values of USER registers from User Memory
        public const byte RECOVER_USER_CAL = 0x08;

        // Reboot the microprocessor
        public const byte REBOOT_CAMERA = 0x99;
        /// <summary>
        /// The two reboot values, 0x99 and 0xA5, lie outside the 0x01 to 0x08 range used by the
        /// save commands above.
        /// </summary>
        public const byte REBOOT_BOOTLOADER = 0xA5;

        /// <summary>
        /// 256 entries, one per byte address from 0x00 to 0xFF. It is a single static array, so
        /// every reader and writer in the program shares the same contents.
        /// </summary>
        public static byte[] register = new byte[256]; // I2C register file
    } // Class
} // Namespace

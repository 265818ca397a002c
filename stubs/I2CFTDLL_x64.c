/*
 * Stand-in for the I2C USB dongle (I2CFTDLL_x64.dll) and the camera behind it.
 *
 * This is not the dongle's library: it is a plain stand-in, built with gcc into a shared object
 * named I2CFTDLL_x64.dll, so that the tool and its tests run without the hardware. It holds one
 * simulated camera in memory for the life of the process and answers only the frames that
 * src/CamIf, src/SPIFlash and src/pctool_gui send. Timing, busy states and passwords are not
 * simulated.
 *
 * Both checksums (SPI flash range and microcontroller image) are CRC-16/CCITT-FALSE:
 * polynomial 0x1021, start value 0xFFFF, no reflection, no final XOR.
 */
#include <string.h>

#define CAMERA_ADDRESS 0x70
#define SPI_SIZE (16u * 1024u * 1024u)
#define MCU_SIZE 0x10000u
#define MCU_CRC_ADDRESS 0xF3F0u

enum mode { NORMAL, UPGRADER, BOOTLOADER };

static int powered, opened;
static enum mode mode;
static unsigned char reg[256];
static unsigned char nvm[4][256];
static unsigned char spi[SPI_SIZE];
static unsigned char mcu[MCU_SIZE];
static const unsigned char serial[16] = {
    0x53, 0x54, 0x41, 0x4e, 0x44, 0x2d, 0x49, 0x4e, 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07};

/* What the next plain read (no sub-address) returns: a flash chunk or a CRC. */
static unsigned char pending[256];
static unsigned pending_size;

static unsigned short crc16(const unsigned char *data, unsigned long size)
{
    unsigned short crc = 0xFFFF;
    while (size--) {
        crc ^= (unsigned short)(*data++ << 8);
        for (int bit = 0; bit < 8; bit++)
            crc = (crc & 0x8000) ? (unsigned short)((crc << 1) ^ 0x1021) : (unsigned short)(crc << 1);
    }
    return crc;
}

static void set_pending_crc(unsigned short crc)
{
    pending[0] = crc & 0xff;
    pending[1] = crc >> 8;
    pending_size = 2;
}

/* Loads the register file from an NVM page; the version and status registers stay the camera's. */
static void load_page(int page)
{
    memcpy(reg, nvm[page], sizeof reg);
    reg[0xEE] = 0;    /* NVM version minor */
    reg[0xEF] = 1;    /* NVM version major */
    reg[0xFE] = 2;    /* microcontroller version minor */
    reg[0xFF] = 1;    /* microcontroller version major */
    reg[0xF0] = 0;
    reg[0xFA] = mode == UPGRADER;
}

/* Power-up: every NVM page holds the same mid-scale defaults, the flashes are erased. */
static void power_up(void)
{
    static const unsigned char defaults[][2] = {
        {0x01, 0x80}, {0x02, 0x80}, {0x08, 0x80}, {0x09, 0x80}, {0x0a, 0x80}, {0x0b, 0x10},
        {0x0c, 0x10}, {0x0d, 0x08}, {0x0e, 0x40}, {0x0f, 0x40}, {0x21, 0x10}, {0x22, 0x08},
        {0x23, 0x01}, {0x25, 0x01}, {0x27, 0x01}, {0x2a, 0x80}, {0x2b, 0x80}, {0x3f, 0x20}};
    for (unsigned i = 0; i < sizeof defaults / sizeof defaults[0]; i++)
        for (int page = 0; page < 4; page++)
            nvm[page][defaults[i][0]] = defaults[i][1];
    memset(spi, 0xFF, sizeof spi);
    memset(mcu, 0xFF, sizeof mcu);
    mode = NORMAL;
    load_page(0);
    powered = 1;
}

static unsigned addr24(const unsigned char *p) { return p[0] | p[1] << 8 | (unsigned)p[2] << 16; }

static int write_register(unsigned char address, unsigned char value)
{
    reg[address] = value;
    if (address == 0xEB && value == 130) {
        mode = UPGRADER;
        reg[0xFA] = 1;
    } else if (address == 0xF0) {
        switch (value) {
        case 0x07: load_page(0); break;
        case 0x08: load_page(1); break;
        case 0x06: memcpy(nvm[0], nvm[2], sizeof nvm[0]); load_page(0); break;
        case 0x99: mode = NORMAL; load_page(0); break;
        case 0xA5: mode = BOOTLOADER; reg[0xF0] = 0; break;
        }
    }
    return 0;
}

/* A write frame: command byte, then its arguments. Returns 0 when the camera acknowledges. */
static int camera_write(const unsigned char *d, unsigned size)
{
    if (size == 1 && d[0] == 0x00)
        return 0;
    if (size == 3 && d[0] == 0x30)
        return write_register(d[1], d[2]);
    if (size >= 3 && d[0] == 0x50 && d[1] < 4 && d[2] + size - 3 <= 256) {
        memcpy(&nvm[d[1]][d[2]], d + 3, size - 3);
        return 0;
    }
    if (mode == UPGRADER) {
        if (size >= 4 && d[0] == 0x40 && addr24(d + 1) + size - 4 <= SPI_SIZE) {
            memcpy(&spi[addr24(d + 1)], d + 4, size - 4);
            return 0;
        }
        if (size == 5 && d[0] == 0x41 && addr24(d + 1) + d[4] <= SPI_SIZE) {
            memcpy(pending, &spi[addr24(d + 1)], d[4]);
            pending_size = d[4];
            return 0;
        }
        if (size == 2 && d[0] == 0x42) {
            memset(spi, 0xFF, sizeof spi);
            return 0;
        }
        if (size == 7 && d[0] == 0x47 && addr24(d + 1) <= addr24(d + 4) && addr24(d + 4) < SPI_SIZE) {
            set_pending_crc(crc16(&spi[addr24(d + 1)], addr24(d + 4) - addr24(d + 1) + 1));
            return 0;
        }
    }
    if (mode == BOOTLOADER) {
        unsigned address = size >= 3 ? (unsigned)(d[1] | d[2] << 8) : 0;
        if (size >= 3 && d[0] == 0x38 && address + size - 3 <= MCU_SIZE) {
            memcpy(&mcu[address], d + 3, size - 3);
            return 0;
        }
        if (size >= 1 && d[0] == 0x41) {
            set_pending_crc(crc16(mcu, MCU_CRC_ADDRESS));
            return 0;
        }
        if (size == 2 && d[0] == 0x44) {
            memset(mcu, 0xFF, sizeof mcu);
            return 0;
        }
        if (size == 2 && d[0] == 0x46) {
            mode = NORMAL;
            load_page(0);
            return 0;
        }
    }
    return 1;
}

/* A read frame: the sub-address bytes name what is read. Returns 0 when answered. */
static int camera_read(const unsigned char *s, unsigned sub_size, unsigned char *out, unsigned size)
{
    if (sub_size == 0) {
        if (size > pending_size)
            return 1;
        memcpy(out, pending, size);
        pending_size = 0;
        return 0;
    }
    if (sub_size == 2 && s[0] == 0x31 && size == 1) {
        out[0] = reg[s[1]];
        return 0;
    }
    if (sub_size == 4 && s[0] == 0x51 && s[1] < 4 && s[2] + s[3] <= 256 && size == s[3]) {
        memcpy(out, &nvm[s[1]][s[2]], size);
        return 0;
    }
    if (s[0] == 0x61 && size <= sizeof serial) {
        memcpy(out, serial, size);
        return 0;
    }
    if (mode == UPGRADER && sub_size == 2 && s[0] == 0x43 && size == 3) {
        /* 0x9F: manufacturer, memory type, capacity (2^24 bytes); 0x90: manufacturer, device. */
        const unsigned char jedec[3] = {0x5A, 0x40, 0x18}, device[3] = {0x5A, 0x17, 0x00};
        memcpy(out, s[1] == 0x9F ? jedec : device, 3);
        return 0;
    }
    if (mode == UPGRADER && s[0] == 0x45 && size == 2) {
        out[0] = out[1] = 0;
        return 0;
    }
    if (mode == BOOTLOADER && s[0] == 0x47 && size == 2) {
        out[0] = 165;
        out[1] = 90;
        return 0;
    }
    if (mode == BOOTLOADER && sub_size == 4 && s[0] == 0x39 && (unsigned)(s[1] | s[2] << 8) + size <= MCU_SIZE) {
        memcpy(out, &mcu[s[1] | s[2] << 8], size);
        return 0;
    }
    return 1;
}

int i2cList(void)
{
    if (!powered)
        power_up();
    return 1;
}

int i2cOpen(unsigned char device_number, unsigned int speed, unsigned short retries)
{
    (void)speed;
    (void)retries;
    if (!powered)
        power_up();
    if (device_number != 0 || opened)
        return 1;
    opened = 1;
    return 0;
}

int i2cClose(unsigned char device_number)
{
    if (device_number != 0 || !opened)
        return 1;
    opened = 0;
    return 0;
}

int i2cRead(unsigned char device_number, unsigned char deviceaddress, unsigned char subaddresssize,
            unsigned char *psubaddress, unsigned char readsize, unsigned char *preadbuf)
{
    if (device_number != 0 || !opened || deviceaddress != CAMERA_ADDRESS)
        return 1;
    return camera_read(psubaddress, subaddresssize, preadbuf, readsize);
}

int i2cWrite(unsigned char device_number, unsigned char deviceaddress, unsigned char subaddresssize,
             unsigned char *psubaddress, unsigned char writesize, unsigned char *pwritebuf)
{
    (void)subaddresssize;
    (void)psubaddress;
    if (device_number != 0 || !opened || deviceaddress != CAMERA_ADDRESS)
        return 1;
    return camera_write(pwritebuf, writesize);
}

int i2cPing(unsigned char device_number, unsigned char deviceaddress)
{
    return device_number == 0 && opened && deviceaddress == CAMERA_ADDRESS;
}

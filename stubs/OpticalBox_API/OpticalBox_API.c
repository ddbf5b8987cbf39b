/*
 * Plain stand-in for the optical box's native API (OpticalBox_API) and for the box behind it,
 * used where neither is present: the tests build it as a shared library on Linux. It keeps one
 * box's state in memory, opens no socket and ignores the instance number. Each export has the
 * signature of its declaration in src/app_code/wrapper64.cs: a returned bool is one byte, the
 * bool argument of APIScreenControl a 4-byte int. Calls while not connected, or on a channel,
 * sensor or register the box lacks, fail.
 */
#include <arpa/inet.h>
#include <math.h>
#include <stdbool.h>
#include <stdint.h>
#include <string.h>

#define CHANNELS 4

static bool connected;
static uint16_t type;
static int board_sn;
static uint16_t registers[6][256];
static uint16_t voa_code[CHANNELS], switch_2x2[CHANNELS], switch_mems[CHANNELS], switch_lbmm[CHANNELS];
/* Code to dB, highest power first: 0.01 dB a code, as the API documents the VOA. */
static double voa_calib[CHANNELS][4] = {{0, 0, 0.01, 0}, {0, 0, 0.01, 0}, {0, 0, 0.01, 0}, {0, 0, 0.01, 0}};
/* mW per power count: the unattenuated 10000 counts read as 1 mW. */
static double tap_calib[CHANNELS] = {1e-4, 1e-4, 1e-4, 1e-4};
/* Board, VOA, WSS and optical switch sensors. */
static const double temperature[4] = {35.0, 33.5, 31.0, 30.5};

static bool channel(uint16_t index)
{
    return connected && index < CHANNELS;
}

bool APIConnect(uint8_t instance, const char *ip)
{
    struct in_addr address;
    if (ip == NULL || inet_pton(AF_INET, ip, &address) != 1)
        return false;
    connected = true;
    return true;
}

bool APIDisconnect(uint8_t instance)
{
    bool was_connected = connected;
    connected = false;
    return was_connected;
}

int APIReadBoardID(uint8_t instance)
{
    return connected ? 1 : -1;
}

int APIReadBoardSN(uint8_t instance)
{
    return connected ? board_sn : -1;
}

int APIWriteBoardSN(uint8_t instance, int sn)
{
    if (!connected)
        return -1;
    board_sn = sn;
    return 0;
}

int APIReadSerialNumber(uint8_t instance, uint64_t *sn, int *sn_version)
{
    if (!connected)
        return -1;
    *sn = (uint64_t)board_sn;
    *sn_version = 1;
    return 0;
}

double APIReadFirmwareRevision(uint8_t instance)
{
    return connected ? 1.0 : -1.0;
}

bool APIAccessBoardRegister(uint8_t instance, uint8_t read_write, uint16_t index, uint16_t reg, uint16_t *data)
{
    if (!connected || index >= 6 || reg >= 256 || read_write > 1)
        return false;
    if (read_write == 0)
        *data = registers[index][reg];
    else
        registers[index][reg] = *data;
    return true;
}

double APITempRead(uint8_t instance, int index)
{
    return connected && index >= 0 && index < 4 ? temperature[index] : NAN;
}

static bool set_channel(uint16_t *values, uint16_t index, uint16_t value)
{
    if (!channel(index))
        return false;
    values[index] = value;
    return true;
}

static bool read_channel(const uint16_t *values, uint16_t index, uint16_t *value)
{
    if (!channel(index))
        return false;
    *value = values[index];
    return true;
}

bool APISwicthSelect_2x2(uint8_t instance, uint16_t index, uint16_t status) { return set_channel(switch_2x2, index, status); }
bool APISwicthSelect_MEMS_1x4(uint8_t instance, uint16_t index, uint16_t status) { return set_channel(switch_mems, index, status); }
bool APISwicthSelect_LBMM_1x4(uint8_t instance, uint16_t index, uint16_t status) { return set_channel(switch_lbmm, index, status); }
bool APIReadSwicthSelect_2x2(uint8_t instance, uint16_t index, uint16_t *status) { return read_channel(switch_2x2, index, status); }
bool APIReadSwicthSelect_MEMS_1x4(uint8_t instance, uint16_t index, uint16_t *status) { return read_channel(switch_mems, index, status); }
bool APIReadSwicthSelect_LBMM_1x4(uint8_t instance, uint16_t index, uint16_t *status) { return read_channel(switch_lbmm, index, status); }

bool APIReadOpticalPower(uint8_t instance, uint16_t index, uint16_t *power)
{
    if (!channel(index))
        return false;
    /* The full input of 10000 counts, less the VOA's 0.01 dB a code. */
    *power = (uint16_t)lround(10000 * pow(10, -voa_code[index] / 1000.0));
    return true;
}

bool APISetVOAAttenuation(uint8_t instance, uint16_t index, uint16_t attenuation)
{
    return attenuation <= 4095 && set_channel(voa_code, index, attenuation);
}

bool APIReadVOAAttenuation(uint8_t instance, uint16_t index, uint16_t *attenuation)
{
    return read_channel(voa_code, index, attenuation);
}

bool APIReadTypeFromEEPROM(uint8_t instance, uint16_t *value)
{
    if (!connected)
        return false;
    *value = type;
    return true;
}

bool APIWriteTypeToEEPROM(uint8_t instance, uint16_t value)
{
    if (!connected)
        return false;
    type = value;
    return true;
}

bool APIReadVOACalibration(uint8_t instance, uint16_t index, double *calib)
{
    if (!channel(index))
        return false;
    memcpy(calib, voa_calib[index], sizeof voa_calib[index]);
    return true;
}

bool APIWriteVOACalibration(uint8_t instance, uint16_t index, const double *calib)
{
    if (!channel(index))
        return false;
    memcpy(voa_calib[index], calib, sizeof voa_calib[index]);
    return true;
}

bool APIReadTAPCalibration(uint8_t instance, uint16_t index, double *calib)
{
    if (!channel(index))
        return false;
    *calib = tap_calib[index];
    return true;
}

bool APIWriteTAPCalibration(uint8_t instance, uint16_t index, double calib)
{
    if (!channel(index))
        return false;
    tap_calib[index] = calib;
    return true;
}

bool APIScreenControl(uint8_t instance, uint16_t index, int enable)
{
    /* Index 0 is the screen, 1 the LED; the stand-in has neither to light. */
    return connected && index <= 1;
}

/* Stands in for the USB debugger device and its driver DLL UsbHid.dll (built as libUsbHid.so): a simulated target answering the host's 65-byte reports. */
#include <stdint.h>
#include <string.h>
#include <pthread.h>

#define ROM_BYTES 0x20000 /* 64K words */
#define RAM_SIZE 0x10000
#define EE_SIZE 0x1000
#define MAX_BP 29

static uint8_t rom[ROM_BYTES], ram[RAM_SIZE], ee[EE_SIZE], pending[65], rx[65];
static uint32_t pc, running, code_len, code_ptr, ee_ptr, read_state, last_error, has_pending, nbp;
static uint16_t crc, bps[MAX_BP];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

/* CRC-16/MODBUS: reflected poly 0xA001, init 0xFFFF, no final xor */
static uint16_t crc16(uint16_t c, const uint8_t *p, uint32_t n)
{
    while (n--)
    {
        c ^= *p++;
        for (int i = 0; i < 8; i++)
            c = (c & 1) ? (c >> 1) ^ 0xA001 : c >> 1;
    }
    return c;
}

static uint32_t get32(const uint8_t *p) { return p[0] | p[1] << 8 | p[2] << 16 | (uint32_t)p[3] << 24; }
static void put32(uint8_t *p, uint32_t v) { p[0] = v; p[1] = v >> 8; p[2] = v >> 16; p[3] = v >> 24; }

static void reply(uint8_t type, uint8_t id)
{
    memset(pending, 0, sizeof pending);
    pending[1] = 0x25; pending[2] = 0xDA; pending[3] = type; pending[4] = id;
    has_pending = 1;
}

/* words of downloaded code; execution wraps inside them (the whole ROM before any download) */
static uint32_t words(void) { return code_ptr ? (code_ptr + 1) / 2 : ROM_BYTES / 2; }
static uint32_t dist(uint32_t a) { uint32_t w = words(); return (a % w + w - pc - 1) % w + 1; }

/* run until the nearest breakpoint or target ahead of pc; with neither the target keeps running */
static void go(int32_t target)
{
    uint32_t best = target >= 0 ? dist(target) : words() + 1;
    for (uint32_t i = 0; i < nbp; i++)
        if (dist(bps[i]) < best) best = dist(bps[i]);
    running = best > words();
    if (!running) pc = (pc + best) % words();
}

static void handle(const uint8_t *q)
{
    const uint8_t *d = q + 5;
    uint32_t a = d[0] | d[1] << 8, n = d[2] | d[3] << 8, i;
    if (q[3] == 2) return; /* host ack: no reply */
    if (q[3] == 0 && q[4] == 0x1D) /* EEPROM data: the bytes of the last C3, from its address on */
    {
        for (i = 0; i < q[5] && i < 58; i++) ee[ee_ptr++ % EE_SIZE] = q[6 + i];
        reply(2, 1);
        return;
    }
    if (q[3] == 0)
    {
        for (i = 0; q[4] == 1 && i < q[5] && i < 58 && code_ptr < ROM_BYTES; i++, code_ptr++)
        {
            if (code_ptr < code_len) crc = crc16(crc, &q[6 + i], 1);
            rom[code_ptr] = q[6 + i];
        }
        reply(2, 1);
        pending[5] = crc; pending[6] = crc >> 8;
        return;
    }
    switch (q[4])
    {
    case 0xA0: code_len = get32(d); code_ptr = 0; crc = 0xFFFF; reply(2, 1); break;
    case 0xB3:
        for (i = 0; i < d[0] && i < 27; i++)
        {
            uint32_t w = (get32(d + 1) + i) % (ROM_BYTES / 2);
            rom[2 * w] = d[5 + 2 * i]; rom[2 * w + 1] = d[6 + 2 * i];
        }
        reply(2, 1);
        crc = crc16(0xFFFF, d, 59); pending[5] = crc; pending[6] = crc >> 8;
        break;
    case 0xA1:
        for (nbp = 0; nbp < d[0] && nbp < MAX_BP; nbp++) bps[nbp] = d[1 + 2 * nbp] | d[2 + 2 * nbp] << 8;
        reply(2, 1); break;
    case 0xA2: pc = (pc + 1) % words(); running = 0; reply(2, 1); break;
    case 0xA3: go(-1); reply(2, 1); break;
    case 0xA4: go(a); reply(2, 1); break;
    case 0xA9: running = 0; reply(2, 1); break;
    case 0xAA: pc = a; running = 0; reply(2, 1); break;
    case 0xA7:
        if (running) pc = (pc + 1) % words();
        reply(0, 0x11); pending[5] = !running; break;
    case 0xBA: reply(0, 0xBA); pending[5] = pc; pending[6] = pc >> 8; break;
    case 0xA6: case 0xC2:
        reply(0, q[4]); pending[5] = n = n > 58 ? 58 : n;
        for (i = 0; i < n; i++) pending[6 + i] = q[4] == 0xA6 ? ram[(a + i) % RAM_SIZE] : ee[(a + i) % EE_SIZE];
        break;
    case 0xAB: for (i = 0; i < n; i++) ram[(a + i) % RAM_SIZE] = d[4]; reply(2, 1); break;
    case 0xC3: ee_ptr = a; reply(2, 1); break;
    case 0xC5: memset(ee, 0xFF, EE_SIZE); reply(2, 1); break;
    case 0xB1:
        reply(0, 0xB1); a = get32(d) * 2;
        for (i = 0; i < 2u * (d[4] > 29 ? 29 : d[4]); i++) pending[5 + i] = rom[(a + i) % ROM_BYTES];
        break;
    case 0xAF: case 0xBD: reply(2, 1); put32(pending + 5, 1); break;
    case 0xAC: reply(2, 1); put32(pending + 5, 1); strcpy((char *)pending + 9, "UsbHid stand-in 1.0"); break;
    case 0xBE: reply(2, 1); put32(pending + 5, 1); strcpy((char *)pending + 9, "Simulator stand-in 1.0"); break;
    case 0xB0: reply(2, 1); memcpy(pending + 9, "STANDIN00001", 12); break;
    case 0xC4: reply(2, 1); memcpy(pending + 9, "SIM-STANDIN-000000000000000001", 30); break;
    case 0xAE: reply(2, 1); pending[5] = 1; break;
    default: reply(2, 1); break;
    }
}

/* moves the device's reply into the receive buffer; no reply reads as a read timeout (3) */
static void receive(void)
{
    if (has_pending) memcpy(rx, pending, sizeof rx);
    read_state = last_error = has_pending ? 0 : 3;
    has_pending = 0;
}

/* opening the device powers it up afresh: erased ROM/EEPROM, cleared RAM, PC 0, halted, no breakpoints */
int32_t HID_Init(uint32_t pid, uint32_t vid)
{
    if (pid != 0x5751 || vid != 0x0484) return 0;
    pthread_mutex_lock(&lock);
    memset(rom, 0xFF, sizeof rom); memset(ee, 0xFF, sizeof ee); memset(ram, 0, sizeof ram); memset(rx, 0, sizeof rx);
    pc = running = code_len = code_ptr = read_state = last_error = has_pending = nbp = 0;
    pthread_mutex_unlock(&lock);
    return 1;
}

int32_t HID_Destroy(void) { return 1; }

uint32_t HID_SendPackage(uint8_t *dat, int32_t sync)
{
    pthread_mutex_lock(&lock);
    handle(dat);
    if (sync) receive();
    pthread_mutex_unlock(&lock);
    return 65;
}

uint32_t HID_RevData(void)
{
    pthread_mutex_lock(&lock);
    receive();
    uint32_t got = read_state ? 0 : 65;
    pthread_mutex_unlock(&lock);
    return got;
}

void HID_GetRevData(uint8_t *dat)
{
    pthread_mutex_lock(&lock);
    memcpy(dat, rx, sizeof rx);
    pthread_mutex_unlock(&lock);
}

void HID_ResetParameters(void)
{
    pthread_mutex_lock(&lock);
    has_pending = read_state = last_error = 0;
    pthread_mutex_unlock(&lock);
}

/* the stand-in answers at once, so timeouts and transfer counts have nothing to change */
void HID_SetReadTimeout(uint32_t ms) { (void)ms; }
void HID_SetWriteTimeout(uint32_t ms) { (void)ms; }
void HID_SetReadNumber(uint32_t n) { (void)n; }
void HID_SetWriteNumber(uint32_t n) { (void)n; }
uint32_t HID_GetWriteState(void) { return 0; }
uint32_t HID_GetReadState(void) { return read_state; }
uint32_t HID_GetRevState(void) { return read_state; }
uint32_t HID_GetLastError(void) { return last_error; }

void MemCopy(void *dst, int32_t dstOff, const void *src, int32_t srcOff, int32_t len) { memmove((uint8_t *)dst + dstOff, (const uint8_t *)src + srcOff, len); }
void MemSet(void *dst, int32_t off, int32_t val, int32_t len) { memset((uint8_t *)dst + off, val, len); }

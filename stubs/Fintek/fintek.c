/*
 * Stand-in for Fintek.dll, the Windows driver of the Fintek super-I/O GPIO chip that
 * GPIOWrapper.NativMethods imports. There is no chip here: the three entry points work on an
 * in-memory register file of 256 byte registers, shared by everyone in the process. Registers
 * keep what was last written to them; a test or an example plays the machine by writing the
 * pin-status registers of the input lines through GPIO_LPC_W. Which address is which register is
 * known only to GPIOWrapper.GPIO (its one table).
 * Return values follow the Win32 BOOL convention the wrapper expects: non-zero = success.
 */
#include <errno.h>
#include <pthread.h>

#define REGISTER_COUNT 256
#define STAND_IN_CHIP_ID 0x1010u /* an F81866's device id, so the wrapper sees a chip */

static unsigned char registers[REGISTER_COUNT];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

int GetNowICID(unsigned int *icid)
{
    if (icid == 0) { errno = EINVAL; return 0; }
    *icid = STAND_IN_CHIP_ID;
    return 1;
}

int GPIO_LPC_R(int address, int *value)
{
    if (value == 0 || address < 0 || address >= REGISTER_COUNT) { errno = EINVAL; return 0; }
    pthread_mutex_lock(&lock);
    *value = registers[address];
    pthread_mutex_unlock(&lock);
    return 1;
}

int GPIO_LPC_W(int address, int value)
{
    if (address < 0 || address >= REGISTER_COUNT) { errno = EINVAL; return 0; }
    pthread_mutex_lock(&lock);
    registers[address] = (unsigned char)value;
    pthread_mutex_unlock(&lock);
    return 1;
}

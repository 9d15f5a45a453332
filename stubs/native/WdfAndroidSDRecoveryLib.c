/* Stand-in for the native SD-card recovery library WdfAndroidSDRecoveryLib.dll (built as
 * libWdfAndroidSDRecoveryLib.so). The module only initialises it (WSSDREC_InitRecovery) and
 * keeps the handle; the SD-card scan itself is done by the WsAndroidRecoveryRescue stand-in. */
#include <stdint.h>

#define EXPORT __attribute__((visibility("default")))

static int recovery_state;

EXPORT void *WSSDREC_InitRecovery(int32_t trustLicense)
{
    (void)trustLicense;
    return &recovery_state;
}

/* Stand-in for Windows' wintrust.dll, which these machines lack. They have no Windows trust
 * store, so WinVerifyTrust trusts no file: it answers TRUST_E_NOSIGNATURE and sets that as the
 * last error (errno), which the runtime hands to Win32Exception. */
#include <errno.h>

#define TRUST_E_NOSIGNATURE ((int)0x800B0100)

int WinVerifyTrust(void *hwnd, void *pgActionID, void *pWVTData)
{
    errno = TRUST_E_NOSIGNATURE;
    return TRUST_E_NOSIGNATURE;
}

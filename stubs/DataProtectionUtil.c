/* Plain stand-in for the native DataProtectionUtil.dll, built as an ELF shared library under
   that name: each export answers 1 when its environment variable is "1", else 0. */
#include <stdlib.h>
#include <string.h>

static int is_set(const char *name)
{
    const char *value = getenv(name);
    return value != NULL && strcmp(value, "1") == 0;
}

int isDataProtectionRunning(void)
{
    return is_set("DATAP_RUNNING");
}

int communicateToUpdaterService(void)
{
    return is_set("DATAP_UPDATER");
}

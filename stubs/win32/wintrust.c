/* Stand-in for wintrust.dll's WinVerifyTrust on Linux: trusts a file that starts with "MZ" (a
   program) or "MSCF" (a cabinet, as in an .msu) and answers TRUST_E_SUBJECT_FORM_UNKNOWN to
   anything else. */
#include <stdio.h>
#include <string.h>

typedef struct
{
    unsigned int size;
    const unsigned short *path;
} FileInfo;

typedef struct
{
    unsigned int size;
    void *policyCallbackData, *sipClientData;
    unsigned int uiChoice, revocationChecks, unionChoice;
    FileInfo *file;
} TrustData;

int WinVerifyTrust(void *hwnd, void *action, TrustData *data)
{
    char path[4096], head[4] = { 0 };
    size_t i = 0;
    for (; data->file->path[i] != 0 && i < sizeof(path) - 1; i++)
    {
        path[i] = (char)data->file->path[i];
    }
    path[i] = 0;

    FILE *file = fopen(path, "rb");
    if (file != NULL)
    {
        fread(head, 1, sizeof(head), file);
        fclose(file);
    }
    return memcmp(head, "MZ", 2) == 0 || memcmp(head, "MSCF", 4) == 0 ? 0 : (int)0x800B0003;
}

/*
 * Stand-in for Windows kernel32.dll's SetComputerNameEx on this Linux/Mono machine: it records the
 * requested computer name in $SMI_STUB_STATE/kernel32/computername (SMI_STUB_STATE defaults to
 * /tmp/smi-stub-state) instead of renaming this machine, and returns TRUE.
 * Mono loads it as libkernel32.so from beside the exe for DllImport("kernel32.dll"); Mono's own
 * runtime maps only CopyMemory/FillMemory/MoveMemory/ZeroMemory of kernel32 to itself.
 * Build: gcc -shared -fPIC -o libkernel32.so stubs/kernel32.c
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

static int record(int name_type, const char *name)
{
    const char *root = getenv("SMI_STUB_STATE");
    char dir[4096], path[4200];
    FILE *f;

    if (root == NULL || root[0] == '\0')
        root = "/tmp/smi-stub-state";
    mkdir(root, 0777);
    snprintf(dir, sizeof dir, "%s/kernel32", root);
    mkdir(dir, 0777);
    snprintf(path, sizeof path, "%s/computername", dir);
    f = fopen(path, "w");
    if (f == NULL)
        return 0;
    fprintf(f, "%s\n", name);
    fclose(f);

    snprintf(path, sizeof path, "%s/computername_type", dir);
    f = fopen(path, "w");
    if (f != NULL)
    {
        fprintf(f, "%d\n", name_type);
        fclose(f);
    }
    return 1;
}

/* UTF-16LE to UTF-8 (computer names are ASCII; other code points are kept as UTF-8). */
static void utf16_to_utf8(const uint16_t *in, char *out, size_t size)
{
    size_t n = 0;

    for (; *in != 0 && n + 4 < size; in++)
    {
        uint32_t c = *in;
        if (c >= 0xD800 && c < 0xDC00 && in[1] >= 0xDC00 && in[1] < 0xE000)
        {
            c = 0x10000 + ((c - 0xD800) << 10) + (in[1] - 0xDC00);
            in++;
        }
        if (c < 0x80)
            out[n++] = (char)c;
        else if (c < 0x800)
        {
            out[n++] = (char)(0xC0 | (c >> 6));
            out[n++] = (char)(0x80 | (c & 0x3F));
        }
        else if (c < 0x10000)
        {
            out[n++] = (char)(0xE0 | (c >> 12));
            out[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[n++] = (char)(0x80 | (c & 0x3F));
        }
        else
        {
            out[n++] = (char)(0xF0 | (c >> 18));
            out[n++] = (char)(0x80 | ((c >> 12) & 0x3F));
            out[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[n++] = (char)(0x80 | (c & 0x3F));
        }
    }
    out[n] = '\0';
}

int SetComputerNameExA(int name_type, const char *name)
{
    if (name == NULL)
        return 0;
    return record(name_type, name);
}

int SetComputerNameExW(int name_type, const uint16_t *name)
{
    char buffer[1024];

    if (name == NULL)
        return 0;
    utf16_to_utf8(name, buffer, sizeof buffer);
    return record(name_type, buffer);
}

/*
 * The undecorated name, as [DllImport(CharSet = CharSet.Auto)] binds it: Mono on Linux marshals
 * CharSet.Auto as ANSI, a UTF-8 string (its probing falls back to the "A" name, never "W").
 */
int SetComputerNameEx(int name_type, const char *name)
{
    return SetComputerNameExA(name_type, name);
}

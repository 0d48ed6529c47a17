/*
 * Stand-in for Windows user32.dll (system menu close-button greying) on this Linux/Mono machine.
 * Mono loads it as libuser32.so from beside the exe for DllImport("user32.dll").
 * GetSystemMenu / EnableMenuItem / DrawMenuBar keep each menu item's state in memory, and every
 * change of the close command (SC_CLOSE) is written to $SMI_STUB_STATE/user32/close_button
 * ("enabled" or "greyed"; SMI_STUB_STATE defaults to /tmp/smi-stub-state), other items to
 * $SMI_STUB_STATE/user32/item_<id>.
 * Build: gcc -shared -fPIC -o libuser32.so stubs/user32.c
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define SC_CLOSE 0xF060u
#define MF_GRAYED 0x1u
#define MF_DISABLED 0x2u
#define MAX_ITEMS 256

struct item_state { void *menu; unsigned int item; unsigned int flags; };

static struct item_state items[MAX_ITEMS];
static int item_count;

static void write_state(unsigned int item, unsigned int flags)
{
    const char *root = getenv("SMI_STUB_STATE");
    char dir[4096], path[4200];
    FILE *f;

    if (root == NULL || root[0] == '\0')
        root = "/tmp/smi-stub-state";
    mkdir(root, 0777);
    snprintf(dir, sizeof dir, "%s/user32", root);
    mkdir(dir, 0777);
    if (item == SC_CLOSE)
        snprintf(path, sizeof path, "%s/close_button", dir);
    else
        snprintf(path, sizeof path, "%s/item_%X", dir, item);
    f = fopen(path, "w");
    if (f == NULL)
        return;
    fputs((flags & MF_GRAYED) ? "greyed\n" : "enabled\n", f);
    fclose(f);
}

/* The system menu handle of a window; a non-null hwnd gets a non-null handle. */
void *GetSystemMenu(void *hwnd, int revert)
{
    int i;

    if (hwnd == NULL)
        return NULL;
    if (revert)
    {
        /* bRevert resets the window menu to the default: every item enabled again. */
        for (i = 0; i < item_count; i++)
            if (items[i].menu == hwnd && items[i].flags != 0)
            {
                items[i].flags = 0;
                write_state(items[i].item, 0);
            }
        return NULL;
    }
    return hwnd;
}

/* Returns the item's previous state (MF_ENABLED 0, MF_GRAYED, MF_DISABLED), -1 for a null menu. */
int EnableMenuItem(void *menu, unsigned int item, unsigned int flags)
{
    unsigned int previous = 0;
    int i;

    if (menu == NULL)
        return -1;
    for (i = 0; i < item_count; i++)
        if (items[i].menu == menu && items[i].item == item)
            break;
    if (i == item_count)
    {
        if (item_count == MAX_ITEMS)
            return -1;
        items[i].menu = menu;
        items[i].item = item;
        items[i].flags = 0;
        item_count++;
    }
    previous = items[i].flags;
    items[i].flags = flags & (MF_GRAYED | MF_DISABLED);
    write_state(item, items[i].flags);
    return (int)previous;
}

int DrawMenuBar(void *hwnd)
{
    return 1;
}

/*
 * Stand-in for the Google Chrome browser (chrome.exe) on this machine: it records each URL it is
 * opened at (one line appended to $SMI_STUB_STATE/chrome/opened; SMI_STUB_STATE defaults to
 * /tmp/smi-stub-state) and then stays up, as a browser window does, until it is ended.
 * A program of its own, so that the process is named chrome.exe as the browser's is.
 * Build: gcc -o stubs/out/chrome.exe stubs/chrome.c (stubs/bin/chrome.exe runs it).
 */
#include <stdio.h>
#include <stdlib.h>
#include <sys/stat.h>
#include <unistd.h>

int main(int argc, char **argv)
{
    const char *state = getenv("SMI_STUB_STATE");
    char dir[4096], path[4200];
    snprintf(dir, sizeof dir, "%s", state && *state ? state : "/tmp/smi-stub-state");
    mkdir(dir, 0755);
    snprintf(path, sizeof path, "%s/chrome", dir);
    mkdir(path, 0755);
    snprintf(path, sizeof path, "%s/chrome/opened", dir);
    FILE *opened = fopen(path, "a");
    if (opened == NULL) {
        perror(path);
        return 1;
    }
    for (int i = 1; i < argc; i++) {
        fprintf(opened, i > 1 ? " %s" : "%s", argv[i]);
    }
    fputc('\n', opened);
    fclose(opened);
    for (;;) {
        pause();
    }
}

/*
 * Stand-in for the Windows API calls that DalvoDex declares in WinApiUtils (not the real Windows
 * DLLs): kernel32's profile (ini file) functions really read and write ini files; user32's window
 * enumeration answers as a host with no Win32 window list (no window is enumerated).
 * Built with gcc into libwinapi.so and mapped for Mono with <dllmap> in DalvoDex.exe.config.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>

#define LINE_MAX_LEN 4096

/* Windows paths use '\\' as the separator; this host uses '/'. */
static const char *host_path(const char *file, char *buf, size_t size)
{
    char *p;
    snprintf(buf, size, "%s", file);
    for (p = buf; *p; p++) if (*p == '\\') *p = '/';
    return buf;
}

static char *trim(char *s)
{
    char *e;
    while (*s && isspace((unsigned char)*s)) s++;
    e = s + strlen(s);
    while (e > s && isspace((unsigned char)e[-1])) *--e = '\0';
    return s;
}

/* Finds key in section; copies its value into out (size outSize). Returns 1 when found. */
static int find_value(const char *file, const char *section, const char *key, char *out, size_t outSize)
{
    char path[LINE_MAX_LEN];
    FILE *fp = fopen(host_path(file, path, sizeof path), "r");
    char line[LINE_MAX_LEN];
    int inSection = 0, found = 0;
    if (!fp) return 0;
    while (fgets(line, sizeof line, fp)) {
        char *s = trim(line);
        if (*s == '[') {
            char *end = strchr(s, ']');
            if (end) *end = '\0';
            inSection = strcasecmp(trim(s + 1), section) == 0;
        } else if (inSection && *s && *s != ';') {
            char *eq = strchr(s, '=');
            if (!eq) continue;
            *eq = '\0';
            if (strcasecmp(trim(s), key) == 0) {
                snprintf(out, outSize, "%s", trim(eq + 1));
                found = 1;
                break;
            }
        }
    }
    fclose(fp);
    return found;
}

static unsigned int copy_out(const char *value, char *buf, unsigned int size)
{
    size_t len;
    if (!buf || size == 0) return 0;
    len = strlen(value);
    if (len > size - 1) len = size - 1;
    memcpy(buf, value, len);
    buf[len] = '\0';
    return (unsigned int)len;
}

unsigned int GetPrivateProfileStringA(const char *app, const char *key, const char *def,
                                      char *buf, unsigned int size, const char *file)
{
    char value[LINE_MAX_LEN];
    if (app && key && file && find_value(file, app, key, value, sizeof value)) {
        return copy_out(value, buf, size);
    }
    return copy_out(def ? def : "", buf, size);
}

unsigned int GetPrivateProfileString(const char *app, const char *key, const char *def,
                                     char *buf, unsigned int size, const char *file)
{
    return GetPrivateProfileStringA(app, key, def, buf, size, file);
}

/* Missing key: the default. Otherwise the leading (signed) digits; "12abc" gives 12, "abc" 0. */
int GetPrivateProfileInt(const char *app, const char *key, int def, const char *file)
{
    char value[LINE_MAX_LEN];
    if (!app || !key || !file || !find_value(file, app, key, value, sizeof value)) return def;
    return (int)strtol(value, NULL, 10);
}

/* A null key deletes the section, a null string deletes the key. */
unsigned int WritePrivateProfileString(const char *app, const char *key, const char *str, const char *file)
{
    FILE *in, *out;
    char line[LINE_MAX_LEN], copy[LINE_MAX_LEN], tmp[LINE_MAX_LEN], path[LINE_MAX_LEN];
    int inSection = 0, sectionSeen = 0, written = 0;
    if (!app || !file) return 0;
    file = host_path(file, path, sizeof path);
    snprintf(tmp, sizeof tmp, "%s.tmp", file);
    out = fopen(tmp, "w");
    if (!out) return 0;
    in = fopen(file, "r");
    while (in && fgets(line, sizeof line, in)) {
        char *s;
        snprintf(copy, sizeof copy, "%s", line);
        s = trim(copy);
        if (*s == '[') {
            char *end = strchr(s, ']');
            if (inSection && !written && key && str) {
                fprintf(out, "%s=%s\n", key, str);
                written = 1;
            }
            if (end) *end = '\0';
            inSection = strcasecmp(trim(s + 1), app) == 0;
            if (inSection) sectionSeen = 1;
            if (inSection && !key) continue;
        } else if (inSection) {
            char *eq = strchr(s, '=');
            if (!key) continue;
            if (eq) {
                *eq = '\0';
                if (strcasecmp(trim(s), key) == 0) {
                    if (str && !written) fprintf(out, "%s=%s\n", key, str);
                    written = 1;
                    continue;
                }
            }
        }
        fputs(line, out);
        if (line[strlen(line) - 1] != '\n') fputc('\n', out);
    }
    if (in) fclose(in);
    if (key && str && !written) {
        if (!sectionSeen || !inSection) fprintf(out, "[%s]\n", app);
        fprintf(out, "%s=%s\n", key, str);
    }
    fclose(out);
    return rename(tmp, file) == 0;
}

/* user32: this host has no Win32 window list, so no window is enumerated. */
typedef int (*EnumWindowsProc)(void *hWnd, int lParam);

int EnumWindows(EnumWindowsProc proc, int lParam)
{
    (void)proc; (void)lParam;
    return 1;
}

unsigned int GetWindowThreadProcessId(void *hWnd, int *processId)
{
    (void)hWnd;
    if (processId) *processId = 0;
    return 0;
}

int IsWindowVisible(void *hWnd)
{
    (void)hWnd;
    return 0;
}

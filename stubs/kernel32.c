/* Stand-in for kernel32.dll on Linux: only GetPrivateProfileString, which Program.cs calls.
   Build: gcc -shared -fPIC -o stubs/libkernel32.so stubs/kernel32.c; load with LD_PRELOAD. */
#include <ctype.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>

static char *trim(char *s)
{
    char *e = s + strlen(s);
    while (isspace((unsigned char)*s)) s++;
    while (e > s && isspace((unsigned char)e[-1])) *--e = 0;
    return s;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *ret, int size, const char *path)
{
    char file[4096], line[4096], *p, *eq;
    const char *found = def ? def : "";
    int in = 0, n;
    FILE *f;
    snprintf(file, sizeof file, "%s", path);
    for (p = file; *p; p++)
        if (*p == '\\') *p = '/';
    if ((f = fopen(file, "r")) != NULL) {
        while (fgets(line, sizeof line, f)) {
            p = trim(line);
            if (*p == '[') {
                if ((eq = strchr(p, ']')) != NULL) *eq = 0;
                in = strcasecmp(trim(p + 1), section) == 0;
            } else if (in && (eq = strchr(p, '=')) != NULL) {
                *eq = 0;
                if (strcasecmp(trim(p), key) == 0) {
                    found = trim(eq + 1);
                    break;
                }
            }
        }
    }
    n = size > 0 ? (int)strlen(found) : 0;
    if (n > size - 1) n = size - 1;
    if (size > 0) {
        memcpy(ret, found, n);
        ret[n] = 0;
    }
    if (f) fclose(f);
    return n;
}

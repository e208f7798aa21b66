/*
 * Stand-in for the Windows profile (INI file) functions of KERNEL32.DLL, which the plug-in calls through
 * P/Invoke (Common/Ini/IniFile.cs, Common/Ini/ProfileIO.cs). Under Mono, EVNETO.dll.config maps KERNEL32.DLL
 * to this library. Strings are the bytes the caller marshals; sections and keys match case-insensitively.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>

typedef struct { char **v; int n; } lines_t;

static void load(const char *file, lines_t *ls)
{
    ls->v = NULL; ls->n = 0;
    FILE *f = fopen(file, "rb");
    if (!f) return;
    char buf[65536];
    while (fgets(buf, sizeof buf, f)) {
        size_t l = strlen(buf);
        while (l && (buf[l - 1] == '\n' || buf[l - 1] == '\r')) buf[--l] = 0;
        ls->v = realloc(ls->v, sizeof(char *) * (ls->n + 1));
        ls->v[ls->n++] = strdup(buf);
    }
    fclose(f);
}

static void release(lines_t *ls)
{
    for (int i = 0; i < ls->n; i++) free(ls->v[i]);
    free(ls->v);
}

/* trims in place, returns start */
static char *trim(char *s)
{
    while (*s && isspace((unsigned char)*s)) s++;
    size_t l = strlen(s);
    while (l && isspace((unsigned char)s[l - 1])) s[--l] = 0;
    return s;
}

/* section name of a line "[name]" or NULL */
static int section_of(const char *line, char *out, size_t size)
{
    char tmp[4096];
    strncpy(tmp, line, sizeof tmp - 1); tmp[sizeof tmp - 1] = 0;
    char *t = trim(tmp);
    size_t l = strlen(t);
    if (l < 2 || t[0] != '[' || t[l - 1] != ']') return 0;
    t[l - 1] = 0;
    strncpy(out, trim(t + 1), size - 1); out[size - 1] = 0;
    return 1;
}

/* key and value of a line "key=value" */
static int key_of(const char *line, char *key, size_t ksize, char *val, size_t vsize)
{
    const char *eq = strchr(line, '=');
    if (!eq) return 0;
    char tmp[4096];
    size_t kl = (size_t)(eq - line) < sizeof tmp - 1 ? (size_t)(eq - line) : sizeof tmp - 1;
    memcpy(tmp, line, kl); tmp[kl] = 0;
    strncpy(key, trim(tmp), ksize - 1); key[ksize - 1] = 0;
    if (val) {
        char vt[65536];
        strncpy(vt, eq + 1, sizeof vt - 1); vt[sizeof vt - 1] = 0;
        char *v = trim(vt);
        size_t l = strlen(v);
        if (l >= 2 && ((v[0] == '"' && v[l - 1] == '"') || (v[0] == '\'' && v[l - 1] == '\''))) { v[l - 1] = 0; v++; }
        strncpy(val, v, vsize - 1); val[vsize - 1] = 0;
    }
    return key[0] != 0;
}

/* copies a NUL-separated list ending with a double NUL, truncated to size */
static unsigned int put_list(char *dst, unsigned int size, char **items, int n)
{
    unsigned int pos = 0;
    if (size < 2) { if (size) dst[0] = 0; return 0; }
    for (int i = 0; i < n; i++) {
        size_t l = strlen(items[i]);
        if (pos + l + 2 > size) { dst[pos] = 0; dst[pos + 1 < size ? pos + 1 : pos] = 0; return size - 2; }
        memcpy(dst + pos, items[i], l + 1);
        pos += (unsigned int)l + 1;
    }
    dst[pos] = 0;
    if (pos == 0 && size > 1) dst[1] = 0;
    return pos;
}

unsigned int GetPrivateProfileStringA(const char *section, const char *key, const char *def,
                                      char *ret, unsigned int size, const char *file)
{
    lines_t ls; load(file, &ls);
    char cur[4096] = "", k[4096], v[65536];
    int in = 0;
    char **items = NULL; int n = 0;
    const char *found = NULL;
    static char value[65536];
    for (int i = 0; i < ls.n; i++) {
        char s[4096];
        if (section_of(ls.v[i], s, sizeof s)) {
            strcpy(cur, s);
            in = section && strcasecmp(cur, section) == 0;
            if (!section) { items = realloc(items, sizeof(char *) * (n + 1)); items[n++] = strdup(cur); }
            continue;
        }
        if (!section || !in || !key_of(ls.v[i], k, sizeof k, v, sizeof v)) continue;
        if (!key) { items = realloc(items, sizeof(char *) * (n + 1)); items[n++] = strdup(k); }
        else if (!found && strcasecmp(k, key) == 0) { strcpy(value, v); found = value; }
    }
    release(&ls);
    unsigned int r;
    if (!section || !key) {
        r = put_list(ret, size, items, n);
        for (int i = 0; i < n; i++) free(items[i]);
        free(items);
        return r;
    }
    char dv[65536];
    if (!found) { strncpy(dv, def ? def : "", sizeof dv - 1); dv[sizeof dv - 1] = 0; found = trim(dv); }
    if (size == 0) return 0;
    size_t l = strlen(found);
    if (l > size - 1) l = size - 1;
    memcpy(ret, found, l); ret[l] = 0;
    return (unsigned int)l;
}

unsigned int GetPrivateProfileString(const char *section, const char *key, const char *def,
                                     char *ret, unsigned int size, const char *file)
{
    return GetPrivateProfileStringA(section, key, def, ret, size, file);
}

unsigned int GetPrivateProfileIntA(const char *section, const char *key, int def, const char *file)
{
    char buf[256];
    if (GetPrivateProfileStringA(section, key, "", buf, sizeof buf, file) == 0) return (unsigned int)def;
    return (unsigned int)strtol(buf, NULL, 10);
}

unsigned int GetPrivateProfileInt(const char *section, const char *key, int def, const char *file)
{
    return GetPrivateProfileIntA(section, key, def, file);
}

int WritePrivateProfileStringA(const char *section, const char *key, const char *value, const char *file)
{
    if (!section || !file) return 0;
    lines_t ls; load(file, &ls);
    FILE *f = fopen(file, "wb");
    if (!f) { release(&ls); return 0; }
    char cur[4096] = "", k[4096];
    int in = 0, done = 0, seen = 0;
    for (int i = 0; i < ls.n; i++) {
        char s[4096];
        if (section_of(ls.v[i], s, sizeof s)) {
            if (in && !done && key && value) { fprintf(f, "%s=%s\r\n", key, value); done = 1; }
            strcpy(cur, s);
            in = strcasecmp(cur, section) == 0;
            if (in) seen = 1;
            if (in && !key) continue;               /* the whole section goes */
            fprintf(f, "%s\r\n", ls.v[i]);
            continue;
        }
        if (in && !key) continue;
        if (in && key && key_of(ls.v[i], k, sizeof k, NULL, 0) && strcasecmp(k, key) == 0) {
            if (value && !done) { fprintf(f, "%s=%s\r\n", key, value); done = 1; }
            continue;
        }
        fprintf(f, "%s\r\n", ls.v[i]);
    }
    if (key && value && !done) {
        if (!seen) fprintf(f, "[%s]\r\n", section);
        if (!done) fprintf(f, "%s=%s\r\n", key, value);
    }
    fclose(f);
    release(&ls);
    return 1;
}

int WritePrivateProfileString(const char *section, const char *key, const char *value, const char *file)
{
    return WritePrivateProfileStringA(section, key, value, file);
}

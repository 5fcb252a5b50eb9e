/*
 * Stand-in for the Windows Installer library (msi.dll), which only Windows has. It exports the
 * functions the custom-action helpers (062) call through 059's wrappers and their own imports:
 * an install session is opened from a package (MsiOpenPackage), whose Property table is, in its
 * plainest form, a text file of "Name=Value" lines; its properties are read and set, its
 * conditions evaluated with the installer's condition syntax (properties, "strings", integers,
 * = <> < > <= >= >< << >> and ~ for case-insensitive, NOT, AND, OR, XOR, parentheses), and its
 * messages written to the log its MsiLogFileLocation property names. Records hold string fields.
 * No product is installed on this machine, so product queries find none.
 */
#define _GNU_SOURCE
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>

typedef unsigned short wchar; /* UTF-16 code unit, as the code passes strings (CharSet.Unicode) */

#define ERROR_SUCCESS 0
#define ERROR_INVALID_HANDLE 6
#define ERROR_INVALID_PARAMETER 87
#define ERROR_MORE_DATA 234
#define ERROR_UNKNOWN_PRODUCT 1605
#define ERROR_INSTALL_PACKAGE_OPEN_FAILED 1619
#define INSTALLSTATE_UNKNOWN -1
#define MSICONDITION_FALSE 0
#define MSICONDITION_TRUE 1
#define MSICONDITION_NONE 2
#define MSICONDITION_ERROR 3

#define MAX_HANDLES 256
#define MAX_PROPERTIES 512
#define MAX_TEXT 1024

enum kind { FREE, SESSION, DATABASE, RECORD };

typedef struct
{
    char name[128];
    char value[MAX_TEXT];
} property;

typedef struct
{
    enum kind kind;
    int count;          /* properties of a session, fields of a record */
    property *items;    /* a record's fields are items[1..count].value */
} object;

static object handles[MAX_HANDLES];

static unsigned int new_handle(enum kind kind, int size)
{
    for (unsigned int h = 1; h < MAX_HANDLES; h++)
    {
        if (handles[h].kind == FREE)
        {
            handles[h].kind = kind;
            handles[h].count = kind == RECORD ? size : 0;
            handles[h].items = calloc(size + 1, sizeof(property));
            return h;
        }
    }
    return 0;
}

static object *get(unsigned int h, enum kind kind)
{
    return (h > 0 && h < MAX_HANDLES && handles[h].kind == kind) ? &handles[h] : 0;
}

static void narrow(const wchar *text, char *out, size_t size)
{
    size_t i = 0;
    for (; text && text[i] && i + 1 < size; i++)
        out[i] = text[i] < 128 ? (char)text[i] : '?';
    out[i] = 0;
}

static unsigned int widen(const char *text, wchar *out, unsigned int *length)
{
    unsigned int needed = (unsigned int)strlen(text);
    if (out == 0 || *length <= needed)
    {
        *length = needed;
        return out == 0 ? ERROR_SUCCESS : ERROR_MORE_DATA;
    }
    for (unsigned int i = 0; i <= needed; i++)
        out[i] = (unsigned char)text[i];
    *length = needed;
    return ERROR_SUCCESS;
}

static property *find(object *session, const char *name)
{
    for (int i = 0; i < session->count; i++)
        if (strcmp(session->items[i].name, name) == 0)
            return &session->items[i];
    return 0;
}

static const char *value_of(object *session, const char *name)
{
    property *p = find(session, name);
    return p ? p->value : "";
}

static void set(object *session, const char *name, const char *value)
{
    property *p = find(session, name);
    if (p == 0 && session->count < MAX_PROPERTIES)
    {
        p = &session->items[session->count++];
        snprintf(p->name, sizeof p->name, "%s", name);
    }
    if (p)
        snprintf(p->value, sizeof p->value, "%s", value);
}

/* Sessions */

unsigned int MsiOpenPackage(const wchar *packagePath, unsigned int *install)
{
    char path[MAX_TEXT], line[MAX_TEXT + 128];
    narrow(packagePath, path, sizeof path);
    FILE *package = fopen(path, "r");
    if (package == 0 || install == 0)
        return ERROR_INSTALL_PACKAGE_OPEN_FAILED;

    unsigned int h = new_handle(SESSION, MAX_PROPERTIES);
    while (fgets(line, sizeof line, package))
    {
        line[strcspn(line, "\r\n")] = 0;
        char *equals = strchr(line, '=');
        if (equals && line[0] != '#')
        {
            *equals = 0;
            set(&handles[h], line, equals + 1);
        }
    }
    fclose(package);
    *install = h;
    return h ? ERROR_SUCCESS : ERROR_INSTALL_PACKAGE_OPEN_FAILED;
}

unsigned int MsiOpenProduct(const wchar *productCode, unsigned int *install)
{
    (void)productCode;
    *install = 0;
    return ERROR_UNKNOWN_PRODUCT;
}

unsigned int MsiCloseHandle(unsigned int h)
{
    if (h == 0 || h >= MAX_HANDLES || handles[h].kind == FREE)
        return ERROR_INVALID_HANDLE;
    free(handles[h].items);
    handles[h].kind = FREE;
    return ERROR_SUCCESS;
}

unsigned int MsiGetActiveDatabase(unsigned int install)
{
    return get(install, SESSION) ? new_handle(DATABASE, 0) : 0;
}

unsigned int MsiGetProperty(unsigned int install, const wchar *name, wchar *value, unsigned int *length)
{
    object *session = get(install, SESSION);
    char key[128];
    if (session == 0)
        return ERROR_INVALID_HANDLE;
    narrow(name, key, sizeof key);
    return widen(value_of(session, key), value, length);
}

unsigned int MsiSetProperty(unsigned int install, const wchar *name, const wchar *value)
{
    object *session = get(install, SESSION);
    char key[128], text[MAX_TEXT];
    if (session == 0)
        return ERROR_INVALID_HANDLE;
    narrow(name, key, sizeof key);
    narrow(value, text, sizeof text);
    set(session, key, text);
    return ERROR_SUCCESS;
}

/* A session opened from a package runs immediately: no scheduled, rollback or commit mode. */
int MsiGetMode(unsigned int install, int mode)
{
    (void)install;
    (void)mode;
    return 0;
}

unsigned short MsiGetLanguage(unsigned int install)
{
    object *session = get(install, SESSION);
    return session ? (unsigned short)atoi(value_of(session, "ProductLanguage")) : 0;
}

/* Products: none is installed here. */

int MsiQueryProductState(const wchar *productCode)
{
    (void)productCode;
    return INSTALLSTATE_UNKNOWN;
}

unsigned int MsiGetProductInfo(const wchar *productCode, const wchar *property, wchar *value, unsigned int *length)
{
    (void)productCode;
    (void)property;
    (void)value;
    (void)length;
    return ERROR_UNKNOWN_PRODUCT;
}

/* Records */

/* The stand-in keeps no error records: the last error has none. */
unsigned int MsiGetLastErrorRecord(void)
{
    return 0;
}

unsigned int MsiCreateRecord(unsigned int fieldCount)
{
    return new_handle(RECORD, (int)fieldCount);
}

unsigned int MsiRecordSetString(unsigned int record, unsigned int field, const wchar *value)
{
    object *r = get(record, RECORD);
    if (r == 0 || (int)field > r->count)
        return r ? ERROR_INVALID_PARAMETER : ERROR_INVALID_HANDLE;
    narrow(value, r->items[field].value, MAX_TEXT);
    return ERROR_SUCCESS;
}

unsigned int MsiRecordSetInteger(unsigned int record, unsigned int field, int value)
{
    object *r = get(record, RECORD);
    if (r == 0 || (int)field > r->count)
        return r ? ERROR_INVALID_PARAMETER : ERROR_INVALID_HANDLE;
    snprintf(r->items[field].value, MAX_TEXT, "%d", value);
    return ERROR_SUCCESS;
}

unsigned int MsiRecordGetString(unsigned int record, unsigned int field, wchar *value, unsigned int *length)
{
    object *r = get(record, RECORD);
    if (r == 0 || (int)field > r->count)
        return r ? ERROR_INVALID_PARAMETER : ERROR_INVALID_HANDLE;
    return widen(r->items[field].value, value, length);
}

unsigned int MsiRecordGetFieldCount(unsigned int record)
{
    object *r = get(record, RECORD);
    return r ? (unsigned int)r->count : (unsigned int)-1;
}

/* An informational message goes to the session's log, fields 1.. separated by spaces. */
int MsiProcessMessage(unsigned int install, int messageType, unsigned int record)
{
    object *session = get(install, SESSION), *r = get(record, RECORD);
    (void)messageType;
    if (session == 0 || r == 0)
        return -1;
    const char *log = value_of(session, "MsiLogFileLocation");
    if (*log == 0)
        return 0;
    FILE *file = fopen(log, "a");
    if (file == 0)
        return 0;
    for (int i = 1; i <= r->count; i++)
        fprintf(file, i > 1 ? " %s" : "%s", r->items[i].value);
    fputc('\n', file);
    fclose(file);
    return 1; /* IDOK */
}

/* Conditions */

typedef struct
{
    object *session;
    const char *at;
    int error;
} parser;

typedef struct
{
    char text[MAX_TEXT];
    int is_integer;  /* an integer literal, or a property whose value is one */
    long integer;
} value;

static int expression(parser *p);

static void skip(parser *p)
{
    while (*p->at == ' ' || *p->at == '\t')
        p->at++;
}

static int keyword(parser *p, const char *word)
{
    size_t n = strlen(word);
    skip(p);
    if (strncasecmp(p->at, word, n) == 0 && !isalnum((unsigned char)p->at[n]) && p->at[n] != '_' && p->at[n] != '.')
    {
        p->at += n;
        return 1;
    }
    return 0;
}

static void integer_of(value *v)
{
    char *end;
    v->integer = strtol(v->text, &end, 10);
    v->is_integer = v->text[0] != 0 && *end == 0;
}

static int term(parser *p, value *v)
{
    skip(p);
    v->text[0] = 0;
    v->is_integer = 0;
    if (*p->at == '"')
    {
        const char *end = strchr(p->at + 1, '"');
        if (end == 0)
            return p->error = 1, 0;
        snprintf(v->text, sizeof v->text, "%.*s", (int)(end - p->at - 1), p->at + 1);
        p->at = end + 1;
        return 1;
    }
    if (isdigit((unsigned char)*p->at) || (*p->at == '-' && isdigit((unsigned char)p->at[1])))
    {
        const char *start = p->at++;
        while (isdigit((unsigned char)*p->at))
            p->at++;
        snprintf(v->text, sizeof v->text, "%.*s", (int)(p->at - start), start);
        integer_of(v);
        return 1;
    }
    if (isalpha((unsigned char)*p->at) || *p->at == '_')
    {
        const char *start = p->at;
        while (isalnum((unsigned char)*p->at) || *p->at == '_' || *p->at == '.')
            p->at++;
        char name[128];
        snprintf(name, sizeof name, "%.*s", (int)(p->at - start), start);
        snprintf(v->text, sizeof v->text, "%s", value_of(p->session, name));
        integer_of(v);
        return 1;
    }
    return p->error = 1, 0;
}

static int compare(value *left, const char *op, int insensitive, value *right)
{
    if (left->is_integer && right->is_integer && strcmp(op, "><") && strcmp(op, "<<") && strcmp(op, ">>"))
    {
        long a = left->integer, b = right->integer;
        if (!strcmp(op, "=")) return a == b;
        if (!strcmp(op, "<>")) return a != b;
        if (!strcmp(op, "<")) return a < b;
        if (!strcmp(op, ">")) return a > b;
        if (!strcmp(op, "<=")) return a <= b;
        if (!strcmp(op, ">=")) return a >= b;
    }
    const char *a = left->text, *b = right->text;
    int c = insensitive ? strcasecmp(a, b) : strcmp(a, b);
    size_t la = strlen(a), lb = strlen(b);
    if (!strcmp(op, "=")) return c == 0;
    if (!strcmp(op, "<>")) return c != 0;
    if (!strcmp(op, "<")) return c < 0;
    if (!strcmp(op, ">")) return c > 0;
    if (!strcmp(op, "<=")) return c <= 0;
    if (!strcmp(op, ">=")) return c >= 0;
    if (!strcmp(op, "><")) return insensitive ? strcasestr(a, b) != 0 : strstr(a, b) != 0;
    if (!strcmp(op, "<<")) return la >= lb && (insensitive ? strncasecmp(a, b, lb) : strncmp(a, b, lb)) == 0;
    if (!strcmp(op, ">>")) return la >= lb && (insensitive ? strcasecmp(a + la - lb, b) : strcmp(a + la - lb, b)) == 0;
    return 0;
}

static int primary(parser *p)
{
    skip(p);
    if (*p->at == '(')
    {
        p->at++;
        int result = expression(p);
        skip(p);
        if (*p->at != ')')
            return p->error = 1, 0;
        p->at++;
        return result;
    }

    value left, right;
    if (!term(p, &left))
        return 0;
    skip(p);
    int insensitive = 0;
    if (*p->at == '~')
    {
        insensitive = 1;
        p->at++;
    }
    static const char *operators[] = { "<>", "<=", ">=", "><", "<<", ">>", "=", "<", ">" };
    for (size_t i = 0; i < sizeof operators / sizeof *operators; i++)
    {
        size_t n = strlen(operators[i]);
        if (strncmp(p->at, operators[i], n) == 0)
        {
            p->at += n;
            if (!term(p, &right))
                return 0;
            return compare(&left, operators[i], insensitive, &right);
        }
    }
    if (insensitive)
        return p->error = 1, 0;
    /* A value alone is true when it is set: a nonzero integer or a non-empty string. */
    return left.is_integer ? left.integer != 0 : left.text[0] != 0;
}

static int negation(parser *p)
{
    if (keyword(p, "NOT"))
        return !negation(p);
    return primary(p);
}

static int conjunction(parser *p)
{
    int result = negation(p);
    while (!p->error && keyword(p, "AND"))
        result = negation(p) && result;
    return result;
}

static int expression(parser *p)
{
    int result = conjunction(p);
    for (;;)
    {
        if (keyword(p, "OR"))
            result = conjunction(p) || result;
        else if (keyword(p, "XOR"))
            result = conjunction(p) != result;
        else
            return result;
    }
}

int MsiEvaluateCondition(unsigned int install, const wchar *condition)
{
    object *session = get(install, SESSION);
    char text[MAX_TEXT];
    if (session == 0)
        return MSICONDITION_ERROR;
    narrow(condition, text, sizeof text);
    parser p = { session, text, 0 };
    skip(&p);
    if (*p.at == 0)
        return MSICONDITION_NONE;
    int result = expression(&p);
    skip(&p);
    if (p.error || *p.at != 0)
        return MSICONDITION_ERROR;
    return result ? MSICONDITION_TRUE : MSICONDITION_FALSE;
}

/*
 * Stand-in for MYOB's ODBC driver and company file (AFM stubs/Myob): the driver's dialect shim, not MYOB code.
 *
 * A thin dialect shim in front of the SQLite ODBC driver (sqliteodbc). The driver manager loads this library as the
 * driver; it is linked to sqliteodbc, so every ODBC function not defined here is found there. Only SQLExecDirect and
 * SQLPrepare are wrapped; they rewrite what AFM's MYOB SQL uses and SQLite reads otherwise:
 *   - a '+' beside a string literal joins strings:  [A]+' ('+[B]+')'  ->  [A]||' ('||[B]||')'
 *   - SELECT TOP n ...                               ->  SELECT ... LIMIT n
 *   - INSERT ... VALUES ((...)\r\n, (...)\r\n)       ->  INSERT ... VALUES (...)\r\n, (...)\r\n
 * SQLDriverConnect adds NoCreat=1: a company file that does not exist fails to open, as with MYOB, instead of being created.
 * Before an INSERT into an Import_*_Sales table it bumps ImportState.Batch, so that the import triggers (schema.sql)
 * know that the rows of one INSERT statement are the lines of one sale.
 * It also gives every SQLite connection myob_error(message), with which the import triggers abort a statement, and myob_date(text), which reads a short date the way MYOB's import
 * does, in the order of the machine's regional settings (LC_ALL / LC_TIME / LANG; the same ones Mono's CurrentCulture
 * follows), and returns it as ISO yyyy-mm-dd.
 */
#include <ctype.h>
#include <dlfcn.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sql.h>
#include <sqlext.h>
#include <sqlite3.h>

#ifndef SQLITEODBC_PATH
#error "build with -DSQLITEODBC_PATH=\"/path/to/libsqlite3odbc.so\""
#endif

typedef SQLRETURN (*sql_text_fn)(SQLHSTMT, SQLCHAR *, SQLINTEGER);
static sql_text_fn real_exec_direct, real_prepare;
static SQLRETURN (*real_free_stmt)(SQLHSTMT, SQLUSMALLINT);
typedef SQLRETURN (*driver_connect_fn)(SQLHDBC, SQLHWND, SQLCHAR *, SQLSMALLINT, SQLCHAR *, SQLSMALLINT, SQLSMALLINT *, SQLUSMALLINT);
static driver_connect_fn real_driver_connect;
static __thread int in_call;

/* ---- myob_date(text) ---- */

static int month_first(void)
{
    const char *loc = getenv("LC_ALL");
    if (!loc || !*loc) loc = getenv("LC_TIME");
    if (!loc || !*loc) loc = getenv("LANG");
    /* no locale, C/POSIX: Mono's invariant culture writes MM/dd/yyyy, as does en_US */
    return !loc || !*loc || !strncmp(loc, "C", 1) || !strncmp(loc, "POSIX", 5) || !strncmp(loc, "en_US", 5);
}

static void myob_date(sqlite3_context *ctx, int argc, sqlite3_value **argv)
{
    const unsigned char *s = sqlite3_value_text(argv[0]);
    long part[3];
    int len[3], n = 0;
    char iso[11];
    (void)argc;
    if (!s) { sqlite3_result_null(ctx); return; }
    while (*s && n < 3) {
        while (*s && !isdigit(*s)) s++;
        if (!*s) break;
        part[n] = 0; len[n] = 0;
        while (isdigit(*s)) { part[n] = part[n] * 10 + (*s - '0'); len[n]++; s++; }
        n++;
    }
    if (n == 0) { sqlite3_result_null(ctx); return; }  /* '' : no date */
    if (n < 3) { sqlite3_result_error(ctx, "Import error: the date is not valid", -1); return; }
    long y, m, d;
    if (len[0] == 4) { y = part[0]; m = part[1]; d = part[2]; }
    else if (month_first()) { m = part[0]; d = part[1]; y = part[2]; }
    else { d = part[0]; m = part[1]; y = part[2]; }
    if (len[0] != 4 && len[2] <= 2) y += 2000;
    if (m < 1 || m > 12 || d < 1 || d > 31 || y < 1 || y > 9999) {
        sqlite3_result_error(ctx, "Import error: the date is not valid", -1);
        return;
    }
    snprintf(iso, sizeof iso, "%04ld-%02ld-%02ld", y, m, d);
    sqlite3_result_text(ctx, iso, -1, SQLITE_TRANSIENT);
}

/* myob_error(message): aborts the import statement with the message, as MYOB's import errors do */
static void myob_error(sqlite3_context *ctx, int argc, sqlite3_value **argv)
{
    const unsigned char *msg = sqlite3_value_text(argv[0]);
    (void)argc;
    sqlite3_result_error(ctx, msg ? (const char *)msg : "Import error", -1);
}

static int register_functions(sqlite3 *db, char **err, const sqlite3_api_routines *api)
{
    (void)err; (void)api;
    int rc = sqlite3_create_function(db, "myob_date", 1, SQLITE_UTF8 | SQLITE_DETERMINISTIC, NULL, myob_date, NULL, NULL);
    if (rc == SQLITE_OK) rc = sqlite3_create_function(db, "myob_error", 1, SQLITE_UTF8, NULL, myob_error, NULL, NULL);
    return rc;
}

__attribute__((constructor)) static void shim_init(void)
{
    void *h = dlopen(SQLITEODBC_PATH, RTLD_LAZY);
    if (h) {
        real_exec_direct = (sql_text_fn)dlsym(h, "SQLExecDirect");
        real_prepare = (sql_text_fn)dlsym(h, "SQLPrepare");
        real_free_stmt = (SQLRETURN (*)(SQLHSTMT, SQLUSMALLINT))dlsym(h, "SQLFreeStmt");
        real_driver_connect = (driver_connect_fn)dlsym(h, "SQLDriverConnect");
    }
    sqlite3_auto_extension((void (*)(void))register_functions);
}

/* ---- dialect rewrite ---- */

static int is_word(char c) { return isalnum((unsigned char)c) || c == '_'; }

/* keyword at p (case-insensitive, whole word) */
static int keyword(const char *start, const char *p, const char *kw)
{
    size_t n = strlen(kw);
    return strncasecmp(p, kw, n) == 0 && !is_word(p[n]) && (p == start || !is_word(p[-1]));
}

/* end of a '...' literal starting at p (returns pointer after the closing quote) */
static const char *skip_literal(const char *p)
{
    for (p++; *p; p++) {
        if (*p == '\'') {
            if (p[1] == '\'') p++;
            else return p + 1;
        }
    }
    return p;
}

static const char *skip_space(const char *p) { while (isspace((unsigned char)*p)) p++; return p; }

/* returns a malloc'd rewritten copy of sql */
static char *rewrite(const char *sql)
{
    size_t len = strlen(sql);
    char *out = malloc(len * 2 + 32), *o = out;
    char limit[32] = "";
    int unwrap_depth = -1, depth = 0;
    const char *p = sql;

    while (*p) {
        if (*p == '\'') {
            const char *e = skip_literal(p);
            memcpy(o, p, e - p); o += e - p; p = e;
            continue;
        }
        if (*p == '+') {
            /* string join: a literal right after, or right before, the '+' */
            const char *next = skip_space(p + 1), *prev = o;
            while (prev > out && isspace((unsigned char)prev[-1])) prev--;
            if (*next == '\'' || (prev > out && prev[-1] == '\'')) {
                *o++ = '|'; *o++ = '|'; p++;
                continue;
            }
        }
        if ((*p == 'T' || *p == 't') && keyword(sql, p, "TOP")) {
            /* TOP n straight after SELECT */
            const char *before = o;
            while (before > out && isspace((unsigned char)before[-1])) before--;
            const char *num = skip_space(p + 3);
            if (before - out >= 6 && strncasecmp(before - 6, "SELECT", 6) == 0 && isdigit((unsigned char)*num)) {
                size_t k = 0;
                while (isdigit((unsigned char)*num) && k < 20) limit[k++] = *num++;
                limit[k] = 0;
                p = num;
                continue;
            }
        }
        if ((*p == 'V' || *p == 'v') && keyword(sql, p, "VALUES")) {
            const char *q = skip_space(p + 6);
            if (*q == '(' && *skip_space(q + 1) == '(') {
                /* VALUES ((...), (...)) : drop the outer pair */
                memcpy(o, p, 6); o += 6; *o++ = ' ';
                p = q + 1;
                unwrap_depth = depth;
                continue;
            }
        }
        if (*p == '(') depth++;
        if (*p == ')') {
            if (depth == unwrap_depth) { unwrap_depth = -1; p++; continue; }
            depth--;
        }
        *o++ = *p++;
    }
    *o = 0;
    if (limit[0]) {
        while (o > out && (isspace((unsigned char)o[-1]) || o[-1] == ';')) o--;
        o += sprintf(o, " LIMIT %s", limit);
    }
    return out;
}

static int is_import_sale(const char *sql)
{
    const char *p = skip_space(sql);
    if (strncasecmp(p, "INSERT", 6) != 0) return 0;
    p = skip_space(p + 6);
    if (strncasecmp(p, "INTO", 4) != 0) return 0;
    p = skip_space(p + 4);
    if (strncasecmp(p, "Import_", 7) != 0) return 0;
    const char *e = p;
    while (is_word(*e)) e++;
    return e - p > 6 && strncasecmp(e - 6, "_Sales", 6) == 0;
}

static char *copy_text(SQLCHAR *text, SQLINTEGER len)
{
    size_t n = (len == SQL_NTS || len < 0) ? strlen((const char *)text) : (size_t)len;
    char *s = malloc(n + 1);
    memcpy(s, text, n);
    s[n] = 0;
    return s;
}

static SQLRETURN call(sql_text_fn real, SQLHSTMT stmt, SQLCHAR *text, SQLINTEGER len)
{
    if (!real) return SQL_ERROR;
    if (in_call || !text) return real(stmt, text, len);
    in_call = 1;
    char *raw = copy_text(text, len), *sql = rewrite(raw);
    SQLRETURN rc = SQL_SUCCESS;
    if (is_import_sale(sql)) {
        /* a new statement: its rows are the lines of one new sale */
        rc = real_exec_direct(stmt, (SQLCHAR *)"UPDATE ImportState SET Batch = Batch + 1", SQL_NTS);
        real_free_stmt(stmt, SQL_CLOSE);
    }
    if (SQL_SUCCEEDED(rc)) rc = real(stmt, (SQLCHAR *)sql, SQL_NTS);
    free(raw);
    free(sql);
    in_call = 0;
    return rc;
}

SQLRETURN SQL_API SQLExecDirect(SQLHSTMT stmt, SQLCHAR *text, SQLINTEGER len)
{
    return call(real_exec_direct, stmt, text, len);
}

SQLRETURN SQL_API SQLPrepare(SQLHSTMT stmt, SQLCHAR *text, SQLINTEGER len)
{
    return call(real_prepare, stmt, text, len);
}

SQLRETURN SQL_API SQLDriverConnect(SQLHDBC dbc, SQLHWND window, SQLCHAR *in, SQLSMALLINT inlen, SQLCHAR *out, SQLSMALLINT outmax,
                                   SQLSMALLINT *outlen, SQLUSMALLINT completion)
{
    if (!real_driver_connect) return SQL_ERROR;
    if (!in) return real_driver_connect(dbc, window, in, inlen, out, outmax, outlen, completion);
    char *raw = copy_text(in, inlen), *conn = malloc(strlen(raw) + 16);
    sprintf(conn, "%s;NoCreat=1", raw);
    SQLRETURN rc = real_driver_connect(dbc, window, (SQLCHAR *)conn, SQL_NTS, out, outmax, outlen, completion);
    free(raw);
    free(conn);
    return rc;
}

/*
 * Stand-in for Windows' logon (see README, Stand-ins): the advapi32.dll and kernel32.dll functions that
 * GleamTech.Interop.NativeMethods calls, which Mono loads for GleamTech.dll through GleamTech.dll.config.
 * LogonUserW checks an account of this machine through PAM (service "filevista"); no domain controller
 * runs here, so an account of any other domain is refused. Impersonation leaves the process's identity
 * as it is: files are read as the web server's own user.
 */
#include <errno.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>
#include <security/pam_appl.h>

#define ERROR_LOGON_FAILURE 1326
#define ERROR_NO_LOGON_SERVERS 1311

typedef uint16_t WCHAR;

static intptr_t last_token;

/* A new UTF-8 copy of a UTF-16 string (Mono's marshalling of CharSet.Unicode); NULL gives "". */
static char *to_utf8(const WCHAR *text)
{
    size_t length = 0, i, o = 0;
    while (text && text[length])
        length++;
    char *out = malloc(length * 3 + 1);
    if (!out)
        return NULL;
    for (i = 0; i < length; i++)
    {
        uint32_t c = text[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < length && text[i + 1] >= 0xDC00 && text[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (text[++i] - 0xDC00);
        if (c < 0x80)
            out[o++] = c;
        else if (c < 0x800)
        {
            out[o++] = 0xC0 | c >> 6;
            out[o++] = 0x80 | (c & 0x3F);
        }
        else if (c < 0x10000)
        {
            out[o++] = 0xE0 | c >> 12;
            out[o++] = 0x80 | (c >> 6 & 0x3F);
            out[o++] = 0x80 | (c & 0x3F);
        }
        else
        {
            out[o++] = 0xF0 | c >> 18;
            out[o++] = 0x80 | (c >> 12 & 0x3F);
            out[o++] = 0x80 | (c >> 6 & 0x3F);
            out[o++] = 0x80 | (c & 0x3F);
        }
    }
    out[o] = '\0';
    return out;
}

/* No domain, ".", or this machine's name (whole or its first label), in any case. */
static int is_this_machine(const char *domain)
{
    char host[256] = "";
    gethostname(host, sizeof host - 1);
    size_t label = strcspn(host, ".");
    return !*domain || !strcmp(domain, ".") || !strcasecmp(domain, host) ||
        (strlen(domain) == label && !strncasecmp(domain, host, label));
}

/* PAM's questions: the password prompt gets the password, other messages no answer. */
static int answer(int count, const struct pam_message **messages, struct pam_response **responses, void *password)
{
    struct pam_response *replies = calloc(count, sizeof *replies);
    if (!replies)
        return PAM_BUF_ERR;
    for (int i = 0; i < count; i++)
        if (messages[i]->msg_style == PAM_PROMPT_ECHO_OFF)
            replies[i].resp = strdup(password);
    *responses = replies;
    return PAM_SUCCESS;
}

/* An account of this machine whose password PAM accepts gets a new non-zero token; the logon type and
   provider are not told apart. */
int LogonUserW(const WCHAR *user, const WCHAR *domain, const WCHAR *password, int logon_type, int logon_provider, void **token)
{
    char *name = to_utf8(user), *place = to_utf8(domain), *secret = to_utf8(password);
    int error = ERROR_LOGON_FAILURE;
    *token = NULL;
    if (name && place && secret)
    {
        /* user@domain names its domain after the '@' */
        char *at = *place ? NULL : strchr(name, '@');
        if (at)
            *at++ = '\0';
        if (!is_this_machine(at ? at : place))
            error = ERROR_NO_LOGON_SERVERS;
        else
        {
            struct pam_conv conversation = { answer, secret };
            pam_handle_t *pam;
            if (pam_start("filevista", name, &conversation, &pam) == PAM_SUCCESS)
            {
                int status = pam_authenticate(pam, PAM_SILENT | PAM_DISALLOW_NULL_AUTHTOK);
                if (status == PAM_SUCCESS)
                    status = pam_acct_mgmt(pam, PAM_SILENT | PAM_DISALLOW_NULL_AUTHTOK);
                if (status == PAM_SUCCESS)
                {
                    *token = (void *)__sync_add_and_fetch(&last_token, 1);
                    error = 0;
                }
                pam_end(pam, status);
            }
        }
    }
    free(name);
    free(place);
    free(secret);
    /* Mono's Marshal.GetLastWin32Error reads errno after the call */
    errno = error;
    return !error;
}

int RevertToSelf(void)
{
    return 1;
}

int ImpersonateLoggedOnUser(void *token)
{
    return 1;
}

/* Windows' pseudo handle of the current process */
void *GetCurrentProcess(void)
{
    return (void *)(intptr_t)-1;
}

/* Tokens hold nothing to copy or free: the duplicate is the same value, and closing it does nothing. */
int DuplicateHandle(void *source_process, void *source, void *target_process, void **target, unsigned access, int inherit, unsigned options)
{
    *target = source;
    return 1;
}

int CloseHandle(void *handle)
{
    return 1;
}

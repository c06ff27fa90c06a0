/* Stand-in for Windows' credential prompt (credui.dll), with the two functions that
 * CredentialDialog imports. The prompt prints the caption and the message it is given, then reads a
 * user name and a password from the terminal; an empty user name, or no terminal, is Cancel. Where
 * CREDUI_INPUT names a file, each prompt takes that file's next line instead ("user<TAB>password";
 * an empty line or the file's end is Cancel). Under Mono, CharSet.Auto strings are UTF-8.
 * Built by scripts/standins as libcredui.so, the name Mono probes for credui.dll. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <termios.h>

#define NO_ERROR 0
#define ERROR_CANCELLED 1223

typedef struct {
    int cbSize;
    void *hwndParent;
    const char *pszMessageText;
    const char *pszCaptionText;
    void *hbmBanner;
} CREDUI_INFO;

static FILE *input;
static char input_path[4096];

/* Reads one line without its end into buf; returns 0 at the end of the input. */
static int read_line(FILE *f, char *buf, size_t size)
{
    if (!fgets(buf, (int)size, f))
        return 0;
    buf[strcspn(buf, "\r\n")] = 0;
    return 1;
}

/* The next answer of the CREDUI_INPUT file, kept open across prompts (reopened when it names another). */
static int answer_from_file(const char *path, char *user, char *password, size_t size)
{
    char line[1024];
    if (!input || strcmp(path, input_path) != 0) {
        if (input)
            fclose(input);
        snprintf(input_path, sizeof input_path, "%s", path);
        input = fopen(path, "r");
    }
    if (!input || !read_line(input, line, sizeof line))
        return 0;
    char *tab = strchr(line, '\t');
    if (tab)
        *tab++ = 0;
    snprintf(user, size, "%s", line);
    snprintf(password, size, "%s", tab ? tab : "");
    return 1;
}

static int answer_from_terminal(char *user, char *password, size_t size)
{
    FILE *tty = fopen("/dev/tty", "r+");
    if (!tty)
        return 0;
    struct termios old, quiet;
    fputs("User name: ", tty);
    fflush(tty);
    int ok = read_line(tty, user, size);
    if (ok && *user) {
        fputs("Password: ", tty);
        fflush(tty);
        int echo_off = tcgetattr(fileno(tty), &old) == 0;
        if (echo_off) {
            quiet = old;
            quiet.c_lflag &= ~ECHO;
            tcsetattr(fileno(tty), TCSAFLUSH, &quiet);
        }
        ok = read_line(tty, password, size);
        if (echo_off)
            tcsetattr(fileno(tty), TCSAFLUSH, &old);
        fputs("\n", tty);
    }
    fclose(tty);
    return ok;
}

/* Answers with a buffer holding "user\0password\0", allocated with malloc so that Mono's
 * Marshal.FreeCoTaskMem frees it. */
unsigned int CredUIPromptForWindowsCredentials(CREDUI_INFO *info, unsigned int authError, unsigned int *authPackage,
    void *inBuffer, unsigned int inBufferSize, void **outBuffer, unsigned int *outBufferSize, int *save, unsigned int flags)
{
    char user[512] = "", password[512] = "";
    const char *path = getenv("CREDUI_INPUT");
    *outBuffer = NULL;
    *outBufferSize = 0;
    fprintf(stderr, "%s\n%s\n", info->pszCaptionText ? info->pszCaptionText : "",
        info->pszMessageText ? info->pszMessageText : "");
    int answered = path && *path ? answer_from_file(path, user, password, sizeof user)
        : answer_from_terminal(user, password, sizeof user);
    if (!answered || !*user)
        return ERROR_CANCELLED;
    size_t userSize = strlen(user) + 1, size = userSize + strlen(password) + 1;
    char *buffer = malloc(size);
    memcpy(buffer, user, userSize);
    memcpy(buffer + userSize, password, size - userSize);
    *outBuffer = buffer;
    *outBufferSize = (unsigned int)size;
    return NO_ERROR;
}

/* Copies text into a buffer of *max characters; when it does not fit, *max becomes the size needed. */
static int give(const char *text, char *buffer, int *max)
{
    int needed = (int)strlen(text) + 1;
    int fits = needed <= *max;
    if (fits)
        memcpy(buffer, text, needed);
    *max = needed;
    return fits;
}

int CredUnPackAuthenticationBuffer(int flags, const char *authBuffer, unsigned int authBufferSize,
    char *userName, int *maxUserName, char *domainName, int *maxDomainName, char *password, int *maxPassword)
{
    if (!authBuffer || authBufferSize == 0)
        return 0;
    const char *secret = authBuffer + strlen(authBuffer) + 1;
    int ok = give(authBuffer, userName, maxUserName);
    ok &= give("", domainName, maxDomainName);
    ok &= give(secret, password, maxPassword);
    return ok;
}

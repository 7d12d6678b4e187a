/* Stand-in for the SynCTI recording board driver SHP_A3.dll (a device, not rebuilt here).
 * The board comes from ShConfig.ini ([Board] SerialNo, Model, MaxCh); each channel's type, state and
 * caller id from ShChannels.txt beside it ("channel type state callerid" a line, "-" for no caller id),
 * read again at each call so that a try can lift a line or ring it. SsmRecToFile writes an empty WAV. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

static char boardDir[1024];
static int started = 0, serialNo = 0, model = 0, maxCh = 0;
static char lastErr[1024] = "";

/* Windows path as this machine's: drive letter dropped, backslashes to slashes */
static void localPath(const char *win, char *out, size_t n)
{
    if (win[0] && win[1] == ':') win += 2;
    snprintf(out, n, "%s", win);
    for (char *p = out; *p; p++) if (*p == '\\') *p = '/';
}

static int iniInt(const char *file, const char *key)
{
    char line[512];
    int v = 0;
    size_t k = strlen(key);
    FILE *f = fopen(file, "r");
    if (!f) return 0;
    while (fgets(line, sizeof line, f))
        if (strncmp(line, key, k) == 0 && line[k] == '=') v = atoi(line + k + 1);
    fclose(f);
    return v;
}

/* reads the line of channel ch: field 0 type, 1 state; callerId gets field 2 */
static int channelField(int ch, int field, char *callerId, size_t n)
{
    char path[1200], line[256], cid[128];
    int c, type, state, v = -1;
    if (!started) { snprintf(lastErr, sizeof lastErr, "CTI not started"); return -1; }
    snprintf(path, sizeof path, "%sShChannels.txt", boardDir);
    FILE *f = fopen(path, "r");
    if (!f) { snprintf(lastErr, sizeof lastErr, "%s not found", path); return -1; }
    while (fgets(line, sizeof line, f)) {
        cid[0] = 0;
        if (sscanf(line, "%d %d %d %127s", &c, &type, &state, cid) >= 3 && c == ch && ch < maxCh) {
            v = field == 0 ? type : state;
            if (callerId) snprintf(callerId, n, "%s", strcmp(cid, "-") ? cid : "");
            break;
        }
    }
    fclose(f);
    if (v == -1) snprintf(lastErr, sizeof lastErr, "channel %d not on the board", ch);
    return v;
}

int SsmStartCti(const char *cfgFile, const char *indexFile)
{
    char cfg[1024];
    localPath(cfgFile, cfg, sizeof cfg);
    if (access(cfg, R_OK) != 0) { snprintf(lastErr, sizeof lastErr, "%s not found", cfg); return -1; }
    snprintf(boardDir, sizeof boardDir, "%s", cfg);
    char *slash = strrchr(boardDir, '/');
    if (slash) slash[1] = 0; else boardDir[0] = 0;
    serialNo = iniInt(cfg, "SerialNo");
    model = iniInt(cfg, "Model");
    maxCh = iniInt(cfg, "MaxCh");
    started = 1;
    return 0;
}

int SsmGetMaxCh(void) { return started ? maxCh : -1; }
int SsmGetPciSerialNo(int board) { return started && board == 0 ? serialNo : -1; }
int SsmGetBoardModel(int board) { return started && board == 0 ? model : -1; }
int SsmSetEvent(int event, int reference, int enable, void *eventSet) { return started ? 0 : -1; }
int SsmGetChType(int ch) { return channelField(ch, 0, NULL, 0); }
int SsmGetChState(int ch) { return channelField(ch, 1, NULL, 0); }
int SsmGetIgnoreLineVoltage(int ch) { return channelField(ch, 0, NULL, 0) == -1 ? -1 : 0; }

int SsmGetCallerId(int ch, char *buf)
{
    char cid[128];
    if (channelField(ch, 1, cid, sizeof cid) == -1) return -1;
    strcpy(buf, cid);
    return 0;
}

int SsmGetLastErrMsg(char *buf)
{
    strcpy(buf, lastErr);
    return 0;
}

/* format 1: 16-bit PCM, 8 kHz, mono */
int SsmRecToFile(int ch, const char *file, int format, unsigned startPos, int len, unsigned recTime, int mask)
{
    char path[1024];
    if (channelField(ch, 1, NULL, 0) == -1) return -1;
    if (format != 1) { snprintf(lastErr, sizeof lastErr, "record format %d not supported", format); return -1; }
    localPath(file, path, sizeof path);
    FILE *f = fopen(path, "wb");
    if (!f) { snprintf(lastErr, sizeof lastErr, "cannot create %s", path); return -1; }
    unsigned char h[44] = "RIFF\44\0\0\0WAVEfmt \20\0\0\0\1\0\1\0\100\37\0\0\200\76\0\0\2\0\20\0data\0\0\0\0";
    fwrite(h, 1, 44, f);
    fclose(f);
    return 0;
}

/* Stand-in for the JD100 card reader's native library (termb.dll), built as libtermb.so. The
 * reader is a device and is not rebuilt: the card lying on it is the folder that the environment
 * variable TERMB_CARD names, holding base.bin, the 192-byte record as the reader returns it, and
 * photo.bmp, the holder's photo, which a card may lack. Each call returns 1 on success. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define RECORD_SIZE 192

static int port_open = 0;

/* Opens a file of the card lying on the reader, or returns NULL when there is none. */
static FILE *open_card_file(const char *name)
{
    char path[4096];
    const char *card = getenv("TERMB_CARD");
    if (card == NULL)
        return NULL;
    snprintf(path, sizeof path, "%s/%s", card, name);
    return fopen(path, "rb");
}

/* Serial ports are numbered 1 to 16 and USB ports 1001 to 1016. */
int InitComm(int port)
{
    port_open = (port >= 1 && port <= 16) || (port >= 1001 && port <= 1016);
    return port_open;
}

int CloseComm(void)
{
    port_open = 0;
    return 1;
}

int Authenticate(void)
{
    FILE *f = port_open ? open_card_file("base.bin") : NULL;
    if (f == NULL)
        return 0;
    fclose(f);
    return 1;
}

/* Copies the card's photo, where it has one, as photo.bmp into the folder this library was
 * loaded from. */
static void write_photo(void)
{
    char path[4096], buf[4096];
    const char *slash;
    size_t n;
    Dl_info info;
    FILE *in, *out;
    if (!dladdr((void *)write_photo, &info) || info.dli_fname == NULL)
        return;
    slash = strrchr(info.dli_fname, '/');
    snprintf(path, sizeof path, "%.*sphoto.bmp", slash ? (int)(slash - info.dli_fname + 1) : 0, info.dli_fname);
    if ((in = open_card_file("photo.bmp")) == NULL)
        return;
    if ((out = fopen(path, "wb")) != NULL)
    {
        while ((n = fread(buf, 1, sizeof buf, in)) > 0)
            fwrite(buf, 1, n, out);
        fclose(out);
    }
    fclose(in);
}

int ReadBaseMsg(unsigned char *msg, int *len)
{
    unsigned char record[RECORD_SIZE + 1];
    size_t n;
    FILE *f = port_open ? open_card_file("base.bin") : NULL;
    if (f == NULL)
        return 0;
    n = fread(record, 1, sizeof record, f);
    fclose(f);
    if (n != RECORD_SIZE)
        return 0;
    memcpy(msg, record, RECORD_SIZE);
    *len = RECORD_SIZE;
    write_photo();
    return 1;
}

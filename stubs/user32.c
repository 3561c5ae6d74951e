/* Stand-in for the Windows message box (user32.dll's MessageBox), built off Windows only.
   It has no window: it writes "title: text" as UTF-8 to standard error and answers IDOK (1). */
#include <stdio.h>
#include <uchar.h>

static void put_utf8(const char16_t *s)
{
    for (; s && *s; s++)
    {
        unsigned long c = *s;
        /* A high surrogate followed by a low one makes one code point above U+FFFF. */
        if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00);
        if (c < 0x80) fputc((int)c, stderr);
        else if (c < 0x800) fprintf(stderr, "%c%c", (int)(0xC0 | c >> 6), (int)(0x80 | (c & 0x3F)));
        else if (c < 0x10000) fprintf(stderr, "%c%c%c", (int)(0xE0 | c >> 12), (int)(0x80 | (c >> 6 & 0x3F)), (int)(0x80 | (c & 0x3F)));
        else fprintf(stderr, "%c%c%c%c", (int)(0xF0 | c >> 18), (int)(0x80 | (c >> 12 & 0x3F)), (int)(0x80 | (c >> 6 & 0x3F)), (int)(0x80 | (c & 0x3F)));
    }
}

int MessageBox(void *owner, const char16_t *text, const char16_t *title, unsigned type)
{
    (void)owner;
    (void)type;
    put_utf8(title);
    fputs(": ", stderr);
    put_utf8(text);
    fputc('\n', stderr);
    fflush(stderr);
    return 1;
}

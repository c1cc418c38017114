/* Stand-in for the SMS modem library Mysms.dll of smsend, which can't be had here: InitModem
 * opens nothing and says yes; SendSms writes each message with its number to the outbox file
 * named by $MYSMS_OUTBOX (default sms_outbox.txt in the working folder). */
#include <stdio.h>
#include <stdlib.h>
#include <time.h>

int InitModem(int com, int baud)
{
    return 1;
}

int SendSms(int com, int baud, const char *context, const char *code, int english, int mianti, int report)
{
    const char *path = getenv("MYSMS_OUTBOX");
    FILE *f = fopen(path && *path ? path : "sms_outbox.txt", "a");
    char stamp[32];
    time_t now = time(NULL);
    if (f == NULL || code == NULL || *code == 0)
    {
        if (f) fclose(f);
        return 0;
    }
    strftime(stamp, sizeof stamp, "%Y-%m-%d %H:%M:%S", localtime(&now));
    fprintf(f, "%s\t%s\t%s\n", stamp, code, context ? context : "");
    fclose(f);
    return 1;
}

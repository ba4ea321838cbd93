/* Stand-in for the iOS WeChat bridge that WeChatIOS imports from "__Internal". It prints each call
   with its arguments and answers that WeChat is not installed and cannot be opened. */
#include <stdio.h>

static void show(const char *call, int count, const char **args)
{
    printf("%s(", call);
    for (int i = 0; i < count; i++)
    {
        printf(i == 0 ? "%s" : ", %s", args[i] ? args[i] : "null");
    }
    printf(")\n");
    fflush(stdout);
}

void _Awake(const char *appid, const char *universallink, const char *unityObject, const char *unityMethod)
{
    const char *args[] = { appid, universallink, unityObject, unityMethod };
    show("_Awake", 4, args);
}

void _Login(void)
{
    show("_Login", 0, NULL);
}

void _Pay(const char *partnerid, const char *prepayid, const char *package, const char *nonceStr,
    const char *timestamp, const char *sign)
{
    const char *args[] = { partnerid, prepayid, package, nonceStr, timestamp, sign };
    show("_Pay", 6, args);
}

#define SHARE(name) void name(const char *target, const char *title, const char *description) \
    { const char *args[] = { target, title, description }; show(#name, 3, args); }

SHARE(_ShareImageSession)
SHARE(_ShareImageTimeline)
SHARE(_ShareWebSession)
SHARE(_ShareWebTimeline)

int _IsWeChatInstalled(void)
{
    show("_IsWeChatInstalled", 0, NULL);
    return 0;
}

int _OpenWeChat(void)
{
    show("_OpenWeChat", 0, NULL);
    return 0;
}

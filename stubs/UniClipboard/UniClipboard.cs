// Stand-in for the UniClipboard plug-in: the system clipboard, kept in memory.
public static class UniClipboard
{
    static string text = "";

    public static string GetText()
    {
        return text;
    }

    public static void SetText(string value)
    {
        text = value;
    }
}

/*
 * Hands a URL to Process.Start so the system shell opens it.
 */
using System;
using System.Diagnostics;

namespace ApplicationRelay
{
    public class CallApplication
    {
        // 既定のブラウザでURLを開く
        public static void OpenDefaultBrowser(string url)
        {
            Process.Start(url);
        }
    }
}

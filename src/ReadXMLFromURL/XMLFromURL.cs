/*
 * Checks a license by downloading a text document over HTTP, pulling a name and a mail value out
 * of it with regular expressions, and comparing the mail with the caller's input. LicenseCheck
 * drives the flow: WebResponse must succeed first, because it stores the downloaded text in the
 * shared static TextString that GetName and GetMail then search. Failures come back as false with
 * the ref title and message set, not as exceptions.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace ReadXMLFromURL
{
    public class XMLFromURL
    {
        /// <summary>
        /// Holds the body from the last successful WebResponse; calling GetName or GetMail before
        /// any download passes null to Regex.Matches, which throws.
        /// </summary>
        static string TextString;

        // ライセンス認証
        public static bool LicenseCheck(string url, string mail, ref string name, ref string title, ref string message)
        {
            if (!WebResponse(url, ref title, ref message))
            {
                return false;
            }

            // Both start empty, so a missing tag leaves "" and the getter reports false.
            string getname = "";
            string getmail = "";

            // Because || short-circuits, GetMail is not run when no name was found.
            if (!GetName(ref getname) || !GetMail(ref getmail))
            {
                title = "システムエラー";
                message = "確認中にエラーが発生しました。\r\nこの問題を作者に報告してください。";
                return false;
            }

            if (mail != getmail)
            {
                title = "入力エラー";
                message = "入力内容が正しくありません。\r\n再度確認して入力しなおしてください。";
                return false;
            }

            // The name is written back only after the mail matches.
            name = getname;
            return true;
        }
        
        // アップローダーからXMLを取得
        public static bool WebResponse(string url, ref string title, ref string message)
        {
            // Sets the allowed TLS versions for the whole process before the request is created.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;

            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            HttpWebResponse res = null;

            try
            {
                req.UserAgent = "XEditorBrowser/1.0";
                req.Credentials = new NetworkCredential("user01", "YOUR_PASSWORD");
                res = (HttpWebResponse)req.GetResponse();

                Stream resStream = res.GetResponseStream();
                StreamReader sr = new StreamReader(resStream, Encoding.UTF8);
                TextString = sr.ReadToEnd();
                sr.Close();
                resStream.Close();
                return true;
            }
            catch (WebException ex)
            {
                // ProtocolError means the server answered with an error status such as 401 or 404,
                // which is shown as bad input. Failures such as timeouts are shown as connection
                // errors.
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    title = "入力エラー";
                    message = "入力内容が正しくありません。\r\n再度確認して入力しなおしてください。";
                }
                else
                {
                    title = "接続エラー";
                    message = ex.Message;
                }
                return false;
            }
            catch (Exception ex)
            {
                title = "システムエラー";
                message = ex.Message;
                return false;
            }
            finally
            {
                // Runs on success and on failure, so the response is closed after an exception
                // too.
                if (res != null)
                {
                    res.Close();
                    res = null;
                }
            }
        }

        // <name>タグの値を取得 --------------------------------------------------
        public static bool GetName(ref string getnamestring)
        {
            // Only the CDATA body of the first name element counts; <name
            // id="1"><![CDATA[Taro]]></name> yields "Taro", while a name without CDATA does not
            // match.
            Regex regex = new Regex(@"<name\b[^>]*><!\[CDATA\[(.*?)\]\]>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            foreach (Match m in regex.Matches(TextString))
            {
                getnamestring = m.Groups[1].Value;
                break;
            }
            if(getnamestring != "")
            {
                return true;
            }
            return false;
        }

        // <mail>タグの値を取得 --------------------------------------------------
        public static bool GetMail(ref string getmailstring)
        {
            Regex regex = new Regex(@"<(mail)\b[^>]*>(.*?)</\1>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            foreach (Match m in regex.Matches(TextString))
            {
                getmailstring = m.Groups[2].Value;
                break;
            }
            if (getmailstring != "")
            {
                return true;
            }
            return false;
        }

    }
}

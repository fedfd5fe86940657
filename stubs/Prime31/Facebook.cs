// Stands in for Prime31's Facebook Graph API: answers "/me/friends" and "/me" from the sign-in data.
using System;
using System.Collections;

namespace Prime31
{
    /// <summary>
    /// Unlike Prime31's class, no Graph request is sent: any other path gets an error, and fields
    /// asked for after /me? are ignored.
    /// </summary>
    public class Facebook
    {
        private static readonly Facebook theInstance = new Facebook();

        public static Facebook instance
        {
            get { return theInstance; }
        }

        // Answers on a later step with (error, result).
        public void get(string path, Action<string, object> completionHandler)
        {
            Later.Run(() =>
            {
                if (!FacebookAndroid.isSessionValid())
                {
                    completionHandler("The Facebook session is not open.", null);
                    return;
                }
                Hashtable data = FacebookAndroid.Data();
                if (path.StartsWith("/me/friends"))
                {
                    Hashtable friends = new Hashtable();
                    friends["data"] = data["friends"] as ArrayList ?? new ArrayList();
                    completionHandler(null, friends);
                }
                else if (path == "/me" || path.StartsWith("/me?"))
                {
                    completionHandler(null, data["user"]);
                }
                else
                {
                    completionHandler("Unknown graph path " + path, null);
                }
            });
        }
    }
}

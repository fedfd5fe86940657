// Stands in for Prime31's FacebookAndroid sign-in. The user and friends come from Prime31/facebook.json
// beside the program, or the file named by FACEBOOK_DATA.
using System;
using System.Collections;
using System.IO;
using System.Text.Json;

namespace Prime31
{
    /// <summary>
    /// Unlike the plugin, sign-in needs no dialog or network, and the data file is read again on
    /// each call, so editing or removing it changes the session at once.
    /// </summary>
    public class FacebookAndroid
    {
        private static string sessionUserId;

        public static void init()
        {
        }

        public static bool isSessionValid()
        {
            return sessionUserId != null && sessionUserId == UserId(Data());
        }

        /// <summary>
        /// Unlike the plugin, the permissions are ignored and no login screen is shown.
        /// </summary>
        public static void loginWithReadPermissions(string[] permissions)
        {
            Later.Run(() =>
            {
                sessionUserId = UserId(Data());
                FacebookManager.OnLogin(sessionUserId != null ? null : "No Facebook user is signed in on this device.");
            });
        }

        internal static Hashtable Data()
        {
            string path = Environment.GetEnvironmentVariable("FACEBOOK_DATA") ?? Path.Combine(AppContext.BaseDirectory, "Prime31", "facebook.json");
            if (!File.Exists(path))
            {
                return new Hashtable();
            }
            using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path)))
            {
                return Convert(doc.RootElement) as Hashtable ?? new Hashtable();
            }
        }

        private static string UserId(Hashtable data)
        {
            Hashtable user = data["user"] as Hashtable;
            return user != null ? user["id"] as string : null;
        }

        // JSON as the plugin hands it over: Hashtable, ArrayList, string, double, bool.
        private static object Convert(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    Hashtable table = new Hashtable();
                    foreach (JsonProperty p in e.EnumerateObject())
                    {
                        table[p.Name] = Convert(p.Value);
                    }
                    return table;
                case JsonValueKind.Array:
                    ArrayList list = new ArrayList();
                    foreach (JsonElement item in e.EnumerateArray())
                    {
                        list.Add(Convert(item));
                    }
                    return list;
                case JsonValueKind.String:
                    return e.GetString();
                case JsonValueKind.Number:
                    return e.GetDouble();
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return e.GetBoolean();
                default:
                    return null;
            }
        }
    }
}

// Stands in for the Facebook-friend backend: maps Facebook ids to game account ids over HTTP on 127.0.0.1.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

public static class FriendBackend
{
    private static readonly ConcurrentDictionary<string, string> accountIds = new ConcurrentDictionary<string, string>();
    private static HttpListener listener;

    public static void Main(string[] args)
    {
        Start(int.Parse(args[0]));
        Console.WriteLine("Friend backend on http://127.0.0.1:" + args[0] + "/");
        Thread.Sleep(Timeout.Infinite);
    }

    // Starts with an empty store.
    public static void Start(int port)
    {
        accountIds.Clear();
        listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        HttpListener l = listener;
        Task.Run(() =>
        {
            while (l.IsListening)
            {
                try
                {
                    Serve(l.GetContext());
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }
            }
        });
    }

    public static void Stop()
    {
        if (listener != null)
        {
            listener.Close();
            listener = null;
        }
    }

    private static void Serve(HttpListenerContext context)
    {
        Dictionary<string, string> form = new Dictionary<string, string>();
        using (StreamReader reader = new StreamReader(context.Request.InputStream))
        {
            foreach (string pair in reader.ReadToEnd().Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kv = pair.Split('=', 2);
                form[Uri.UnescapeDataString(kv[0])] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1].Replace('+', ' ')) : string.Empty;
            }
        }
        string path = context.Request.Url.AbsolutePath;
        string answer;
        int status = 200;
        string facebookId, accountId;
        if (context.Request.HttpMethod != "POST")
        {
            status = 405;
            answer = "POST only";
        }
        else if (path == "/register/" && form.TryGetValue("facebookId", out facebookId) && form.TryGetValue("paradoxId", out accountId) && facebookId != string.Empty && accountId != string.Empty)
        {
            accountIds[facebookId] = accountId;
            answer = "OK";
        }
        else if (path == "/access/")
        {
            // Asked as facebookIds[0]=..&facebookIds[1]=..; answers "facebookId,accountId" pairs.
            List<string> pairs = new List<string>();
            foreach (KeyValuePair<string, string> kv in form)
            {
                if (kv.Key.StartsWith("facebookIds[") && accountIds.TryGetValue(kv.Value, out accountId))
                {
                    pairs.Add(kv.Value + "," + accountId);
                }
            }
            answer = string.Join(" ", pairs);
        }
        else
        {
            status = path == "/register/" ? 400 : 404;
            answer = path == "/register/" ? "facebookId and paradoxId are required" : "Not found";
        }
        byte[] bytes = Encoding.UTF8.GetBytes(answer);
        context.Response.StatusCode = status;
        context.Response.ContentType = "text/plain";
        context.Response.ContentLength64 = bytes.Length;
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }
}

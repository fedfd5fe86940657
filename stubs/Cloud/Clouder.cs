// Stands in for the cloud-save service: keeps sent data per account under persistentDataPath/Cloud.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class Clouder
{
    public delegate void RequestCallbackFunc(string data, Clouder.RequestResult result);

    public enum RequestResult
    {
        Success,
        Failure,
    }

    private static Clouder instance;
    private readonly List<Action> pending = new List<Action>();

    public static Clouder Instance
    {
        get { return instance ?? (instance = new Clouder()); }
    }

    public bool HasPendingRequests
    {
        get { return this.pending.Exists(Later.IsQueued); }
    }

    public static string DataFile(string user)
    {
        return Path.Combine(Application.persistentDataPath, "Cloud", user, "data.txt");
    }

    // Answers on a later step: Failure when the account is logged out by then.
    public void SendDataAsync(PlayerAccount account, string data, Clouder.RequestCallbackFunc callback)
    {
        Action answer = () =>
        {
            if (!account.LoggedIn)
            {
                callback("Not logged in", RequestResult.Failure);
                return;
            }
            string file = DataFile(account.User);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, data);
            callback(data, RequestResult.Success);
        };
        this.pending.RemoveAll(a => !Later.IsQueued(a));
        this.pending.Add(answer);
        Later.Run(answer);
    }
}

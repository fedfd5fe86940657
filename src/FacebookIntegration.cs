/*
 * Links the player's Facebook friends to game accounts and records them in the local profile's
 * buddy lists. SyncFriends starts a coroutine that logs in through the Prime31 Facebook plugin and
 * fetches the friend list. It posts the friend ids to a backend that answers with matching account
 * GUIDs, rebuilds the profile's Facebook buddies from that answer, then fetches the player's own
 * Facebook id and registers it with the backend. Plugin callbacks and events report back by
 * setting integer flags (0 pending, 1 done, -1 failed) that the coroutine polls once per frame.
 * Result, LatestError and NumFriendsAdded expose the outcome, and in the editor a fake sync with
 * fixed ids replaces the plugin calls.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Jayrock.Json;
using Prime31;
using System.Collections;
using System.Collections.Generic;
using MagickaServerUtil;
using UnityEngine;

public class FacebookIntegration : MonoBehaviour
{
    /// <summary>
    /// Base address for both backend calls; /access/ and /register/ are appended to it. It is read
    /// once when the class is first used, so changing the environment variable later has no effect.
    /// </summary>
    private static readonly String _url = Environment.GetEnvironmentVariable("FRIEND_BACKEND_URL") ?? "http://203.0.113.10:80";

    /// <summary>
    /// Filled by _getFriendCallback or by the fake sync; populateGentlemen reads it to build its
    /// request and to map the returned ids back to names.
    /// </summary>
    private List<FacebookFriend> facebookFriends = new List<FacebookFriend>();
    /// <summary>
    /// Set by _getFacebookIdCallback or the fake sync and posted by sendFacebookId; null until one
    /// of those sets it.
    /// </summary>
    private String myFacebookId = null;

    public FacebookIntegration()
    { }

    /// <summary>
    /// Unity calls this before the first frame; it clears the in-flight handle and the counters so
    /// the first SyncFriends starts from a known state.
    /// </summary>
    private void Start()
    {
        syncCoroutine = null;
        Result = 0;
        NumFriendsAdded = 0;
    }

    /// <summary>
    /// Outcome of the latest sync: 0 while running, 1 when it finished or was cancelled, and -1
    /// when a step failed. On failure LatestError holds a key naming the step, or the
    /// facebook_error_unknown value set at start when sendFacebookId fails.
    /// </summary>
    public int Result
    {
        get;
        private set;
    }

    /// <summary>
    /// Counts only backend matches that were not already trusted or blocked Facebook buddies; reset
    /// by each SyncFriends.
    /// </summary>
    public int NumFriendsAdded
    {
        get;
        private set;
    }

    /// <summary>
    /// Holds a string key, not message text; SyncFriends resets it to facebook_error_unknown, so a
    /// failure that sets no specific key reports that.
    /// </summary>
    public String LatestError
    {
        get;
        private set;
    }

    /// <summary>
    /// One entry of the Graph friend list, with its display name and Facebook id kept as strings.
    /// </summary>
    public class FacebookFriend
    {
        public String Name = String.Empty;
        public String Id = String.Empty;

        public FacebookFriend(String name, String id)
        {
            Name = name;
            Id = id;
        }
    }

    #region SyncFriends

    /// <summary>
    /// Non-null while a sync runs; every exit path of both coroutines sets it back to null so
    /// SyncFriends can start another.
    /// </summary>
    Coroutines.ICoroutineID syncCoroutine = null;
    /// <summary>
    /// Step flags polled by DoSyncFriends: 0 waiting, 1 done, -1 failed. They are written by plugin
    /// callbacks and events, not by the coroutine's own loops.
    /// </summary>
    int loginResult = 0;
    int getFriendResult = 0;
    int getFacebookIdResult = 0;
    /// <summary>
    /// Checked only while a step waits on the plugin; the blocking HTTP steps run to completion
    /// before it is looked at again.
    /// </summary>
    bool cancel = false;

    /// <summary>
    /// Takes effect at the next poll in DoSyncFriends, which then ends with Result 1, the same
    /// value as success. SyncFriends clears the flag, so a Cancel before a start has no effect.
    /// </summary>
    public void Cancel()
    {
        cancel = true;
    }

    /// <summary>
    /// Resets the outputs, then starts a coroutine. Outside the editor a call while syncCoroutine
    /// is set only logs; in the editor the fake sync starts on every call without that check.
    /// </summary>
    public void SyncFriends()
    {
        cancel = false;
        if (Application.isEditor)
        {
            Debug.Log("Starting fake facebook sync.");
            Result = 0;
            NumFriendsAdded = 0;
            LatestError = "facebook_error_unknown";
            syncCoroutine = Services.CoroutineManager.StartCoroutine(DoFakeSyncFriends());
        }
        else if (syncCoroutine == null)
        {
            Debug.Log("Starting facebook sync.");
            Result = 0;
            NumFriendsAdded = 0;
            LatestError = "facebook_error_unknown";
            syncCoroutine = Services.CoroutineManager.StartCoroutine(DoSyncFriends());
        }
        else
        {
            Debug.Log("Syncing already in progress.");
        }
    }

    /// <summary>
    /// Runs the post-login steps of DoSyncFriends with fixed ids and no plugin calls, yielding a
    /// frame between steps; the backend requests are still made.
    /// </summary>
    private IEnumerator DoFakeSyncFriends()
    {
        yield return null;
        Utility.UnusedVar(loginResult);
        Utility.UnusedVar(getFriendResult);
        Utility.UnusedVar(getFacebookIdResult);

        facebookFriends.Add(new FacebookFriend("Olle Testsson", "100000000000001"));
        facebookFriends.Add(new FacebookFriend("Karl Provsson", "100005199810030"));
        facebookFriends.Add(new FacebookFriend("Nils Exempel", "100005201890002"));
        facebookFriends.Add(new FacebookFriend("Bluh Bluhson", "100005210370012"));

        // populateGentlemen reports failure only by setting Result to -1, so the caller checks
        // Result right after it returns.
        populateGentlemen();
        if (Result == -1)
        {
            syncCoroutine = null;
            yield break;
        }

        yield return null;
        myFacebookId = "100000000000002";
        sendFacebookId();
        if (Result == -1)
        {
            syncCoroutine = null;
            yield break;
        }

        yield return null;
        Result = 1;
        syncCoroutine = null;
    }

    /// <summary>
    /// Each plugin step follows one pattern: reset its flag, yield a frame, issue the request, then
    /// poll every frame until the flag becomes 1 (go on), -1 (fail with a step-specific
    /// LatestError) or Cancel is called.
    /// </summary>
    private IEnumerator DoSyncFriends()
    {
        Debug.Log("Facebook init...");
        yield return null;
        // The plugin is initialized before the session check and any Graph request.
        FacebookAndroid.init();

        // Login.
        loginResult = 0;
        // With an open session the login wait passes at once; otherwise sessionOpenedEvent or
        // loginFailedEvent sets loginResult later.
        if (FacebookAndroid.isSessionValid())
        {
            Debug.Log("Already logged in...");
            loginResult = 1;
        }
        else
        {
            Debug.Log("Login...");
            yield return null;
            // Asks for no extra read permissions beyond the defaults.
            FacebookAndroid.loginWithReadPermissions(new string[0]);
        }
        while (loginResult != 1)
        {
            if (cancel)
            {
                Result = 1;
                syncCoroutine = null;
                yield break;
            }
            if (loginResult == -1)
            {
                Debug.Log("Failed to login to facebook.");
                // Keeps the more specific key that loginFailedEvent may have set just before it
                // flagged -1.
                if (LatestError != "facebook_error_ios6_permission")
                {
                    LatestError = "facebook_error_login";
                }
                syncCoroutine = null;
                Result = -1;
                yield break;
            }
            yield return null;
        }

        // Fetch friends.
        Debug.Log("Getting friends...");
        getFriendResult = 0;
        yield return null;
        // _getFriendCallback fills facebookFriends and sets getFriendResult when the response
        // arrives.
        Facebook.instance.get("/me/friends?limit=0", _getFriendCallback);
        while (getFriendResult != 1)
        {
            if (cancel)
            {
                Result = 1;
                syncCoroutine = null;
                yield break;
            }
            if (getFriendResult == -1)
            {
                Debug.Log("Failed to get friends from facebook.");
                LatestError = "facebook_error_friend";
                syncCoroutine = null;
                Result = -1;
                yield break;
            }
            yield return null;
        }

        Debug.Log("Populate gentlemen list with friends...");
        // The /access/ request blocks this frame until the backend answers; failure shows up only
        // in Result.
        populateGentlemen();
        if (Result == -1)
        {
            syncCoroutine = null;
            yield break;
        }

        yield return null;

        // Get my facebook id.
        Debug.Log("Getting facebook id...");
        getFacebookIdResult = 0;
        yield return null;
        // Only the id field is requested; _getFacebookIdCallback stores it in myFacebookId.
        Facebook.instance.get("/me?fields=id", _getFacebookIdCallback);
        while (getFacebookIdResult != 1)
        {
            if (cancel)
            {
                Result = 1;
                syncCoroutine = null;
                yield break;
            }
            if (getFacebookIdResult == -1)
            {
                Debug.Log("Failed to get facebook id.");
                LatestError = "facebook_error_id";
                syncCoroutine = null;
                Result = -1;
                yield break;
            }
            yield return null;
        }

        // Send my facebook id.
        Debug.Log("Send facebook id.");
        sendFacebookId();
        if (Result == -1)
        {
            syncCoroutine = null;
            yield break;
        }

        // Reached only after every step succeeded.
        Result = 1;
        syncCoroutine = null;
    }

    /// <summary>
    /// Replaces facebookFriends with the response's data array, reading each element's name and id
    /// as strings. A response without a data key leaves the list empty but still counts as success,
    /// and populateGentlemen then leaves the profile untouched.
    /// </summary>
    private void _getFriendCallback(String error, object result)
    {
        if (error != null)
        {
            getFriendResult = -1;
            Debug.LogError(error);
        }
        else
        {
            facebookFriends.Clear();
            var dict = result as Hashtable;
            if (dict.ContainsKey("data"))
            {
                var friends = dict["data"] as ArrayList;
                foreach (var f in friends)
                {
                    var friendData = f as Hashtable;
                    FacebookFriend friend = new FacebookFriend(friendData["name"] as String, friendData["id"] as String);
                    facebookFriends.Add(friend);
                }
            }
            getFriendResult = 1;
        }
    }

    /// <summary>
    /// Any exception while reading the id, such as a result that is not a Hashtable, and a null or
    /// empty id all set the flag to -1.
    /// </summary>
    private void _getFacebookIdCallback(String error, object result)
    {
        if (error != null)
        {
            getFacebookIdResult = -1;
            Debug.LogError(error);
        }
        else
        {
            try
            {
                var dict = result as Hashtable;
                myFacebookId = dict["id"] as String;
            }
            catch
            {
                Debug.LogError("Could not get my facebook id.");
                getFacebookIdResult = -1;
                return;
            }

            if (String.IsNullOrEmpty(myFacebookId))
            {
                Debug.LogError("Empty facebookId response");
                getFacebookIdResult = -1;
                return;
            }

            getFacebookIdResult = 1;
        }
    }

    /// <summary>
    /// Subscriptions pair one-to-one with OnDisable so a disabled component receives no plugin
    /// events. Only the login events change state; the other handlers only log.
    /// </summary>
    private void OnEnable()
    {
        // Listen to all the events
        FacebookManager.sessionOpenedEvent += sessionOpenedEvent;
        FacebookManager.loginFailedEvent += loginFailedEvent;
        FacebookManager.dialogCompletedWithUrlEvent += dialogCompletedWithUrlEvent;
        FacebookManager.dialogFailedEvent += dialogFailedEvent;
        FacebookManager.dialogCompletedEvent += dialogCompletedEvent;
        FacebookManager.dialogDidNotCompleteEvent += dialogDidNotCompleteEvent;
        FacebookManager.graphRequestCompletedEvent += graphRequestCompletedEvent;
        FacebookManager.graphRequestFailedEvent += graphRequestFailedEvent;
        FacebookManager.restRequestCompletedEvent += restRequestCompletedEvent;
        FacebookManager.restRequestFailedEvent += restRequestFailedEvent;
        FacebookManager.facebookComposerCompletedEvent += facebookComposerCompletedEvent;
        FacebookManager.reauthorizationFailedEvent += reauthorizationFailedEvent;
        FacebookManager.reauthorizationSucceededEvent += reauthorizationSucceededEvent;
    }

    private void OnDisable()
    {
        // Remove all the event handlers
        FacebookManager.sessionOpenedEvent -= sessionOpenedEvent;
        FacebookManager.loginFailedEvent -= loginFailedEvent;
        FacebookManager.dialogCompletedWithUrlEvent -= dialogCompletedWithUrlEvent;
        FacebookManager.dialogFailedEvent -= dialogFailedEvent;
        FacebookManager.dialogCompletedEvent -= dialogCompletedEvent;
        FacebookManager.dialogDidNotCompleteEvent -= dialogDidNotCompleteEvent;
        FacebookManager.graphRequestCompletedEvent -= graphRequestCompletedEvent;
        FacebookManager.graphRequestFailedEvent -= graphRequestFailedEvent;
        FacebookManager.restRequestCompletedEvent -= restRequestCompletedEvent;
        FacebookManager.restRequestFailedEvent -= restRequestFailedEvent;
        FacebookManager.facebookComposerCompletedEvent -= facebookComposerCompletedEvent;
        FacebookManager.reauthorizationFailedEvent -= reauthorizationFailedEvent;
        FacebookManager.reauthorizationSucceededEvent -= reauthorizationSucceededEvent;
    }

    #region event handlers

    private void sessionOpenedEvent()
    {
        loginResult = 1;
    }

    private void loginFailedEvent(string error)
    {
        Debug.Log("prime31: " + error);
        // Matching both substrings selects the iOS 6 permission key, which DoSyncFriends then
        // keeps instead of the generic login key.
        if (error.Contains("com.facebook.sdk") && error.Contains(" 2."))
        {
            LatestError = "facebook_error_ios6_permission";
        }
        loginResult = -1;
    }

    private void dialogCompletedWithUrlEvent(string url)
    {
        Debug.Log("dialogCompletedWithUrlEvent:" + url);
    }

    private void dialogFailedEvent(string error)
    {
        Debug.Log("dialogFailedEvent:" + error);
    }

    private void dialogCompletedEvent()
    {
        Debug.Log("dialogCompletedEvent");
    }

    private void dialogDidNotCompleteEvent()
    {
        Debug.Log("dialogDidNotCompleteEvent");
    }

    private void graphRequestCompletedEvent(object result)
    {
        Debug.Log("graphRequestCompletedEvent:" + result.ToString());
    }

    private void graphRequestFailedEvent(string error)
    {
        Debug.Log("graphRequestFailedEvent:" + error);
    }

    private void restRequestCompletedEvent(object result)
    {
        Debug.Log("restRequestCompletedEvent:" + result.ToString());
    }

    private void restRequestFailedEvent(string error)
    {
        Debug.Log("restRequestFailedEvent:" + error);
    }

    private void facebookComposerCompletedEvent(bool succeeded)
    {
        Debug.Log("facebookComposerCompletedEvent:" + succeeded.ToString());
    }

    private void reauthorizationFailedEvent(string error)
    {
        Debug.Log("reauthorizationFailedEvent:" + error);
    }

    private void reauthorizationSucceededEvent()
    {
        Debug.Log("reauthorizationSucceededEvent");
    }

    #endregion

    /// <summary>
    /// Sends every friend id to the backend's /access/ endpoint and rebuilds the profile's Facebook
    /// buddies from the reply. The request is synchronous, so the calling frame waits for it. With
    /// no friends nothing is sent and the profile is left as it was.
    /// </summary>
    private void populateGentlemen()
    {
        if (facebookFriends.Count > 0)
        {
            HttpWebRequest request = WebRequest.Create(_url + "/access/") as HttpWebRequest;

            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            String post_data = string.Empty;
            // Builds indexed form fields: for ids 11 and 22 the body is
            // facebookIds[0]=11&facebookIds[1]=22. Ids are appended without URL encoding.
            for (int i = 0; i < facebookFriends.Count; ++i)
            {
                if (i != 0)
                {
                    post_data += "&";
                }
                post_data += "facebookIds[" + i.ToString() + "]=" + facebookFriends[i].Id;
            }


            byte[] bytes = Encoding.UTF8.GetBytes(post_data);

            String[] ids = null;
            try
            {
                using (Stream postStream = request.GetRequestStream())
                {
                    postStream.Write(bytes, 0, bytes.Length);
                }

                using (var resp = request.GetResponse() as HttpWebResponse)
                using (StreamReader reader = new StreamReader(resp.GetResponseStream()))
                {
                    string text = reader.ReadToEnd();
                    // The reply is a list of facebookId,guid pairs separated by spaces, such as
                    // "11,<guid> 22,<guid>".
                    ids = text.Split(' ');
                }
            }
            catch
            {
                Debug.LogError("Response from backend failed when calling method 'access'");
                LatestError = "facebook_error_backend";
                this.Result = -1;
                return;
            }

            // Existing Facebook buddies are sorted by their current list before the clear, so a
            // player the user blocked stays blocked and a known friend is re-added without
            // counting as new.
            List<GuidHolder> blocked = new List<GuidHolder>();
            List<GuidHolder> trusted = new List<GuidHolder>();

            foreach (var buddy in Services.LocalProfile.GetFriendlyBuddies())
            {
                if (buddy.FacebookFriend)
                {
                    trusted.Add(new GuidHolder(buddy.Id.Id));
                }
            }

            foreach (var buddy in Services.LocalProfile.GetBlacklistedBuddies())
            {
                if (buddy.FacebookFriend)
                {
                    blocked.Add(new GuidHolder(buddy.Id.Id));
                }
            }

            // All Facebook buddies are removed and rebuilt from the reply, so one the backend no
            // longer returns is not re-added.
            Services.LocalProfile.ClearAllFacebookFriends();

            for (int i = 0; i < ids.Length; ++i)
            {
                String[] idpair = ids[i].Split(',');
                Guid guid = Guid.Empty;

                // A pair without a comma fails on idpair[1] and a malformed GUID fails in the
                // constructor; both pairs are skipped.
                try
                {
                    guid = new Guid(idpair[1]);
                }
                catch
                {
                    continue;
                }

                if (guid != Guid.Empty)
                {
                    AccountId accountId = new AccountId(guid);
                    String facebookId = idpair[0];

                    String name = null;

                    // The name comes from the Graph friend list; a returned id missing from that
                    // list is logged and skipped.
                    foreach (var friend in facebookFriends)
                    {
                        if (facebookId == friend.Id)
                        {
                            name = friend.Name;
                            break;
                        }
                    }

                    if (name == null)
                    {
                        Debug.LogError("Can't find facebook friend " + facebookId + ".. this should be impossible.");
                        continue;
                    }

                    // The fourth CreateBuddy argument is true only for new matches, the only ones
                    // counted in NumFriendsAdded.
                    if (GuidHolder.Contains(trusted, guid))
                    {
                        Services.LocalProfile.AddToFriends(MagickaServer.Client.Implementation.Buddy.CreateBuddy(accountId, name, true, false, null));
                    }
                    else if (GuidHolder.Contains(blocked, guid))
                    {
                        Services.LocalProfile.AddToBlacklist(MagickaServer.Client.Implementation.Buddy.CreateBuddy(accountId, name, true, false, null));
                    }
                    else
                    {
                        ++NumFriendsAdded;
                        Services.LocalProfile.AddToFriends(MagickaServer.Client.Implementation.Buddy.CreateBuddy(accountId, name, true, true, null));
                    }
                }
            }

            // A single update is sent after all list changes.
            Services.LocalProfile.SendUpdate();
        }
        else
        {
            Debug.Log("No friends from facebook to populate your gentlemen list with.");
        }
    }

    /// <summary>
    /// Wraps a Guid for the linear search in Contains, which scans the whole list on each lookup.
    /// </summary>
    private class GuidHolder
    {
        public Guid guid;

        public GuidHolder(Guid guid)
        {
            this.guid = guid;
        }

        public static bool Contains(List<GuidHolder> list, Guid guid)
        {
            foreach (GuidHolder gh in list)
            {
                if (gh.guid == guid)
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Registers this player's Facebook id with the backend together with the local account GUID.
    /// Success needs the body to be exactly OK; any other body or an exception sets Result to -1
    /// and leaves LatestError unchanged.
    /// </summary>
    private void sendFacebookId()
    {
        HttpWebRequest request = WebRequest.Create(_url + "/register/") as HttpWebRequest;

        request.Method = "POST";
        request.ContentType = "application/x-www-form-urlencoded";
        // Both values go into the form body without URL encoding.
        String post_data = String.Format("facebookId={0}&paradoxId={1}", myFacebookId, Services.LocalProfile.Buddy.Id.Id.ToString());

        byte[] bytes = Encoding.UTF8.GetBytes(post_data);

        try
        {
            using (Stream postStream = request.GetRequestStream())
            {
                postStream.Write(bytes, 0, bytes.Length);
            }

            string text;
            using (var resp = request.GetResponse() as HttpWebResponse)
            using (StreamReader reader = new StreamReader(resp.GetResponseStream()))
            {
                text = reader.ReadToEnd();
            }
            if (text == "OK")
            {
                Debug.Log("Sent facebook id successfully.");
            }
            else
            {
                Debug.LogError("Backend returned: " + text);
                this.Result = -1;
                return;
            }
        }
        catch
        {
            Debug.LogError("Couldn't get valid response from backend.");
            this.Result = -1;
        }
    }

    #endregion
}

// Stands in for Prime31's FacebookManager: the Facebook plugin's callback events.
using System;
using UnityEngine;

namespace Prime31
{
    /// <summary>
    /// Unlike the plugin, only OnLogin raises anything here, so the dialog, request, composer and
    /// reauthorization events never fire.
    /// </summary>
    public class FacebookManager : MonoBehaviour
    {
        public static event Action sessionOpenedEvent;
        public static event Action<string> loginFailedEvent;
        public static event Action<string> dialogCompletedWithUrlEvent;
        public static event Action<string> dialogFailedEvent;
        public static event Action dialogCompletedEvent;
        public static event Action dialogDidNotCompleteEvent;
        public static event Action<object> graphRequestCompletedEvent;
        public static event Action<string> graphRequestFailedEvent;
        public static event Action<object> restRequestCompletedEvent;
        public static event Action<string> restRequestFailedEvent;
        public static event Action<bool> facebookComposerCompletedEvent;
        public static event Action<string> reauthorizationFailedEvent;
        public static event Action reauthorizationSucceededEvent;

        internal static void OnLogin(string error)
        {
            if (error == null)
            {
                if (sessionOpenedEvent != null)
                {
                    sessionOpenedEvent();
                }
            }
            else if (loginFailedEvent != null)
            {
                loginFailedEvent(error);
            }
        }
    }
}

/*
 * Queues messages and feeds them one at a time to a single MessageGui. A new message is shown
 * straight away only when the window is not active. Otherwise it waits until the window's finished
 * hide calls ShowNextMessage, the hook set in Start, which dequeues the next message.
 */
using System.Collections.Generic;
using UnityEngine;

public class MessageHandler : MonoBehaviour
{
    private void ShowNextMessage()
    {
        // With nothing queued, the window simply stays closed.
        if (this.messages.Count == 0)
        {
            return;
        }
        MessageHandler.Message message = this.messages.Dequeue();
        // A null or empty URL picks the plain overload, so linkMsg is ignored when there is no
        // URL.
        if (string.IsNullOrEmpty(message.linkUrl))
        {
            this._messageWindow.ShowMessage(message.message, message.onDone);
        }
        else
        {
            this._messageWindow.ShowMessage(message.message, message.linkMsg, message.linkUrl, message.onDone);
        }
    }

    public void ShowMessage(string msg, MessageGui.OnDoneFunc onDone = null)
    {
        Debug.Log("MessageHandler.ShowMessage " + msg);
        this.messages.Enqueue(new MessageHandler.Message(msg, onDone, null, null));
        // Active stays true through the hide animation, so a message sent while one is closing
        // waits for the callback rather than interrupting it.
        if (!this._messageWindow.Active)
        {
            this.ShowNextMessage();
        }
    }

    public void ShowMessage(string msg, string linkMsg, string linkUrl, MessageGui.OnDoneFunc onDone = null)
    {
        Debug.Log("MessageHandler.ShowMessage " + msg + " link: " + linkUrl);
        this.messages.Enqueue(new MessageHandler.Message(msg, onDone, linkMsg, linkUrl));
        if (!this._messageWindow.Active)
        {
            this.ShowNextMessage();
        }
    }

    public void Start()
    {
        this._messageWindow.OnAnimationDone = new MessageGui.OnDoneFunc(this.ShowNextMessage);
    }

    [SerializeField]
    private MessageGui _messageWindow;

    private Queue<MessageHandler.Message> messages = new Queue<MessageHandler.Message>();

    private struct Message
    {
        public Message(string msg, MessageGui.OnDoneFunc done, string linkMsg = null, string linkUrl = null)
        {
            this.message = msg;
            this.onDone = done;
            this.linkMsg = linkMsg;
            this.linkUrl = linkUrl;
        }

        public string message;

        public string linkMsg;

        public string linkUrl;

        public MessageGui.OnDoneFunc onDone;
    }
}

/*
 * Shows chat messages as a column of labels. Each message is prefixed with its sender's coloured
 * name, wrapped into lines, and each line becomes a label clone with its own timer. After each
 * addition only the newest _textsBeforeFade - 1 lines are kept. Text comes from the network's
 * ChatMessageReceived event or from the local input box, which offline adds to the column
 * directly. FixedUpdate counts the timers down, fades each line over its last second, removes
 * expired lines and disables itself once none are left.
 */
using System.Collections.Generic;
using UnityEngine;

public class WorldChatGui : MonoBehaviour
{
    [SerializeField]
    private UIInput _input;
    [SerializeField]
    private UILabel _textPrototype;
    [SerializeField]
    private UIGrid _textHolder;
    [SerializeField]
    private float _showTime = 8;
    [SerializeField]
    private int _textsBeforeFade = 4;
    [SerializeField]
    private string[] _chatColors;

    private string defaultText;
    private bool update = false;
    private List<TextHolder> labels = new List<TextHolder>();
    /// <summary>
    /// Counts down; each new label gets the next lower number appended to its name, so no two names
    /// repeat.
    /// </summary>
    private int nextId = 100000;

    private bool hasLobbyUp = false;

    /// <summary>
    /// Turning this on restores every line to the full show time and full alpha.
    /// </summary>
    public bool HasLobbyUp
    {
        get
        {
            return hasLobbyUp;
        }

        set
        {
            hasLobbyUp = value;
            if (value)
            {
                for (int i = 0; i < labels.Count; ++i)
                {
                    labels[i].Reset(_showTime);
                }
            }
        }
    }

    public void EnableInput(bool enable)
    {
        _input.GetComponent<BoxCollider>().enabled = enable;
    }

    private class TextHolder
    {
        public UILabel label;
        public float timer;

        public TextHolder(UILabel label, float time)
        {
            this.label = label;
            this.timer = time;
        }

        /// <summary>
        /// Alpha follows the remaining time in the last second, e.g. 0.4 s left gives alpha 0.4;
        /// returns true once the line has expired.
        /// </summary>
        public bool Update(float time)
        {
            timer -= time;

            if (timer < 1)
            {
                label.color = new Color(label.color.r, label.color.g, label.color.b, timer);
            }

            return timer <= 0;
        }

        public void Reset(float time)
        {
            timer = time;
            label.color = new Color(label.color.r, label.color.g, label.color.b, 1);
        }

        public void Destroy()
        {
            if (label != null)
            {
                GameObject.Destroy(label.gameObject);
            }
        }
    }

    /// <summary>
    /// Words are packed onto a line while the total printed width stays under 24, each added with a
    /// leading space, so lines begin with a space. A word that overflows a non-empty line flushes
    /// that line and is retried (i--). A word too wide even for an empty line is cut into chunks up
    /// to width 23, and each chunk except the last ends in a dash.
    /// </summary>
    private void AddText(string text)
    {
        string[] words = text.Split(' ');
        string currentText = string.Empty;

        float width = 0;

        for (int i = 0; i < words.Length; i++)
        {
            float wordWidth = _textPrototype.font.CalculatePrintedSize(words[i], true).x;
            if (width + wordWidth < 24)
            {
                currentText += " ";
                currentText += words[i];

                width += wordWidth;

                continue;
            }

            if (width == 0)
            {
                // Do a wrap
                int j = 0;

                while (true)
                {
                    bool noDash = false;
                    while (width < 23 && j < words[i].Length)
                    {
                        currentText += words[i][j];
                        width += _textPrototype.font.CalculatePrintedSize(string.Empty + words[i][j], true).x;

                        j++;
                        if (j >= words[i].Length)
                        {
                            noDash = true;
                            break;
                        }
                    }

                    if (!noDash)
                    {
                        currentText += "-";
                    }

                    AddLine(currentText);
                    currentText = string.Empty;
                    width = 0;

                    if (j >= words[i].Length)
                    {
                        break;
                    }
                }
            }
            else
            {
                AddLine(currentText);
                currentText = string.Empty;
                width = 0;

                i--;
            }
        }

        if (width > 0)
        {
            AddLine(currentText);
        }

        // Trims from index Count - _textsBeforeFade down to 0: with _textsBeforeFade 4 and 6
        // lines, indices 2, 1 and 0 go and the newest 3 remain; with 3 or fewer lines nothing is
        // removed.
        for (int i = labels.Count - _textsBeforeFade; i >= 0; --i)
        {
            TextHolder oldest = labels[i];
            labels.RemoveAt(i);

            oldest.label.transform.parent = null;
            oldest.Destroy();
        }

        update = true;
        this.enabled = true;
    }

    private void AddLine(string line)
    {
        UILabel label = Instantiate(_textPrototype) as UILabel;
        label.transform.parent = _textHolder.transform;
        label.transform.localScale = _textPrototype.transform.localScale;
        label.transform.localPosition = _textPrototype.transform.localPosition;
        nextId--;
        label.name += nextId;
        label.text = line;

        _textHolder.Reposition();

        labels.Add(new TextHolder(label, _showTime));
    }

    /// <summary>
    /// The colour comes from the user's index, or slot 0 without a user, and a Facebook friend gets
    /// the Facebook colour. Without a usable nick the name becomes "Wizard" plus the index + 1, so
    /// index 0 shows "Wizard 1". "[-]" ends NGUI's colour markup before the message.
    /// </summary>
    private string SetupMessage(string msg, NetworkUserId user)
    {
        string name = null;
        int consoleIndex = user != null ? user.Index : 0;

        string chatColor = _chatColors[consoleIndex];
        if (user != null)
        {
            if (user.Profile != null)
            {
                if (user.Profile.Buddy != null)
                {
                    name = Utility.ReplaceWithFacebookBuddy(user.Profile.Buddy).Nick;
                    if (Utility.IsFacebookFriend(user.Profile.Buddy.Id.Id))
                    {
                        chatColor = Utility.FacebookColorS;
                    }
                }
                else
                {
                    Debug.LogWarning("WorldChatGui.SetupMessage: The user's buddy is invalid");
                }
            }
            else
            {
                Debug.Log("WorldChatGui.SetupMessage: The user's profile is invalid!");
            }

            consoleIndex = user.Index;
        }
        else
        {
            Debug.Log("WorldChatGui.SetupMessage: The user is invalid!!");
            name = "Secret wizard";
        }

        if (string.IsNullOrEmpty(name))
        {
            name = "Wizard " + (consoleIndex + 1);
        }

        return chatColor + name + ":[-] " + msg;
    }

    private void GUI_InputSubmit()
    {
        string text = _input.text;
        // Blank input and the untouched default prompt are ignored.
        if (string.IsNullOrEmpty(text.Trim()) || text == defaultText)
        {
            return;
        }

        if (Services.NetworkManager.NetworkInUse)
        {
            // Networked messages are only sent here; offline they are added locally, formatted
            // with the sender name when a local user id exists.
            Services.NetworkManager.SendChatMessage(text);
        }
        else
        {
            AddText(Services.NetworkManager.LocalUserId != null ? SetupMessage(text, Services.NetworkManager.LocalUserId) : text);
        }

        _input.text = defaultText;
    }

    private void GotChat(string msg, NetworkUserId user)
    {
        AddText(SetupMessage(msg, user));
    }

    private void Awake()
    {
        // The input's starting text is kept as the prompt to restore after each send and to ignore
        // on submit.
        defaultText = _input.text;

        Services.NetworkManager.ChatMessageReceived += GotChat;
    }

    private void Start()
    {
        NGUITools.SetActive(_textPrototype.gameObject, false);
        this.enabled = false;
    }

    private void OnDestroy()
    {
        labels.Clear();

        Services.NetworkManager.ChatMessageReceived -= GotChat;
    }

    private void FixedUpdate()
    {
        // While the lobby is up and fewer than _textsBeforeFade lines are shown, timers are held
        // and nothing fades.
        if (hasLobbyUp && labels.Count < _textsBeforeFade)
        {
            return;
        }

        for (int i = 0; i < labels.Count; ++i)
        {
            TextHolder holder = labels[i];
            if (holder.Update(Time.deltaTime))
            {
                // The index is stepped back after removal so the next line is not skipped.
                labels.RemoveAt(i--);

                holder.label.transform.parent = null;
                holder.Destroy();
            }
        }

        if (update)
        {
            _textHolder.Reposition();

            if (labels.Count == 0)
            {
                this.enabled = false;
            }
        }
    }
}

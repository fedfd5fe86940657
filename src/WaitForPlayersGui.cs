/*
 * A countdown screen listing the other players. Activate resets the timer, shows the screen and
 * rebuilds the list from the network user ids, reusing existing grid children in order before
 * cloning the list item prototype. PlayerReady plays a slot's entry animation and lowers a
 * counter. FixedUpdate shrinks the timer, stretches the progress bar and raises OnDone once when
 * time runs out.
 */
using System.Collections.Generic;
using UnityEngine;

public class WaitForPlayersGui : MonoBehaviour
{
    public delegate void OnDoneFunc();

    [SerializeField]
    private UIGrid _playerList;
    [SerializeField]
    private GameObject _listItemPrototype;
    [SerializeField]
    private float _waitTime = 15.0f;
    [SerializeField]
    private Transform _progressBar;

    [SerializeField]
    private Color[] _networkColors;

    private float timer = 0.0f;
    private List<GameObject> allItems = new List<GameObject>();
    private int readyCounter;

    public event OnDoneFunc OnDone;

    private void Awake()
    {
        NGUITools.SetActive(gameObject, false);
    }

    /// <summary>
    /// The name label gets the Facebook colour for friends, otherwise the network colour picked by
    /// the user's index. The first active Robe equip supplies the sprite. The animation is rewound
    /// and sampled so the item shows its first frame.
    /// </summary>
    private void SetupItem(GameObject item, NetworkUserId id)
    {
        UILabel label = item.GetComponentInChildren<UILabel>();
        label.text = Utility.ReplaceWithFacebookBuddy(id.Profile.Buddy).Nick;
        label.color = Utility.IsFacebookFriend(id.Profile.Buddy.Id.Id) ? Utility.FacebookColor : _networkColors[id.Index];

        var equips = id.Profile.GetActiveEquips();
        ItemIdEquip robe = null;
        foreach (ItemIdEquip equip in equips)
        {
            if (equip.ItemPrefab.Type == EquipableItem.ItemType.Robe)
            {
                robe = equip;
                break;
            }
        }

        if (robe != null)
        {
            ConfigSprite robeSprite = item.GetComponentInChildren<ConfigSprite>();
            robeSprite.Sprite = robe.Image;
        }

        Animation anim = item.GetComponentInChildren<Animation>();
        if (anim != null)
        {
            anim[anim.clip.name].time = 0;
            anim.Sample();
        }
    }

    /// <summary>
    /// Slot 0 holds null so allItems indices match user indices, and users 1 to MaxUsers-1 follow.
    /// Existing children fill slots first, extra ones are hidden, and missing ones are cloned.
    /// readyCounter starts at allItems.Count, which counts the null and empty slots too; with
    /// MaxUsers 4 that is 4.
    /// </summary>
    private void SetupPlayerList()
    {
        List<GameObject> inUse = new List<GameObject>();
        for (int i = 0; i < _playerList.transform.GetChildCount(); i++)
        {
            inUse.Add(_playerList.transform.GetChild(i).gameObject);
        }

        allItems.Clear();
        allItems.Add(null);

        int index = 0;
        for (int i = 1; i < NetworkManager.MaxUsers; ++i)
        {
            NetworkUserId id = Services.NetworkManager.GetUserId(i);
            GameObject item = null;
            if (id != null)
            {
                if (inUse.Count > index)
                {
                    SetupItem(inUse[index], id);
                    item = inUse[index];
                }
                else
                {
                    GameObject newItem = Instantiate(_listItemPrototype) as GameObject;
                    newItem.transform.parent = _listItemPrototype.transform.parent;
                    newItem.transform.position = _listItemPrototype.transform.position;
                    newItem.transform.localScale = _listItemPrototype.transform.localScale;
                    SetupItem(newItem, id);
                    item = newItem;
                }

                ++index;
            }

            allItems.Add(item);
        }

        for (; index < inUse.Count; ++index)
        {
            NGUITools.SetActive(inUse[index], false);
        }

        _playerList.Reposition();

        readyCounter = allItems.Count;
    }

    /// <summary>
    /// Out-of-range or empty slots are ignored and do not change the counter.
    /// </summary>
    public void PlayerReady(int index)
    {
        if (index < allItems.Count && allItems[index] != null)
        {
            AnimationActivator activator = allItems[index].GetComponentInChildren<AnimationActivator>();
            if (activator != null)
            {
                activator.PlayIn();
            }

            --readyCounter;
        }
    }

    /// <summary>
    /// The timer is reset before the list is rebuilt, so the countdown starts fresh on each
    /// activation.
    /// </summary>
    public void Activate()
    {
        this.enabled = true;
        timer = _waitTime;
        NGUITools.SetActive(gameObject, true);

        SetupPlayerList();
    }

    public void Deactivate()
    {
        this.enabled = false;
        NGUITools.SetActive(gameObject, false);
    }

    public float WaitTime
    {
        get
        {
            return _waitTime;
        }
    }

    public float TimeLeft
    {
        get
        {
            return timer;
        }
    }

    public bool Active
    {
        get
        {
            return this.gameObject.active;
        }
    }

    private void FixedUpdate()
    {
        timer -= Time.deltaTime;

        if (_progressBar != null)
        {
            // Fraction of time elapsed, clamped to 0..1; with _waitTime 15 and 6 s left the bar is
            // at 0.6.
            float progress = Mathf.Clamp(1 - timer / _waitTime, 0, 1);

            Vector3 scale = _progressBar.localScale;
            scale.x = progress;
            _progressBar.localScale = scale;
        }

        if (timer <= 0)
        {
            // Disabling first stops the countdown, so OnDone fires only once per activation.
            this.enabled = false;

            if (OnDone != null)
            {
                OnDone();
            }
        }
    }
}

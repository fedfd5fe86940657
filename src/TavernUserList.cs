/*
 * Fills a grid with copies of an item prototype, one per buddy, and moves or destroys entries
 * between such grids. UpdateList replaces all entries and stores the Facebook button's visibility
 * and click action. OnEnable reapplies that visibility. Drops reach OnItemDropped through the
 * TavernDropButton base.
 */
using System;
using System.Collections.Generic;
using MagickaServer.Client.Interfaces;
using UnityEngine;

/// <summary>
/// A grid of players; dropping an item on the list raises OnItemDropped.
/// </summary>
public class TavernUserList : TavernDropButton
{
    [SerializeField]
    private UIGrid _grid;

    [SerializeField]
    private TavernUserListItem _itemPrototype;

    [SerializeField]
    private GameObject _facebookButton;

    private Action onFacebookButton;

    private bool showFacebookButton;

    private void Awake()
    {
        UIEventListener.Get(_facebookButton).onClick = delegate(GameObject go)
        {
            // Runs the action stored by the latest UpdateList.
            onFacebookButton();
        };
    }

    /// <summary>
    /// Showing a screen activates every child; the button keeps the state UpdateList gave it.
    /// </summary>
    private void OnEnable()
    {
        NGUITools.SetActive(_facebookButton, showFacebookButton);
    }

    public void AddItem(TavernUserListItem item)
    {
        Transform oldParent = item.transform.parent;
        item.transform.parent = _grid.transform;
        if (oldParent != null)
        {
            // The grid the item left is repositioned too, which closes the gap it left.
            oldParent.GetComponent<UIGrid>().Reposition();
        }
        _grid.Reposition();
    }

    public static void RemoveItem(TavernUserListItem item)
    {
        UIGrid grid = item.transform.parent.GetComponent<UIGrid>();
        // Destroy takes effect only at the end of the frame, so the item is unparented first to
        // keep the following Reposition from laying it out.
        item.transform.parent = null;
        UnityEngine.Object.Destroy(item.gameObject);
        grid.Reposition();
    }

    public void UpdateList(IList<IBuddy> buddies, bool showFacebookButton, Action onFacebookButton)
    {
        // Walks backwards because unparenting a child shifts the indices of the ones after it;
        // children are detached for the same Reposition reason as in RemoveItem.
        for (int i = _grid.transform.childCount - 1; i >= 0; i--)
        {
            Transform child = _grid.transform.GetChild(i);
            child.parent = null;
            UnityEngine.Object.Destroy(child.gameObject);
        }
        foreach (IBuddy buddy in buddies)
        {
            TavernUserListItem item = (TavernUserListItem)UnityEngine.Object.Instantiate(_itemPrototype);
            // The copy is activated, so a hidden prototype still yields visible entries.
            NGUITools.SetActive(item.gameObject, true);
            item.transform.parent = _grid.transform;
            // Assigning transform.parent keeps the world scale, so the prototype's local scale is
            // copied back afterwards.
            item.transform.localScale = _itemPrototype.transform.localScale;
            item.Setup(buddy);
        }
        this.onFacebookButton = onFacebookButton;
        this.showFacebookButton = showFacebookButton;
        NGUITools.SetActive(_facebookButton, showFacebookButton);
        _grid.Reposition();
    }
}

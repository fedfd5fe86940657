/*
 * Write-only setters that pass a reward entry's name and sprite key straight to its text and
 * sprite components.
 */
using System;
using UnityEngine;

public class LevelRewardGui : MonoBehaviour
{
    public string ItemName
    {
        set
        {
            this._itemName.String = value;
        }
    }

    public string ItemImage
    {
        set
        {
            this._itemImage.Sprite = value;
        }
    }

    [SerializeField]
    private ConfigText _itemName;

    [SerializeField]
    private ConfigSprite _itemImage;
}

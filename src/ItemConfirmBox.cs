using UnityEngine;

/// <summary>
/// Asks whether to buy an item, showing its name, sprite and cost.
/// </summary>
public class ItemConfirmBox : ConfirmBoxGui
{
    [SerializeField]
    private ConfigText _itemName;
    [SerializeField]
    private ConfigSprite _itemImage;
    [SerializeField]
    private UILabel _costText;

    public void Activate(ItemId item)
    {
        this._itemName.String = item.ItemName;
        this._itemImage.Sprite = item.Image;
        this._costText.text = item.Cost.ToString(Services.PresentationCulture);
        this.Show();
    }
}

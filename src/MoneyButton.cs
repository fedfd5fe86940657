/*
 * Writes the profile's money, formatted with the presentation culture, into the label on every
 * enable and on each UpdateMoney call.
 */
using UnityEngine;

public class MoneyButton : MonoBehaviour
{
    private void OnEnable()
    {
        this._moneyLabel.text = Services.LocalProfile.Money.ToString(Services.PresentationCulture);
    }

    public void UpdateMoney()
    {
        this._moneyLabel.text = Services.LocalProfile.Money.ToString(Services.PresentationCulture);
    }

    [SerializeField]
    private UILabel _moneyLabel;
}

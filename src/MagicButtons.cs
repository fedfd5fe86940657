/*
 * Keeps the HUD's configured pairs of button and element type, registers itself with Services when
 * it wakes, and shows or hides every button at once through Visible.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The element buttons of the level's HUD, one GUIButton per element.
/// </summary>
public class MagicButtons : MonoBehaviour
{
    [Serializable]
    public class ButtonData
    {
        [SerializeField]
        private GUIButton _button;
        [SerializeField]
        private Elements _type;

        public GUIButton Button { get { return _button; } }
        public Elements ElementType { get { return _type; } }
        /// <summary>
        /// Looked up through Services.LogicData on every read, so that service has to be set before
        /// this is read.
        /// </summary>
        public Element Element { get { return Services.LogicData.Elements.GetElementForType(_type); } }
    }

    [SerializeField]
    private ButtonData[] _buttons = new ButtonData[0];

    public IList<MagicButtons.ButtonData> Buttons { get { return _buttons; } }

    public bool Visible
    {
        set
        {
            foreach (var data in _buttons)
            {
                data.Button.Visible = value;
            }
        }
    }

    private void Awake()
    {
        Services.MagicButtons = this;
    }
}

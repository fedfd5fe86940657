/*
 * Lists the unlocked maps as clickable entries built from one prototype, and opens as a window
 * that registers its Deactivate as the back action while open. Clicking an entry raises
 * OnActivateMap with that map and then OnSwitchToMap. OnDestroy drops the back action if the view
 * is destroyed while open.
 */
using System;
using UnityEngine;

public class MapViewGui : MonoBehaviour
{
    public event MapViewGui.ActivateMapFunc OnActivateMap;

    public event MapViewGui.VoidFunc OnSwitchToMap;

    public bool Active
    {
        get
        {
            return this._window.Visible;
        }
    }

    public void Activate()
    {
        this._window.PlayIn();
        Services.PushBackAction(new Action(this.Deactivate));
    }

    public void Deactivate()
    {
        this._window.PlayOut();
        Services.PopBackAction(new Action(this.Deactivate));
    }

    private void OnDestroy()
    {
        Services.PopBackAction(new Action(this.Deactivate));
    }

    /// <summary>
    /// OnSwitchToMap fires only when something handles OnActivateMap; with no listener, a click
    /// does nothing.
    /// </summary>
    private void DoActivateMap(MapObject map)
    {
        if (this.OnActivateMap != null)
        {
            this.OnActivateMap(map);
            this.GUI_SwitchToMapClicked();
        }
    }

    private void GUI_SwitchToMapClicked()
    {
        if (this.OnSwitchToMap != null)
        {
            this.OnSwitchToMap();
        }
    }

    public void SetMaps(MapObject[] maps, MapObject startMap)
    {
        // The prototype is activated first so that GetComponentInChildren can find its components,
        // which that call skips on inactive objects.
        NGUITools.SetActive(this._mapNamePrototype, true);
        int listedCount = 0;
        foreach (MapObject mapObject in maps)
        {
            // Locked episodes get no entry and keep their Visible state.
            if (!Services.LocalProfile.IsEpisodeUnlocked(mapObject.name))
            {
                continue;
            }
            GameObject entry = this._mapNamePrototype;
            ConfigText nameText = null;
            ConfigSprite nameSprite = null;
            // The first unlocked map fills the prototype; each later one is a clone placed on it,
            // under the same parent and with the same scale.
            if (listedCount > 0)
            {
                entry = (GameObject)UnityEngine.Object.Instantiate(this._mapNamePrototype);
                entry.transform.position = this._mapNamePrototype.transform.position;
                entry.transform.parent = this._mapNamePrototype.transform.parent;
                entry.transform.localScale = this._mapNamePrototype.transform.localScale;
                nameText = entry.GetComponentInChildren<ConfigText>();
                nameSprite = entry.GetComponentInChildren<ConfigSprite>();
            }
            else
            {
                nameText = entry.GetComponentInChildren<ConfigText>();
                nameSprite = entry.GetComponentInChildren<ConfigSprite>();
            }
            nameText.String = mapObject.name;
            nameSprite.Sprite = mapObject.name;
            UICheckbox checkbox = entry.GetComponentInChildren<UICheckbox>();
            if (checkbox != null)
            {
                // Only the start map's entry is checked.
                checkbox.isChecked = (mapObject == startMap);
            }
            // Every listed map is hidden here.
            mapObject.Visible = false;
            UIEventListener listener = UIEventListener.Add(entry);
            // Clones are made inactive here; the prototype is deactivated at the end.
            if (listedCount > 0)
            {
                entry.SetActiveRecursively(false);
            }
            // Copied on each iteration so that each click handler captures its own map rather than
            // a shared loop variable.
            MapObject tMap = mapObject;
            listener.onClick = delegate(GameObject obj)
            {
                this.DoActivateMap(tMap);
            };
            listedCount++;
        }
        this._mapNamesTable.repositionNow = true;
        base.enabled = false;
        // Deactivated last, after the grid has been told to reposition.
        NGUITools.SetActive(this._mapNamePrototype, false);
    }

    [SerializeField]
    private AnimationActivator _window;

    [SerializeField]
    private UIGrid _mapNamesTable;

    [SerializeField]
    private GameObject _mapNamePrototype;

    public delegate void ActivateMapFunc(MapObject obj);

    public delegate void VoidFunc();
}

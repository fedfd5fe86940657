/*
 * Exposes effect prefabs set in the inspector and registers itself in Services when it wakes, so
 * other code reaches them through Services.PrefabManager.
 */
using System;
using UnityEngine;

/// <summary>
/// The level scene's shared effect prefabs.
/// </summary>
public class PrefabManager : MonoBehaviour
{
    [Serializable]
    public class EffectGroup
    {
        [SerializeField]
        private Elements _element;
        [SerializeField]
        private BaseEffect _load;

        public Elements Element { get { return _element; } }
        public BaseEffect Load { get { return _load; } }
    }

    [SerializeField]
    private BaseQuickEffect _worldClickFlash;
    [SerializeField]
    private BaseQuickEffect _clickFlash;
    [SerializeField]
    private EffectGroup[] _effectGroups = new EffectGroup[0];

    public BaseQuickEffect WorldClickFlash { get { return _worldClickFlash; } }
    public BaseQuickEffect ClickFlash { get { return _clickFlash; } }
    public EffectGroup[] EffectGroups { get { return _effectGroups; } }

    private void Awake()
    {
        // Plain assignment: the last PrefabManager to wake replaces any earlier one.
        Services.PrefabManager = this;
    }
}

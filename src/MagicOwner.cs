/*
 * Holds the serialized spell rules. Each combo ties a list of elements to a spell result and names
 * the magic item it belongs to. Archetype lists, starting magics and the self-cast and grab spells
 * are handed out as configured. SetupMagics builds a name index over the combos, and ComboForMagic
 * reads from that index, so SetupMagics has to run first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The spells: combos of the magic items, archetypes for any stack, the self-cast and grab spells.
/// </summary>
[Serializable]
public class MagicOwner
{
    [Serializable]
    public class Combo
    {
        [SerializeField]
        private List<Element> _components;
        [SerializeField]
        private IMagic _result;
        [SerializeField]
        private ItemIdMagic _magic;

        public List<Element> Components { get { return _components; } }
        public IMagic Result { get { return _result; } }
        public ItemIdMagic Magic { get { return _magic; } }
    }

    [SerializeField]
    private Combo[] _combos;
    [SerializeField]
    private Combo[] _spellArchetypes;
    [SerializeField]
    private Combo[] _quickArchetypes;
    [SerializeField]
    private ItemIdMagic[] _startingMagics;
    [SerializeField]
    private IMagic _selfCastSpell;
    [SerializeField]
    private IMagic _grabSpell;

    private Dictionary<string, Combo> comboForMagic;

    public IMagic SelfCastSpell { get { return _selfCastSpell; } }
    public IMagic GrabSpell { get { return _grabSpell; } }

    /// <summary>Links each magic item to its combo for the profile's play.</summary>
    public void SetupMagics(LocalProfile profile)
    {
        comboForMagic = new Dictionary<string, Combo>();
        foreach (var combo in _combos)
        {
            // Keyed by the item's name. If two combos share a magic name, the later one in the
            // array wins.
            comboForMagic[combo.Magic.name] = combo;
        }
    }

    public MagicOwner.Combo ComboForMagic(ItemIdMagic magic)
    {
        // Throws if SetupMagics has not run, because the dictionary is still null, or if no combo
        // names this magic.
        return comboForMagic[magic.name];
    }

    public IList<ItemIdMagic> GetStartingMagics()
    {
        return _startingMagics;
    }

    public List<MagicOwner.Combo> GetSpellArchetypes()
    {
        // Returns a fresh list on each call, so callers can reorder or trim it without touching
        // the serialized array.
        return new List<Combo>(_spellArchetypes);
    }

    public List<MagicOwner.Combo> GetQuickArchetypes()
    {
        return new List<Combo>(_quickArchetypes);
    }
}

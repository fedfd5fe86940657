/*
 * Data asset holding a town's shop stock in four item arrays. Add folds another shop's arrays into
 * this one, array by array, through Merge.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A town and the stock of its shop.
/// </summary>
public class TownId : ScriptableObject
{
    [Serializable]
    public class ShopInfo
    {
        [SerializeField]
        private ItemId[] _magics;
        [SerializeField]
        private ItemId[] _robes;
        [SerializeField]
        private ItemId[] _staves;
        [SerializeField]
        private ItemId[] _useItems;

        public ItemId[] GetMagics()
        {
            // The getters return the stored arrays themselves, so changing an element changes the
            // shop's stock.
            return this._magics;
        }

        public ItemId[] GetRobes()
        {
            return this._robes;
        }

        public ItemId[] GetStaves()
        {
            return this._staves;
        }

        public ItemId[] GetUseItems()
        {
            return this._useItems;
        }

        /// <summary>
        /// Adds another shop's stock; items already listed keep their place.
        /// </summary>
        public void Add(ShopInfo other)
        {
            // Each array is replaced by a new merged one, so arrays obtained earlier no longer
            // track this shop.
            this._magics = ShopInfo.Merge(this._magics, other._magics);
            this._robes = ShopInfo.Merge(this._robes, other._robes);
            this._staves = ShopInfo.Merge(this._staves, other._staves);
            this._useItems = ShopInfo.Merge(this._useItems, other._useItems);
        }

        private static ItemId[] Merge(ItemId[] first, ItemId[] second)
        {
            // A null array counts as empty, so the result is never null. Example: first {A, B} and
            // second {B, C} give {A, B, C}. Duplicates already in first stay; items from second
            // are added only if not yet listed.
            List<ItemId> list = new List<ItemId>(first ?? new ItemId[0]);
            foreach (ItemId item in second ?? new ItemId[0])
            {
                if (!list.Contains(item))
                {
                    list.Add(item);
                }
            }
            return list.ToArray();
        }
    }

    [SerializeField]
    private ShopInfo _shop;

    public ShopInfo Shop
    {
        get
        {
            return this._shop;
        }
    }
}

/*
 * Reward is a serializable record per level: money, plain and secret items, and one score
 * threshold per star.
 */
using System;
using UnityEngine;

/// <summary>
/// Holds a level's reward data.
/// </summary>
public class LevelRewads
{
    [Serializable]
    public class Reward
    {
        [SerializeField]
        private int _money;

        [SerializeField]
        private ItemId[] _items;

        [SerializeField]
        private ItemId[] _secretItems;

        [SerializeField]
        private int[] _starScores;

        public int Money
        {
            get { return this._money; }
        }

        public int MaxStars
        {
            // The star count is the number of thresholds; a missing array gives 0.
            get { return this._starScores == null ? 0 : this._starScores.Length; }
        }

        /// <summary>The plain items, then the secret ones.</summary>
        public ItemId[] GetRewards()
        {
            // Null arrays count as empty, so the result is never null.
            ItemId[] items = this._items ?? new ItemId[0];
            ItemId[] secret = this._secretItems ?? new ItemId[0];
            ItemId[] all = new ItemId[items.Length + secret.Length];
            items.CopyTo(all, 0);
            secret.CopyTo(all, items.Length);
            return all;
        }

        public bool IsRewardSecret(ItemId item)
        {
            return this._secretItems != null && Array.IndexOf(this._secretItems, item) >= 0;
        }

        public int ScoreForStar(int star)
        {
            // The star is a zero-based index; a star outside the array throws.
            return this._starScores[star];
        }
    }
}

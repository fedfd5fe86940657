/*
 * Fills in and shows a level's info window: names, quest text, survival count, money and item
 * rewards, and per-star scores, all laid out on inspector-wired widgets. Activate registers
 * Deactivate as the back action and sets which controls a network client or a level without
 * difficulty may see. It then calls SetupInfo, which reads profile state and the difficulty
 * setting and hands off to SetupRewards and SetupStars. The difficulty toggle flips the global
 * setting and reruns SetupInfo on the stored scene. Start and cancel clicks are only forwarded to
 * subscribers of the two events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LevelInfoGui : MonoBehaviour
{
    public event Action OnStartClicked;

    public event Action OnCancelClicked;

    /// <summary>
    /// Removes the back action in case the window is destroyed while still open; a new delegate for
    /// the same instance method compares equal to the one pushed in Activate.
    /// </summary>
    private void OnDestroy()
    {
        Services.PopBackAction(new Action(this.Deactivate));
    }

    private void GUI_StartClicked()
    {
        if (this.OnStartClicked != null)
        {
            this.OnStartClicked();
        }
    }

    private void GUI_CancelClicked()
    {
        if (this.OnCancelClicked != null)
        {
            this.OnCancelClicked();
        }
    }

    /// <summary>
    /// Child 0 of the rewards grid is treated as the prototype and kept; every other child is a
    /// clone from an earlier call and is rebuilt. The reward and money containers are shifted from
    /// cached base positions, so repeated calls don't stack their offsets.
    /// </summary>
    public void SetupRewards(int clearCount, LevelRewads.Reward reward, bool canHaveSecrets)
    {
        if (this._moneyRewardText != null)
        {
            // The level's base money is scaled by a multiplier looked up from the clear count and
            // then truncated, e.g. 150 with a multiplier of 0.5 shows 75.
            int value = (int)(reward.Money * Services.LogicData.GetLevelScoreMultipler(clearCount));
            this._moneyRewardText.text = value.ToString(Services.PresentationCulture);
        }
        // Children are gathered first because destroying them while indexing would change
        // childCount and the indices under the loop.
        List<Transform> oldClones = new List<Transform>();
        for (int i = 1; i < this._rewardsHolder.transform.childCount; i++)
        {
            oldClones.Add(this._rewardsHolder.transform.GetChild(i));
        }
        foreach (Transform oldClone in oldClones)
        {
            // Unparenting takes the clone out of the grid at once, since Destroy only takes effect
            // later in the frame and Reposition below would otherwise still lay it out.
            oldClone.parent = null;
            UnityEngine.Object.Destroy(oldClone.gameObject);
        }
        ItemId[] rewards = reward.GetRewards();
        if (rewards == null || rewards.Length == 0)
        {
            // With no item rewards the prototype is hidden rather than destroyed, so later calls
            // can reuse it.
            NGUITools.SetActive(this._rewardPrototype.gameObject, false);
            // A zero cache means no base position has been recorded yet; otherwise the containers
            // go back to their base before this call's offset is applied.
            if (this._rewardContainerLocalPos != Vector3.zero)
            {
                this._rewardContainer.transform.localPosition = this._rewardContainerLocalPos;
            }
            if (this._moneyContainerLocalPos != Vector3.zero)
            {
                this._moneyContainer.transform.localPosition = this._moneyContainerLocalPos;
            }
            this._rewardContainerLocalPos = this._rewardContainer.transform.localPosition;
            this._moneyContainerLocalPos = this._moneyContainer.transform.localPosition;
            // Money moves left 9 units for every digit beyond the first, e.g. a label of 1500
            // shifts by -27.
            this._moneyContainer.transform.localPosition += new Vector3(-9 * (this._moneyRewardText.text.Length - 1), 0f, 0f);
        }
        else
        {
            NGUITools.SetActive(this._rewardPrototype.gameObject, true);
            int rewardCount = 0;
            foreach (ItemId itemId in rewards)
            {
                // The first reward fills the prototype itself; each later one is a clone.
                LevelRewardGui levelRewardGui = this._rewardPrototype;
                if (rewardCount > 0)
                {
                    levelRewardGui = (LevelRewardGui)UnityEngine.Object.Instantiate(this._rewardPrototype);
                    // World position is copied before reparenting and scale after it, so the clone
                    // sits on the prototype and keeps its local scale under the same parent.
                    levelRewardGui.transform.position = this._rewardPrototype.transform.position;
                    levelRewardGui.transform.parent = this._rewardPrototype.transform.parent;
                    levelRewardGui.transform.localScale = this._rewardPrototype.transform.localScale;
                }
                // Secret rewards show the configured placeholder name but still show their real
                // image.
                if (canHaveSecrets && reward.IsRewardSecret(itemId))
                {
                    levelRewardGui.ItemName = this._secretRewardText;
                }
                else
                {
                    levelRewardGui.ItemName = itemId.ItemName;
                }
                levelRewardGui.ItemImage = itemId.Image;
                rewardCount++;
            }
            if (this._rewardContainerLocalPos != Vector3.zero)
            {
                this._rewardContainer.transform.localPosition = this._rewardContainerLocalPos;
            }
            if (this._moneyContainerLocalPos != Vector3.zero)
            {
                this._moneyContainer.transform.localPosition = this._moneyContainerLocalPos;
            }
            this._rewardContainerLocalPos = this._rewardContainer.transform.localPosition;
            this._moneyContainerLocalPos = this._moneyContainer.transform.localPosition;
            // With items shown, the reward block moves right 51 units and money moves left 45 per
            // reward less 6, plus the digit shift: 2 rewards and a label of 250 give -84 - 18 =
            // -102.
            this._rewardContainer.transform.localPosition += new Vector3(51f, 0f, 0f);
            this._moneyContainer.transform.localPosition += new Vector3(-45 * rewardCount + 6, 0f, 0f);
            this._moneyContainer.transform.localPosition += new Vector3(-9 * (this._moneyRewardText.text.Length - 1), 0f, 0f);
        }
        this._rewardsHolder.Reposition();
    }

    /// <summary>
    /// Shows one StarData per star the level offers and hides the rest. A star is gold when it was
    /// earned on either difficulty; e.g. 3 max stars with 2 normal and 1 hard gives star 0 gold
    /// with the hard mark, star 1 gold with the normal checkbox, and star 2 plain.
    /// </summary>
    private void SetupStars(SceneId level, SceneId.ItemState levelState)
    {
        int normalStars = SceneId.StarNumberForState(levelState, false);
        int hardStars = SceneId.StarNumberForState(levelState, true);
        for (int i = 0; i < this._stars.Length; i++)
        {
            if (level.Rewards.MaxStars > i)
            {
                bool isGold = i < normalStars || i < hardStars;
                int score = level.Rewards.ScoreForStar(i);
                this._stars[i].Show(score, isGold, i < normalStars, i < hardStars);
            }
            else
            {
                this._stars[i].Hide();
            }
        }
    }

    public void SetupInfo(SceneId level)
    {
        this._levelNameText.String = level.DisplayLevelName;
        this._levelInfoText.String = level.DisplayLevelDesc;
        this._questName.String = level.DisplayLevelQuest;
        SceneId.ItemState levelState = Services.LocalProfile.GetLevelState(level);
        int clearCount = SceneId.ClearCountForState(levelState);
        NGUITools.SetActive(this._survivalText.gameObject, false);
        LevelSize size = level.Size;
        // Only Survival changes anything here; Medium, Large and any other size keep the computed
        // clear count.
        if (size != LevelSize.Medium)
        {
            if (size != LevelSize.Large)
            {
                if (size == LevelSize.Survival)
                {
                    // Survival levels price their reward as if never cleared and show the survival
                    // count instead.
                    clearCount = 0;
                    NGUITools.SetActive(this._survivalText.gameObject, true);
                    this._survivalText.text = Services.TextFetcher.Fetch(this._survivalTextString, new object[]
                    {
                        SceneId.SurvivalCountForState(levelState).ToString(Services.PresentationCulture)
                    });
                }
            }
        }
        // The label names the difficulty the button would switch to, which is the opposite of the
        // current setting; it is only refreshed while the difficulty root is active.
        if (this._difficultyRoot.active)
        {
            if (Services.GameSettings.Difficulty == DifficultySetting.Normal)
            {
                this._difficultyButtonLabel.text = Services.TextFetcher.Fetch("main_difficulty_Hard", new object[0]);
            }
            else
            {
                this._difficultyButtonLabel.text = Services.TextFetcher.Fetch("main_difficulty_Normal", new object[0]);
            }
        }
        // Secret rewards may be hidden only until the level's state carries the Clear flag.
        this.SetupRewards(clearCount, level.Rewards, (levelState & SceneId.ItemState.Clear) == SceneId.ItemState.None);
        this.SetupStars(level, levelState);
    }

    /// <summary>
    /// The difficulty root is set up before SetupInfo because that method checks whether it is
    /// active. currentScene is stored so the difficulty toggle can rebuild the same level.
    /// </summary>
    public void Activate(SceneId level)
    {
        Services.PushBackAction(new Action(this.Deactivate));
        NGUITools.SetActive(this._window.gameObject, true);
        NGUITools.SetActive(this._difficultyRoot, true);
        if (Services.NetworkManager.IsClient)
        {
            NGUITools.SetActive(this._okButton, false);
            NGUITools.SetActive(this._cancelButton, false);
            NGUITools.SetActive(this._difficultyRoot, false);
        }
        if (level.HideDifficulty)
        {
            NGUITools.SetActive(this._difficultyRoot, false);
        }
        this.SetupInfo(level);
        this.currentScene = level;
        this._window.PlayIn();
    }

    public void Deactivate()
    {
        this._window.PlayOut();
        Services.PopBackAction(new Action(this.Deactivate));
    }

    /// <summary>
    /// Flips between Normal and Hard, with any non-Normal setting becoming Normal, then rebuilds
    /// the window so the rewards, stars and button label match.
    /// </summary>
    private void GUI_SetHard()
    {
        if (Services.GameSettings.Difficulty == DifficultySetting.Normal)
        {
            Services.GameSettings.Difficulty = DifficultySetting.Hard;
        }
        else
        {
            Services.GameSettings.Difficulty = DifficultySetting.Normal;
        }
        this.SetupInfo(this.currentScene);
    }

    public bool Active
    {
        get
        {
            return this._window.Visible;
        }
    }

    [SerializeField]
    private AnimationActivator _window;

    [SerializeField]
    private ConfigText _levelNameText;

    [SerializeField]
    private ConfigText _levelInfoText;

    [SerializeField]
    private ConfigText _questName;

    [SerializeField]
    private UILabel _survivalText;

    [SerializeField]
    private string _survivalTextString;

    [SerializeField]
    private UIGrid _rewardsHolder;

    [SerializeField]
    private LevelRewardGui _rewardPrototype;

    [SerializeField]
    private GameObject _okButton;

    [SerializeField]
    private GameObject _cancelButton;

    [SerializeField]
    private GameObject _difficultyRoot;

    [SerializeField]
    private UILabel _moneyRewardText;

    [SerializeField]
    private LevelInfoGui.StarData[] _stars;

    [SerializeField]
    private string _secretRewardText;

    [SerializeField]
    private UILabel _difficultyButtonLabel;

    [SerializeField]
    private GameObject _rewardContainer;

    [SerializeField]
    private GameObject _moneyContainer;

    private SceneId currentScene;

    /// <summary>
    /// Base local positions of the reward and money containers, captured on the first SetupRewards
    /// call; zero means they have not been captured yet.
    /// </summary>
    private Vector3 _rewardContainerLocalPos = Vector3.zero;

    private Vector3 _moneyContainerLocalPos = Vector3.zero;

    [Serializable]
    public class StarData
    {
        /// <summary>
        /// Zero hides the score label; a positive amount gets a leading plus and takes the get
        /// colour when the star was earned, the other colour when it was not.
        /// </summary>
        public void Show(int money, bool gotIt, bool gotEasy, bool gotHard)
        {
            NGUITools.SetActive(this._root, true);
            if (money == 0)
            {
                NGUITools.SetActive(this._text.gameObject, false);
            }
            else
            {
                NGUITools.SetActive(this._text.gameObject, true);
                string sign = (money <= 0) ? "-" : "+";
                this._text.text = sign + money.ToString(Services.PresentationCulture);
                this._text.color = ((!gotIt) ? this._notGetColor : this._getColor);
            }
            // The hard mark replaces the normal checkbox, so at most one of them shows.
            NGUITools.SetActive(this._checkbox, !gotHard && gotEasy);
            NGUITools.SetActive(this._hardCheck, gotHard);
        }

        public void Hide()
        {
            NGUITools.SetActive(this._root, false);
        }

        [SerializeField]
        private GameObject _root;

        [SerializeField]
        private UILabel _text;

        [SerializeField]
        private GameObject _checkbox;

        [SerializeField]
        private GameObject _hardCheck;

        [SerializeField]
        private Color _getColor = Color.gray;

        [SerializeField]
        private Color _notGetColor = Color.green;
    }
}

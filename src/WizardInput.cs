/*
 * Turns touch input and element-button presses into the local wizard's movement and spellcasting.
 * Element buttons push elements onto a stack, shown as scaled button copies above the wizard. The
 * next screen tap resolves that stack to a magic: first an exact combo, then a combo after
 * fire+water or cold+water are merged, then the self-cast spell, then an archetype. The magic is
 * invoked at the tapped world point. While a grab spell is held, button presses feed a separate
 * quickspell stack instead, and its archetype runs each FixedUpdate while the touch stays down.
 * FixedUpdate also ticks cooldowns, runs the death timer that leads to a reload or level end, and
 * lays out the stacked buttons.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

using System;
using System.IO;

public class WizardInput : MonoBehaviour
{
    /// <summary>
    /// Inspector-set cooldown for one spell spawner, matched by reference against
    /// IMagic.SpawnerObject in CheckOrSetCooldown. FixedUpdate subtracts the frame time every step,
    /// so the timer can go below zero. IsCooling is true only while the timer is above zero. Set
    /// restarts it at _cooldown, which defaults to 0.25 seconds.
    /// </summary>
    [System.Serializable]
    public class SpellCooldown
    {
        [SerializeField]        
        private IMagicInfo _spell;
        [SerializeField]
        private float _cooldown = 0.25f;
        public IMagicInfo Spell { get { return _spell; } }

        private float timer;
        public bool IsCooling { get { return timer > 0; } }
        public void Set() { timer = _cooldown; }
        public void Update(float time) { timer -= time; }
    }

    /// <summary>
    /// Rule that replaces a set of elements in a stack with one result element.
    /// ResolveExtraElements applies it. Awake creates two rules: fire+water gives steam, and
    /// cold+water gives ice.
    /// </summary>
    private class Combiner
    {
        private List<Element> startingElements;
        private Element result;

        public Combiner(List<Element> elements, Element result)
        {
            startingElements = elements;
            this.result = result;
        }

        public List<Element> Elements { get { return startingElements; } }
        public Element Result { get { return result; } }
    }

    /// <summary>
    /// Pairs a starting magic that the profile has not unlocked with its item id. The first
    /// successful cast unlocks the item and drops the entry. While the entry exists, StartMagicInfo
    /// shows no name for that magic.
    /// </summary>
    private class SecretMagic
    {
        private IMagic magic;
        private ItemIdMagic item;

        public SecretMagic(IMagic magic, ItemIdMagic item)
        {
            this.magic = magic;
            this.item = item;
        }

        public IMagic Magic { get { return magic; } }
        public ItemIdMagic Item { get { return item; } }
    }

    #region Data members
    /// <summary>
    /// Squared distance, so the touch must move more than 0.5 world units from the last move target
    /// before KeepPlayerMoving issues another MoveTo.
    /// </summary>
    private const float worldSnapDistance2 = 0.25f;

    /// <summary>
    /// Passed to wizard.PrepareToCast each time an element is loaded onto the stack.
    /// </summary>
    [SerializeField]
    private int _wizardElementLoadMode = 0;
    /// <summary>
    /// Stack capacity; once the stack holds this many elements, MagicClicked ignores further
    /// elements. An opposing element can still remove one.
    /// </summary>
    [SerializeField]
    private int _maxMagics = 4;
    [SerializeField]
    private GameObject _backButtonPrefab = null;
    [SerializeField]
    private float _magicOffset = -0.2f;
    /// <summary>
    /// Scale of each stacked button copy relative to the source button's x scale. Doubled and
    /// multiplied by the button size, it also sets the spacing between copies.
    /// </summary>
    [SerializeField]
    private float _magicStackScale = 0.25f;
    [SerializeField]
    private float _magicStackScaleTime = 0.25f;
    [SerializeField]
    private Vector3 _magicInfoOffset = Vector3.zero;
    [SerializeField]
    private Vector2 _buttonClickEffectOffset = Vector2.zero;
    [SerializeField]
    private Vector2 _spawnPosition = Vector2.zero;
    /// <summary>
    /// Indexed by the local wizard index in Start. It needs an entry for every index that can
    /// occur.
    /// </summary>
    [SerializeField]
    private Vector2[] _multiplayerStartOffsets = null;
    [SerializeField]
    private Vector2 _introMoveTo = Vector2.zero;
    [SerializeField]
    private float _deathTime = 3.0f;
    [SerializeField]
    private SoundClip _cancelElementSound = null;
    [SerializeField]
    private SpellCooldown[] _spellCooldowns = null;

    /// <summary>
    /// Added to the encounter start x when spawning at an encounter. The camera x uses
    /// _cameraFromEncounter instead, clamped at zero.
    /// </summary>
    [SerializeField]
    private float _spawnFromEncounter = -7;
    [SerializeField]
    private float _cameraFromEncounter = 2;

    private IWizard wizard;

    private Camera2D camera2d;
    private InputManager input;

    private bool scriptedMovement = false;

    /// <summary>
    /// Exact-match table: the unlocked magics plus any starting magics not yet unlocked (the
    /// secrets).
    /// </summary>
    private List<MagicOwner.Combo> combos;
    /// <summary>
    /// Fallback table, searched by containment after exact matching and the self-cast spell fail.
    /// </summary>
    private List<MagicOwner.Combo> archetypes;
    /// <summary>
    /// Set when an element is loaded, so the next screen tap casts instead of moving.
    /// </summary>
    private bool shouldCastMagic;
    /// <summary>
    /// True while a grab is running; element buttons then feed quickspellStack rather than
    /// magicStack.
    /// </summary>
    private bool shouldQuickspell;
    /// <summary>
    /// Set by a move tap that landed inside the level. It lets a dragged touch keep steering the
    /// wizard until the touch lifts.
    /// </summary>
    private bool shouldMove;
    /// <summary>
    /// magicStack, imageStack and loadEffectStack are kept index-aligned: entry i of each belongs
    /// to the same loaded element. RemoveOpposingMagic removes the same index from all three.
    /// </summary>
    private List<Element> magicStack;
    private List<GUIButton> imageStack;
    private List<Combiner> extraElements;

    private List<MagicOwner.Combo> quickArchetypes;
    private List<SecretMagic> secretList;
    private List<Element> quickspellStack;
    /// <summary>
    /// currentQuickspell is the running quickspell. nextQuickspell is queued by Quickspell() and
    /// invoked on the next FixedUpdate, which then clears it.
    /// </summary>
    private IMagic currentQuickspell;
    private IMagic.InvokationData currentQuickspellInvocation;
    private IMagic nextQuickspell;
    private IMagic currentMagic;
    private IMagic.InvokationData currentInvocation;
    /// <summary>
    /// Mode returned by the last cast. With AlwaysContinue, currentMagic keeps updating after the
    /// touch lifts.
    /// </summary>
    private MagicContinueMode magicContinueMode;

    private BaseQuickEffect worldClickFlash;
    private WorldPosition previousWorldPoint;

    private InfoObject currentInfoObject;
    private IMagic selfCastSpell;

    private GrabSpell grabSpell;
    private Element physicalElement;
    private List<Element> grabSpellElements;
    private bool grabActive;

    /// <summary>
    /// Created in AllWizardsDied. While it is non-null, FixedUpdate handles only the death
    /// countdown.
    /// </summary>
    private Timer deathTimer;
    /// <summary>
    /// Set once a reload or level end has been requested, so the all-dead check does not start
    /// another timer.
    /// </summary>
    private bool isReloading;
    private bool preventReload;
    /// <summary>
    /// Records that Start subscribed to OnElementActivate, so OnDestroy knows to unsubscribe.
    /// </summary>
    private bool disabledElements;

    private List<IBaseEffect> loadEffectStack = new List<IBaseEffect>();
    /// <summary>
    /// Horizontal spacing between stacked button copies. It is recomputed from the clicked button
    /// on each element load.
    /// </summary>
    private float magicButtonSize = 1.0f;

    private GameObject backButton;

    /// <summary>
    /// Finger that started the grab or quickspell; -1 when none. HandleScreenClick watches these
    /// ids for Ended or Canceled.
    /// </summary>
    private int grabFingerId = -1;
    private int quickspellFingerId = -1;

    public Vector2 IntroMoveTo { get { return _introMoveTo; } }
    public bool PreventReload { get { return preventReload; } set { preventReload = value; } }

    #endregion

    #region Helpers
    /// <summary>
    /// Linear search by reference; returns null when the magic has no secret entry.
    /// </summary>
    static SecretMagic GetSecretMagic(IMagic magic, List<SecretMagic> list)
    {
        foreach (SecretMagic secret in list)
        {
            if (secret.Magic == magic)
                return secret;
        }
        return null;
    }

    /// <summary>
    /// Removes only the first entry whose magic matches.
    /// </summary>
    static void RemoveSecretMagic(IMagic magic, List<SecretMagic> list)
    {
        for (int index = 0; index < list.Count; ++index)
        {
            if (list[index].Magic == magic)
            {
                list.RemoveAt(index);
                break;
            }
        }
    }

    /// <summary>
    /// playerIndex must lie within _multiplayerStartOffsets.
    /// </summary>
    public Vector2 GetMultiplayerStartOffset(int playerIndex)
    {
        return _multiplayerStartOffsets[playerIndex];
    }   

    /// <summary>
    /// Looks the button up by reference in the registered magic buttons. Returns null for a button
    /// that is not registered.
    /// </summary>
    private Element ElementForButton(GUIButton button)
    {
        foreach (var data in Services.MagicButtons.Buttons)
        {
            if (data.Button == button)
                return data.Element;
        }
        return null;
    }

    /// <summary>
    /// Returns true whenever no magic is running and the wizard can reach the point, even if the
    /// move hook overrides the move. The click flash, previousWorldPoint and shouldMove are set
    /// only when the point is inside the level bounds and not in a hole.
    /// </summary>
    private bool MovePlayerTo(ScreenPosition pos)
    {
        WorldPosition wpos = camera2d.ToWorldPosition(pos);

        if (currentMagic == null && wizard.CanMoveTo(wpos))
        {
            ILogicModifier modifier = wizard.LogicModifier;
            bool overrides = modifier.OnMoveHook(wpos);

            if (!overrides)
            {
                wizard.MoveTo(wpos);
                if (Services.LevelManager.LevelBounds.Contains(wpos) && !LevelHole.IsInHole(wpos))
                {
                    Vector3 clickPosition = wpos.ToBackground();
                    // Pulls the flash 0.1 toward negative z from the background position.
                    clickPosition.z -= 0.1f;
                    Services.Factory.CreateQuickEffect(worldClickFlash, clickPosition, 1.0f, null);
                    previousWorldPoint = wpos;
                    shouldMove = true;
                }
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Re-targets only after the touch has moved past the snap distance, so small jitter does not
    /// reissue MoveTo.
    /// </summary>
    private bool KeepPlayerMoving(ScreenPosition pos)
    {
        WorldPosition wpos = camera2d.ToWorldPosition(pos);
        if (WorldPosition.DistanceSquared(wpos, previousWorldPoint) > worldSnapDistance2 && wizard.CanMoveTo(wpos))
        {
            wizard.MoveTo(wpos);
            previousWorldPoint = wpos;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Soft mode beams the button copies out over half the scale time; hard mode destroys them at
    /// once. The first element is read before clearing so the logic modifier gets a Clear
    /// notification naming it.
    /// </summary>
    private void KillMagicStack(bool hard = false)
    {
        Element element = null;
        if (magicStack.Count > 0)
        {
            element = magicStack[0];            
        }

        foreach (var button in imageStack)
        {
            if (!hard)
            {
                button.BeamOut(_magicStackScaleTime * 0.5f);
            }
            else
            {
                GameObject.Destroy(button.gameObject);
            }
        }
        imageStack.Clear();

        foreach (var effect in loadEffectStack)
        {
            if (effect != null)
                effect.StopEffect();
        }
        loadEffectStack.Clear();

        if (element != null && wizard != null)
        {
            wizard.LogicModifier.LoadElementHook(element, ElementLoadMode.Clear, Elements.None);
        }

        // A fresh list replaces the old one. A view returned earlier by CurrentStack still wraps
        // the old list.
        magicStack = new List<Element>();

        StopMagicInfo();
    }

    /// <summary>
    /// Only combos with the same element count are considered. Exact mode needs the same elements
    /// in the same order. Otherwise Except must leave nothing, which ignores order. Example: combo
    /// [Fire, Water] against stack [Water, Fire] fails exact mode but matches otherwise. The first
    /// match in combos wins.
    /// </summary>
    private MagicOwner.Combo GetMagicFromStack(List<Element> stack, bool exact = false)
    {
        foreach (var combo in combos)
        {
            if (combo.Components.Count == stack.Count)
            {
                if (exact)
                {
                    bool matched = true;
                    for (int index = 0; index < stack.Count; ++index)
                    {
                        if (combo.Components[index] != stack[index])
                        {
                            matched = false;
                            break;
                        }
                    }
                    if (matched)
                    {
                        return combo;
                    }
                }
                else
                {
                    IEnumerable<Element> except = combo.Components.Except(stack);
                    if (except.Count() == 0)
                    {
                        return combo;
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the first archetype whose components all appear in the stack; extra stack elements
    /// are allowed. Example: archetype [Fire] matches stack [Fire, Cold]. List order decides which
    /// archetype wins.
    /// </summary>
    private static MagicOwner.Combo GetSpellFromStack(List<MagicOwner.Combo> archCombos, List<Element> stack)
    {
        foreach (var arch in archCombos)
        {
            int count = 0;
            foreach (var element in arch.Components)
            {
                if (stack.Contains(element))
                {
                    ++count;
                }
            }

            if (count == arch.Components.Count)
            {
                return arch;
            }
        }
        return null;
    }

    /// <summary>
    /// Applies combine rules until none matches. Each rule removes two elements and adds one, so
    /// the loop ends. Example: [Fire, Water, Cold] becomes [Cold, Steam], and then no rule applies.
    /// </summary>
    private void FinalizeMagicStack(List<Element> stack)
    {
        while(ResolveExtraElements(stack))
        {
        }
    }

    /// <summary>
    /// Applies at most one rule per call, the first whose elements are all present. Remove takes
    /// the first occurrence of each element, then the result is appended.
    /// </summary>
    private bool ResolveExtraElements(List<Element> elementStack)
    {
        foreach (var extra in extraElements)
        {
            int count = 0;
            foreach (var element in extra.Elements)
            {
                for (int index = 0; index < elementStack.Count; ++index)
                {
                    var test = elementStack[index];
                    if (test == element)
                    {
                        ++count;
                        break;
                    }
                }
            }

            if (count == extra.Elements.Count)
            {
                foreach (var r in extra.Elements)
                {
                    elementStack.Remove(r);
                }
                elementStack.Add(extra.Result);

                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Scans from the top, so the most recently loaded opposite element is removed. Its button copy
    /// drops out and its load effect stops. Returns that element's type for the LoadElementHook
    /// call.
    /// </summary>
    private bool RemoveOpposingMagic(GUIButton button, out Elements opposingType)
    {
        var element = ElementForButton(button);
        for (int index = magicStack.Count - 1; index >= 0; --index)
        {
            if (element.IsOpposite(magicStack[index].ElementType))
            {
                opposingType = magicStack[index].ElementType;
                magicStack.RemoveAt(index);
                imageStack[index].DropOut(_magicStackScaleTime);
                imageStack.RemoveAt(index);
                if (loadEffectStack[index] != null)
                {
                    loadEffectStack[index].StopEffect();
                }
                loadEffectStack.RemoveAt(index);
                return true;
            }
        }

        opposingType = Elements.None;
        return false;
    }

    /// <summary>
    /// Same scan as RemoveOpposingMagic, but against any stack and without removing anything.
    /// </summary>
    private bool IsOpposingMagic(GUIButton button, List<Element> stack)
    {
        var element = ElementForButton(button);
        for (int index = stack.Count - 1; index >= 0; --index)
        {
            if (element.IsOpposite(stack[index].ElementType))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns true whenever the wizard reports the element as dangerous, so the caller rejects it.
    /// Damage and sound happen only if the logic modifier does not prevent the danger. The hit
    /// combines the base danger damage with the element and is dealt by the wizard to itself.
    /// </summary>
    private bool TestMagicForDanger(GUIButton button)
    {
        var element = ElementForButton(button);

        if (wizard.TestElementForDanger(element))
        {
            if (!wizard.LogicModifier.PreventElementDanger(element.ElementType))
            {
                if (element.DangerSound != null)
                {
                    Services.SoundManager.CreateSound(element.DangerSound, true);
                }

                var damageElements = Element.Combine(Services.LogicData.Elements.DangerBaseDamage, element, wizard.LogicModifier);

                // deal element damage to the wizard
                HitData hitData = new HitData(
                    wizard.LogicModifier,
                    wizard.Position,
                    damageElements, HitData.HitMode.Normal, 0, null);
                wizard.DoHit(wizard, hitData);
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// Three results. A spawner with no cooldown entry always passes. A matching entry that is
    /// still cooling blocks the cast. Otherwise the entry's cooldown restarts and the cast passes.
    /// </summary>
    private bool CheckOrSetCooldown(IMagic forMagic)
    {
        var spawner = forMagic.SpawnerObject;
        foreach (var cooldown in _spellCooldowns)
        {
            if (cooldown.Spell == spawner)
            {
                if (cooldown.IsCooling)
                    return false;
                else
                {
                    cooldown.Set();
                    return true;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Always clears the stack and returns true, whether or not anything was cast. An exact match
    /// is tried before combining: [Fire, Water] is first looked up as-is, then as [Steam]. The
    /// self-cast spell counts only if it reports Succeeded; otherwise archetypes are tried. The
    /// cooldown is checked before a secret is unlocked.
    /// </summary>
    private bool CastMagicAt(ScreenPosition pos)
    {
        shouldCastMagic = false;  
              
        WorldPosition wpos = camera2d.ToWorldPosition(pos);
        MagicOwner.Combo combo = GetMagicFromStack(magicStack, true);
        if (combo == null)
        {
            FinalizeMagicStack(magicStack);
            combo = GetMagicFromStack(magicStack, true);
        }
               
        wizard.StopCast();
        if (combo == null)
        {
            bool success = selfCastSpell != null && selfCastSpell.CanInvoke(wizard.ActualEntity, wpos, magicStack);
            if (success)
            {
                success = selfCastSpell.Invoke(wizard.ActualEntity, wpos, magicStack).mode == MagicContinueMode.Succeeded;
            }            
            if (!success)
            {
                combo = GetSpellFromStack(archetypes, magicStack);
            }
        }
        if (combo != null && CheckOrSetCooldown(combo.Result))
        {            
            SecretMagic secret = GetSecretMagic(combo.Result, secretList);
            if (secret != null)
            {
                Services.LocalProfile.UnlockItem(secret.Item);
                RemoveSecretMagic(combo.Result, secretList);
            }            

            // The whole stack is passed to the magic. The magic is kept as currentMagic only when
            // its mode asks FixedUpdate to keep updating it.
            currentInvocation = combo.Result.Invoke(wizard.ActualEntity, wpos, magicStack);
            magicContinueMode = currentInvocation.mode;
            if (magicContinueMode != MagicContinueMode.Stop && magicContinueMode != MagicContinueMode.Succeeded)
            {
                currentMagic = combo.Result;
            }
            else
            {
                currentMagic = null;
            }
        }

        KillMagicStack();
        return true;
    }

    /// <summary>
    /// Replaces the list only when it has entries, so an empty list is reused.
    /// </summary>
    private void StartQuickspell()
    {
        if (quickspellStack.Count != 0)
            quickspellStack = new List<Element>();

        shouldQuickspell = true;
    }

    /// <summary>
    /// Dangerous, opposing or already-present elements are ignored. A dangerous one still hurts the
    /// wizard inside TestMagicForDanger.
    /// </summary>
    private void AddToQuickspell(GUIButton button)
    {
        var element = ElementForButton(button);

        if (TestMagicForDanger(button) ||
            IsOpposingMagic(button, quickspellStack) ||
            quickspellStack.Contains(element))
            return;

        quickspellStack.Add(element);

        Quickspell();
    }

    /// <summary>
    /// Removes the element and any combined element built from it. Example: releasing Water removes
    /// Steam, because Steam's BaseTypes include Water. If the last element is being released and
    /// the running spell can switch elements, that spell stops first.
    /// </summary>
    private void RemoveFromQuickspell(GUIButton button)
    {
        if (quickspellStack.Count == 1 && currentQuickspell != null && currentQuickspell.CanSwitchElements)
        {
            currentQuickspell.Stop(wizard.ActualEntity, currentQuickspellInvocation);
            currentQuickspell = null;
        }

        var element = ElementForButton(button);
        for (int index = quickspellStack.Count - 1; index >= 0; --index)
        {
            var test = quickspellStack[index];
            if (test == element || (test.BaseTypes & element.ElementType) != 0)
            {
                quickspellStack.RemoveAt(index);
            }
        }

        Quickspell();
    }

    /// <summary>
    /// Recomputes after every change to the quickspell stack. An empty stack stops the running
    /// spell. A different archetype stops the current spell and queues the new one. The same
    /// archetype that cannot switch elements is cancelled and re-queued, so it restarts with the
    /// new stack. If nothing matches, the current spell keeps running.
    /// </summary>
    private void Quickspell()
    {
        FinalizeMagicStack(quickspellStack);
        if (quickspellStack.Count == 0)
        {
            if (currentQuickspell != null)
            {
                currentQuickspell.Stop(wizard.ActualEntity, currentQuickspellInvocation);
                currentQuickspell = null;
            }
            nextQuickspell = null;
        }
        else
        {
            var combo = GetSpellFromStack(quickArchetypes, quickspellStack);
            if (combo != null && CheckOrSetCooldown(combo.Result))
            {
                if (combo.Result != currentQuickspell)
                {
                    if (currentQuickspell != null)
                    {
                        currentQuickspell.Stop(wizard.ActualEntity, currentQuickspellInvocation);
                        currentQuickspell = null;
                    }
                    nextQuickspell = combo.Result;
                }
                else if (!currentQuickspell.CanSwitchElements)
                {
                    currentQuickspell.Cancel(wizard.ActualEntity, currentQuickspellInvocation);
                    currentQuickspell = null;
                    nextQuickspell = combo.Result;
                }
            }
        }
    }

    /// <summary>
    /// Read-only wrapper over the current magicStack list instance.
    /// </summary>
    public IList<Element> CurrentStack
    {
        get
        {
            return magicStack.AsReadOnly();
        }
    }

    /// <summary>
    /// Returns the Load effect of the element's effect group, or null when the element has no
    /// group.
    /// </summary>
    private static BaseEffect GetElementLoadEffect(Elements type)
    {
        PrefabManager.EffectGroup group = MagicUtility.GetEffectsForElement(type);
        if (group != null)
        {
            return group.Load;
        }
        return null;
    }

    /// <summary>
    /// Refused while networking is in use or when no grab spell exists. A Succeeded result returns
    /// true without entering grab state. A continuing result makes the grab the currentMagic and
    /// switches element buttons to quickspell mode.
    /// </summary>
    private bool TryStartGrab(ScreenPosition pos)
    {
        // Don't start grab magic during multiplayer.
        if (Services.NetworkManager.NetworkInUse) return false;
        if (grabSpell == null)
        {
            Debug.LogError("grabSpell is null");
            return false;
        }

        IMagic.InvokationData result = grabSpell.Invoke(wizard.ActualEntity, camera2d.ToWorldPosition(pos), grabSpellElements);
        if (result.mode != MagicContinueMode.Stop)
        {
            if (result.mode == MagicContinueMode.Succeeded)
            {
                return true;
            }
            currentMagic = grabSpell;
            currentInvocation = result;
            grabActive = true;
            StartQuickspell();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Stops whatever currentMagic is, then clears grab state and cancels the quickspell.
    /// </summary>
    private void ForceGrabStop()
    {
        if (currentMagic != null)
        {
            currentMagic.Stop(wizard.ActualEntity, currentInvocation);
            currentMagic = null;
        }
        grabActive = false;
        grabFingerId = -1;
        CancelQuickspell();
    }

    private void StopMagicInfo()
    {
        if (currentInfoObject != null)
        {
            currentInfoObject.Stop();
            currentInfoObject = null;
        }
    }

    /// <summary>
    /// Replaces any shown info object. It is placed at the wizard plus _magicInfoOffset, and
    /// FixedUpdate keeps it there.
    /// </summary>
    private void StartMagicInfo(IMagic magic)
    {
        StopMagicInfo();

        if (GetSecretMagic(magic, secretList) != null)
            return;

        var infoObject = magic.NameInfo;
        if (infoObject != null)
        {
            Vector3 position = wizard.Position;
            position += _magicInfoOffset;
            currentInfoObject = (InfoObject)UnityEngine.Object.Instantiate(infoObject, position, Quaternion.identity);
        }
    }
    #endregion

    #region Methods
    /// <summary>
    /// Uses Cancel, unlike the Stop used when a touch lifts. Leaves quickspellStack as it is;
    /// callers that need it empty replace it themselves.
    /// </summary>
    private void CancelQuickspell()
    {
        if (currentQuickspell != null)
        {
            currentQuickspell.Cancel(wizard.ActualEntity, currentQuickspellInvocation);
            currentQuickspell = null;
        }
        nextQuickspell = null;
        shouldQuickspell = false;       
        quickspellFingerId = -1;
    }

    /// <summary>
    /// Hard reset: destroys the button copies immediately and clears every cast, move and grab
    /// flag.
    /// </summary>
    private void CancelAllMagic()
    {
        if (currentMagic != null)
        {
            currentMagic.Cancel(wizard.ActualEntity, currentInvocation);
            currentMagic = null;
        }
        CancelQuickspell();
        if (magicStack.Count > 0)
        {
            wizard.StopCast();
        }
        KillMagicStack(true);
        quickspellStack = new List<Element>();
        grabActive = false;
        shouldCastMagic = false;
        shouldMove = false;

        StopMagicInfo();
    }

    /// <summary>
    /// A partial cancel keeps the loaded element stack and shouldCastMagic, so a later tap can
    /// still cast it.
    /// </summary>
    private void WizardCancelMagic(IWizard wiz, bool cancelAll)
    {
        if (cancelAll)
        {
            CancelAllMagic();
        }
        else
        {
            if (currentMagic != null)
            {
                currentMagic.Cancel(wizard.ActualEntity, currentInvocation);
                currentMagic = null;
            }
            CancelQuickspell();
            quickspellStack = new List<Element>();
            grabActive = false;
            shouldMove = false;
        }
    }

    /// <summary>
    /// Returns true only when a tap casts or moves. UI interception is tested only on Began. A tap
    /// on UI skips cast and move, but finger releases are still checked. Only data[0] drives cast,
    /// grab and move, while all touches are scanned for the grab and quickspell fingers ending.
    /// </summary>
    private bool HandleScreenClick(IList<TouchData> data)
    {
        if (PauseableBehaviour.Paused)
            return false;

        bool intercepted = false;
        if (data[0].Phase == TouchPhase.Began)
        {
            var pixPos = ScreenPosition.ToPixelPosition(data[0].Position);
            intercepted = UICamera.IsObjectAtPosition(pixPos);
        }

        // Returns before the release checks, so a dead or scripted wizard never processes
        // finger-up here.
        if (wizard == null || wizard.IsDead || scriptedMovement || !wizard.CanCast)
        {
            return false;
        }

        if (!intercepted)
        {
            if(data[0].Phase == TouchPhase.Began)
            {
                if(Services.HudGui.UseItemGui.IsOpen)
                {
                    Services.HudGui.UseItemGui.Close();
                }

                ScreenPosition pos = data[0].Position;
                // Casting takes precedence over grabbing and moving, but only while no magic is
                // running.
                if (shouldCastMagic && currentMagic == null)
                {
                    return CastMagicAt(pos);
                }

                // A grab is tried before moving; only a failed grab turns the tap into a move.
                if (TryStartGrab(pos))
                {
                    grabFingerId = data[0].FingerId;
                    quickspellFingerId = data[0].FingerId;
                }
                else
                {
                    return MovePlayerTo(pos);
                }
            }
            else if (data[0].Phase == TouchPhase.Moved && currentMagic == null && currentQuickspell == null)
            {
                if (shouldMove)
                {
                    return (KeepPlayerMoving(data[0].Position));
                }
            }
        }   

        if (shouldQuickspell)
        {
            for (int index = data.Count - 1; index >= 0; --index)
            {
                if (data[index].FingerId == quickspellFingerId)
                {
                    if (data[index].Phase == TouchPhase.Ended ||
                        data[index].Phase == TouchPhase.Canceled)
                    {
                        CancelQuickspell();
                    }
                }
            }
        }

        if (grabActive)
        {
            for (int index = data.Count - 1; index >= 0; --index)
            {
                if (data[index].FingerId == grabFingerId)
                {
                    if (data[index].Phase == TouchPhase.Ended ||
                        data[index].Phase == TouchPhase.Canceled)
                    {
                        ForceGrabStop();
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Checks run in order: quickspell mode first, then danger, then opposing elements, then
    /// capacity, and only then is the element loaded.
    /// </summary>
    void MagicClicked(GUIButton button)
    {
        if (PauseableBehaviour.Paused || wizard.IsDead || scriptedMovement || button.Disable)
            return;

        if (shouldQuickspell)
        {
            AddToQuickspell(button);
            return;
        }

        var element = ElementForButton(button);

        if (TestMagicForDanger(button))
        {
            wizard.LogicModifier.LoadElementHook(element, ElementLoadMode.Danger, Elements.None);
            return;
        }

        Elements opposingType;
        if (RemoveOpposingMagic(button, out opposingType))
        {
            wizard.LogicModifier.LoadElementHook(element, ElementLoadMode.Opposing, opposingType);
            // When the opposing removal empties the stack, the cast pose ends and the next tap
            // moves instead of casting.
            if (magicStack.Count == 0)
            {
                wizard.StopCast();
                shouldCastMagic = false;
            }

            if (_cancelElementSound != null)
            {
                Services.SoundManager.CreateSound(_cancelElementSound, true);
            }

            StopMagicInfo();
            return;
        }

        if (magicStack.Count >= _maxMagics)
            return;

        StopMagicInfo();

        shouldCastMagic = true;

        // The copy starts at the wizard's foreground position, with z set 0.25 from the source
        // button's z.
        Vector3 position = wizard.Position.ToForeground();
        position.z = button.transform.position.z + 0.25f;

        GUIButton magicButton = (GUIButton)GameObject.Instantiate(
            button, position, Quaternion.identity);
        Vector3 scale = button.transform.lossyScale;
        magicButton.transform.parent = button.transform.parent;
        // Example: button Size 1 and _magicStackScale 0.25 give a spacing of 0.5 between copies in
        // FixedUpdate.
        magicButtonSize = magicButton.Size * _magicStackScale * 2.0f;

        // Starts at zero scale and grows to the scaled size over _magicStackScaleTime.
        magicButton.transform.localScale = Vector3.zero;
        magicButton.ScaleIn(_magicStackScale * scale.x, _magicStackScaleTime);
        imageStack.Add(magicButton);
        var sprite = magicButton.GetComponent<UISprite>();
        // Lowers the NGUI depth so the copy draws under sprites with higher depth.
        sprite.depth -= 5;

        magicStack.Add(element);

        var effect = GetElementLoadEffect(element.ElementType);
        var backgroundEffect = Services.Factory.CreateEffect(effect, wizard.EffectData, 1, null);
        // Added even when the effect is null, so loadEffectStack stays index-aligned with
        // magicStack; the stop loops skip nulls.
        loadEffectStack.Add(backgroundEffect);

        Services.Factory.CreateQuickEffect(Services.PrefabManager.ClickFlash,
             button.transform.position + new Vector3(_buttonClickEffectOffset.x, _buttonClickEffectOffset.y, -0.5f),
             1, camera2d.transform);
                

        wizard.Stop();
        wizard.PrepareToCast(_wizardElementLoadMode);

        wizard.LogicModifier.LoadElementHook(element, ElementLoadMode.Normal, Elements.None);
        shouldMove = false;

        // Name info appears only for an exact match of the stack as loaded, before any combining.
        var combo = GetMagicFromStack(magicStack, true);
        if (combo != null)
        {
            StartMagicInfo(combo.Result);
        }
    }

    /// <summary>
    /// Every button release goes to quickspell removal, even outside quickspell mode.
    /// </summary>
    void MagicReleased(GUIButton button)
    {
        RemoveFromQuickspell(button);
    }

    void WizardDied(IWizard wizard)
    {
        CancelAllMagic();
        camera2d.ShowDeathFlash(false);
    }

    private void ReloadLevelAfterDeath()
    {
        Services.ReloadCurrentScene();
    }

    /// <summary>
    /// Only the server or single player starts the countdown. FixedUpdate then returns early, so no
    /// second timer is created while this one exists.
    /// </summary>
    void AllWizardsDied()
    {
        if (Services.NetworkManager.IsServerOrSingle)
        {
            deathTimer = new Timer(_deathTime);
        }
    }

    /// <summary>
    /// Returns true when input is blocked or when Invoke succeeds. The item is consumed only when
    /// Invoke returns false, which also returns false.
    /// </summary>
    bool OnUseItemClicked(ItemIdUse item)
    {
        if(PauseableBehaviour.Paused || wizard.IsDead || scriptedMovement)
           return true;

        WorldPosition pos = wizard.Position;
        if (!item.Invoke(wizard.ActualEntity, pos))
        {
            if (item.IsConsumable)
                Services.LocalProfile.ConsumeItem(item);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Activate and Deactivate change only the listed buttons. Set enables the listed buttons and
    /// disables all others; for example, Set with Fire|Water leaves only those two enabled. Magic
    /// is cancelled afterwards in every mode.
    /// </summary>
    void ActivateElements(Elements elements, LevelData.ElementActivateMode mode)
    {
        switch (mode)
        {
            case LevelData.ElementActivateMode.Activate:
            case LevelData.ElementActivateMode.Deactivate:
                bool disable = mode == LevelData.ElementActivateMode.Deactivate;
                foreach (var data in Services.MagicButtons.Buttons)
                {
                    if ((data.ElementType & elements) != 0)
                    {
                        data.Button.Disable = disable;
                    }
                }
                break;
            case LevelData.ElementActivateMode.Set:
                foreach (var data in Services.MagicButtons.Buttons)
                {
                    if ((data.ElementType & elements) != 0)
                    {
                        data.Button.Disable = false;
                    }
                    else
                    {
                        data.Button.Disable = true;
                    }
                }
                break;
        }

        CancelAllMagic();
    }

    #endregion

    #region Unity methods/delegates

    /// <summary>
    /// Magics are set up from the profile before the combo tables are built from it. Buttons with
    /// Elements.None get no click or release handler.
    /// </summary>
    void Awake()
    {
        Services.LogicData.Magics.SetupMagics(Services.LocalProfile);
        camera2d = Services.Camera;
        input = Services.InputManager;
        input.Bind(HandleScreenClick, InputProirity.Wizard, InputLayers.Player);
        worldClickFlash = Services.PrefabManager.WorldClickFlash;

        magicStack = new List<Element>();
        quickspellStack = new List<Element>();
        imageStack = new List<GUIButton>();
        foreach (var data in Services.MagicButtons.Buttons)
        {
            if (data.ElementType != Elements.None)
            {
                data.Button.OnClick = MagicClicked;
                data.Button.OnRelease = MagicReleased;
            }
        }

        ElementOwner elementOwner = Services.LogicData.Elements;
        var fire = elementOwner.GetElementForType(Elements.Fire);
        var cold = elementOwner.GetElementForType(Elements.Cold);
        var water = elementOwner.GetElementForType(Elements.Water);
        var steam = elementOwner.GetElementForType(Elements.Steam);
        var ice = elementOwner.GetElementForType(Elements.Ice);

        extraElements = new List<Combiner>();
        extraElements.Add(new Combiner(new List<Element> { fire, water }, steam));
        extraElements.Add(new Combiner(new List<Element> { cold, water }, ice));

        MagicOwner magicOwner = Services.LogicData.Magics;
        selfCastSpell = magicOwner.SelfCastSpell;

        physicalElement = elementOwner.GetElementForType(Elements.Physical);
        grabSpellElements = new List<Element> { physicalElement };

        grabSpell = (GrabSpell)magicOwner.GrabSpell;

        combos = new List<MagicOwner.Combo>();
        // Unlocked magics come first, so one of them wins an exact match before any secret combo
        // with the same elements.
        foreach (ItemIdMagic magicId in Services.LocalProfile.GetUnlockedMagics())
        {
            combos.Add(magicOwner.ComboForMagic(magicId));
        }

        secretList = new List<SecretMagic>();
        foreach (ItemIdMagic magicId in magicOwner.GetStartingMagics())
        {
            if (!Services.LocalProfile.IsUnlocked(magicId))
            {
                MagicOwner.Combo combo = magicOwner.ComboForMagic(magicId);
                combos.Add(combo);
                secretList.Add(new SecretMagic(combo.Result, magicId));
            }
        }

        archetypes = magicOwner.GetSpellArchetypes();
        quickArchetypes = magicOwner.GetQuickArchetypes();

        // StartLevel runs when the scene reports that setup has finished.
        Services.SceneFinishedSetup += StartLevel;
    }

    /// <summary>
    /// Spawns the wizard at an encounter or at _spawnPosition, each plus this player's offset. The
    /// wizard then starts in scripted movement: invincible, without collision, and ignoring input
    /// until StopScriptedMovement is called.
    /// </summary>
    void Start()
    {
        int index = Services.LocalWizardIndex;
        if (Services.StartAtEncounter >= 0)
        {
            EncounterArea.DisableEncounterBeforeId(Services.StartAtEncounter);
            Vector2 encPos = EncounterArea.GetAreaForId(Services.StartAtEncounter).StartPos;
            Vector2 wizPos = encPos;
            wizPos.x += _spawnFromEncounter;
            wizPos += _multiplayerStartOffsets[index];
            wizard = Services.Factory.CreateWizard(new WorldPosition(wizPos));
            // Example: encounter x of 1 with _cameraFromEncounter 2 puts the camera at 3; results
            // below 0 are clamped to 0.
            camera2d.X = Mathf.Max(0, encPos.x + _cameraFromEncounter);
        }
        else
        {
            Vector2 spawnPos = _spawnPosition;
            spawnPos += _multiplayerStartOffsets[index];


            wizard = Services.Factory.CreateWizard(new WorldPosition(spawnPos));
            camera2d.X = 0.0f;
        }
        wizard.OnDie += WizardDied;
        wizard.OnCancelMagic += WizardCancelMagic;
        EncounterArea.OnMoveWizards += CancelAllMagic;

        var levelData = Services.LevelManager.LevelData;
        if (!levelData.DisableBack)
        {
            backButton = (GameObject)GameObject.Instantiate(_backButtonPrefab);
            Services.GuiRoot.Attach(backButton.transform, GUIRoot.Anchor.TopLeft);
        }
        
        Services.HudGui.UseItemGui.OnClick += OnUseItemClicked;
        Services.HudGui.UseItemGui.ActivateItems(Services.LocalProfile.GetActiveUseItems());

        if (levelData.HideHud)
        {
            Services.HudGui.Deactivate();
        }

        // Disables buttons whose type shares any bit with the level's disabled set. The level's
        // activate event is subscribed only if some element is disabled.
        var disabled = levelData.GetDisabledElements();
        foreach (var data in Services.MagicButtons.Buttons)
        {
            if ((data.ElementType & disabled) != 0)
            {
                data.Button.Disable = true;
            }
        }

        disabledElements = false;
        if (disabled != Elements.None)
        {
            disabledElements = true;
            levelData.OnElementActivate += ActivateElements;
        }

        StartScriptedMovement();

        // Only the server answers wait-status requests from other players.
        if (Services.NetworkManager.IsServer)
        {
            Services.NetworkManager.RegisterSimpleEvent("multiWaitRequest", MultiWaitRequest);
        }
    }

    /// <summary>
    /// Undoes the subscriptions and created objects from Awake and Start. The level event is
    /// unsubscribed only if Start subscribed to it.
    /// </summary>
    void OnDestroy()
    {
        if (disabledElements)
        {
            LevelData levelData = Services.LevelManager.LevelData;
            if (levelData != null)
            {
                levelData.OnElementActivate -= ActivateElements;
            }
        }

        foreach (var button in imageStack)
        {
            if (button != null)
            {
                GameObject.Destroy(button.gameObject);
            }
        }

        if (backButton != null)
        {
            Services.GuiRoot.Detach(backButton.transform);
            GameObject.Destroy(backButton.gameObject);
        }
       
        input.Unbind(HandleScreenClick);

        Services.HudGui.UseItemGui.OnClick -= OnUseItemClicked;
        EncounterArea.OnMoveWizards -= CancelAllMagic;
        Services.SceneFinishedSetup -= StartLevel;

        if (Services.NetworkManager.IsServer)
        {
            Services.NetworkManager.UnregisterSimpleEvent("multiWaitRequest", MultiWaitRequest);
        }
    }

    /// <summary>
    /// Requires a CameraFollow component on the same GameObject.
    /// </summary>
    void StartLevel(SceneId scene)
    {
        Debug.Log(Services.LocalWizardIndex + " responded to level start");

        CameraFollow follow = GetComponent<CameraFollow>();
        follow.DoStart();
    }

    /// <summary>
    /// Time.deltaTime read inside FixedUpdate is Unity's fixed step. Steps run in order: death
    /// timer, the all-dead check, cooldowns, quickspell, the main magic, then layout.
    /// </summary>
    void FixedUpdate()
    {
        if(PauseableBehaviour.Paused)
            return;

        if (deathTimer != null)
        {
            deathTimer.Update(Time.deltaTime);
            // A wizard alive again during the countdown cancels it and shows the death flash.
            if (!wizard.IsDead)
            {
                camera2d.ShowDeathFlash(true);
                deathTimer = null;
            }
            else if (deathTimer.Done)
            {
                // With preventReload set, the finished timer is kept, so this branch repeats every
                // step until reload is allowed.
                if (preventReload)
                {
                    return;
                }
                if (wizard.IsDead)
                {                    
                    if (Services.LevelManager.LevelData.CompleteLevelOnDeath)
                    {                        
                        Services.LevelManager.SendLevelEnd();
                    }
                    else
                    {
                        ReloadLevelAfterDeath();
                    }
                    isReloading = true;
                }

                deathTimer = null;
            }
            return;
        }

        // Null slots count as dead, so the check passes when no living wizard is found in any of
        // the MaxUsers slots.
        if (!isReloading && Services.NetworkManager.IsServerOrSingle)
        {
            bool allDead = true;
            for (int index = 0; index < NetworkManager.MaxUsers; ++index)
            {
                var wiz = Services.GetWizard(index);
                if (wiz != null && !wiz.IsDead)
                {
                    allDead = false;
                    break;
                }
            }
            if (allDead)
            {
                AllWizardsDied();
                return;
            }
        }

        if (wizard.IsDead)
        {
            return;
        }

        if (_spellCooldowns != null)
        {
            foreach (var cooldown in _spellCooldowns)
            {
                cooldown.Update(Time.deltaTime);
            }
        }

        Vector3 touchPos = camera2d.ToWorldPosition(input.TouchPosition);
        // Quickspells aim at the grabbed object's position while grabbing; otherwise at the touch
        // point.
        Vector3 selectPos = grabActive ? grabSpell.TargetObjectPosition : touchPos;
        if (currentQuickspell != null)
        {
            // Lifting the touch or a false Update stops a running quickspell. A queued one is
            // invoked only if the stack still has elements, and the queue is cleared either way.
            if (!input.TouchDown)
            {
                currentQuickspell.Stop(wizard.ActualEntity, currentQuickspellInvocation);
                currentQuickspell = null;
            }
            else
            {
                currentQuickspellInvocation.dt = Time.deltaTime;
                if (!currentQuickspell.Update(wizard.ActualEntity, selectPos, currentQuickspellInvocation))
                {
                    currentQuickspell.Stop(wizard.ActualEntity, currentQuickspellInvocation);
                    currentQuickspell = null;
                }
            }
        }
        else
            if (nextQuickspell != null)
            {
                if (quickspellStack.Count > 0)
                {
                    IMagic.InvokationData result = nextQuickspell.Invoke(wizard.ActualEntity, selectPos, quickspellStack);
                    MagicContinueMode mode = result.mode;
                    if (mode != MagicContinueMode.Stop && mode != MagicContinueMode.Succeeded)
                    {
                        currentQuickspell = nextQuickspell;
                        currentQuickspellInvocation = result;
                    }
                }
                nextQuickspell = null;
            }

        if (currentMagic != null)
        {
            // Unless its mode is AlwaysContinue, the main magic stops when the touch lifts. It
            // updates against the raw touch point, not selectPos. Ending a grab also cancels its
            // quickspell.
            if (!input.TouchDown && magicContinueMode != MagicContinueMode.AlwaysContinue)
            {
                currentMagic.Stop(wizard.ActualEntity, currentInvocation);
                if (grabActive)
                {
                    grabActive = false;
                    CancelQuickspell();
                }
                currentMagic = null;
            }
            else
            {
                currentInvocation.dt = Time.deltaTime;
                if (!currentMagic.Update(wizard.ActualEntity, touchPos, currentInvocation))
                {

                    if (currentMagic != null)
                    {
                        currentMagic.Stop(wizard.ActualEntity, currentInvocation);
                        currentMagic.ShowInfo(wizard.ActualEntity, wizard.Position, false);
                    }

                    if (grabActive)
                    {
                        CancelQuickspell();
                        grabActive = false;
                    }

                    currentMagic = null;
                }
            }
        }
        else if (shouldMove && !input.TouchDown)
        {
            shouldMove = false;
        }

        // Centres the copies on the wizard, _magicOffset below it. Example: 3 copies with spacing
        // s start with offs = s, placing index 2 at +s, index 1 at 0 and index 0 at -s. Each copy
        // keeps its own z.
        int imageCount = imageStack.Count;

        if (imageCount > 0)
        {
            WorldPosition pos = wizard.Position;
            pos.Y += _magicOffset;

            float offs = magicButtonSize * (imageCount - 1) * 0.5f;
            for (int i = imageCount - 1; i >= 0; --i)
            {
                WorldPosition newPos = pos;
                newPos.X += offs;
                var button = imageStack[i];
                var buttonPos = newPos.ToForeground();
                buttonPos.z = button.transform.position.z;
                button.transform.position = buttonPos;
                offs -= magicButtonSize;
            }
        }

        if (currentInfoObject != null)
        {
            Vector3 pos = wizard.Position;
            pos += _magicInfoOffset;
            pos.z = 1.25f;
            currentInfoObject.transform.position = pos;
        }
    }

    #endregion

    /// <summary>
    /// Reply layout: one byte holding the connected user count plus one. Then, for each existing
    /// wizard slot: a byte index, a float progress (X divided by LevelLength, e.g. 50/200 = 0.25)
    /// and a dead byte of 1 or 0. The count byte comes from the connection count, not from the
    /// records written.
    /// </summary>
    private void MultiWaitRequest(string data, NetworkMessageInfo info)
    {
        using (var ms = new MemoryStream())
        {
            using (var bw = new BinaryWriter(ms))
            {
                int num_players = Services.NetworkManager.ConnectedUserCount + 1;
                bw.Write((byte)num_players);

                for (int i = 0; i < NetworkManager.MaxUsers; ++i)
                {
                    IWizard wiz = Services.GetWizard(i);
                    // The local wizard is used for its own slot when the slot lookup gives null.
                    if (wiz == null && i == Services.LocalWizardIndex)
                    {
                        wiz = Services.GetLocalWizard();
                    }

                    if (wiz != null)
                    {
                        byte index = (byte)i;
                        float progress = wiz.Position.X / Services.LevelManager.LevelData.LevelLength;
                        bw.Write(index);
                        bw.Write(progress);
                        byte wiz_dead = 0;
                        if (wiz.IsDead) wiz_dead = 1;
                        bw.Write(wiz_dead);
                    }
                }

                Services.NetworkManager.SendDataEvent("multiWaitStatus", ms.ToArray());
            }
        }
    }

    public bool InScriptedMovement
    {
        get {return scriptedMovement;}
    }

    /// <summary>
    /// Clears any pending death timer and closes the item menu. While scripted movement is on,
    /// HandleScreenClick, MagicClicked and OnUseItemClicked ignore input. Buttons are hidden only
    /// when withCutscene is true.
    /// </summary>
    public void StartScriptedMovement(bool withCutscene = true, bool disableStatuses = true)
    {
        scriptedMovement = true;
        wizard.KillableBase.Invincible = true;
        wizard.CollisionEnabled = false;
        wizard.StartScriptedMovement(disableStatuses);
        deathTimer = null;
        if (Services.HudGui.UseItemGui.IsOpen)
        {
            Services.HudGui.UseItemGui.Close();
        }
        if (withCutscene)
        {
            Services.MagicButtons.Visible = false;
        }
    }

    /// <summary>
    /// Restores damage and collision, and always shows the magic buttons, even if
    /// StartScriptedMovement did not hide them.
    /// </summary>
    public void StopScriptedMovement()
    {
        scriptedMovement = false;
        wizard.KillableBase.Invincible = false;
        wizard.CollisionEnabled = true;
        wizard.StopScriptedMovement();
        Services.MagicButtons.Visible = true;
    }
}

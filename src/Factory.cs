/*
 * Registers itself as Services.Factory on Awake, then instantiates wizards and effects for other
 * code. CreateWizard places the wizard at the foreground form of the position and records it as
 * the local wizard. The effect methods clone a prefab, parent it and multiply its own scale.
 */
using UnityEngine;

/// <summary>
/// Creates the level's wizards and effects.
/// </summary>
public class Factory : MonoBehaviour
{
    [SerializeField]
    private Wizard _wizardPrefab;

    private void Awake()
    {
        Services.Factory = this;
    }

    /// <summary>Creates the local wizard and registers it in Services.</summary>
    public IWizard CreateWizard(WorldPosition position)
    {
        Wizard wizard;
        // Without a prefab, a new GameObject with only a Wizard component is used.
        if (_wizardPrefab != null)
        {
            wizard = (Wizard)Instantiate(_wizardPrefab, position.ToForeground(), Quaternion.identity);
        }
        else
        {
            wizard = new GameObject("Wizard").AddComponent<Wizard>();
            wizard.transform.position = position.ToForeground();
        }
        Services.SetWizard(Services.LocalWizardIndex, wizard);
        return wizard;
    }

    public IBaseEffect CreateEffect(BaseEffect effect, EffectData data, float scale, Transform parent)
    {
        if (effect == null)
        {
            return null;
        }
        // An explicit parent wins; otherwise the effect is placed at the EffectData root and
        // parented to it.
        Transform root = parent != null ? parent : data.Root;
        BaseEffect instance = (BaseEffect)Instantiate(effect, root.position, Quaternion.identity);
        instance.transform.parent = root;
        // Multiplies the prefab's own local scale, so a scale of 0.5 halves whatever size the
        // prefab has.
        instance.transform.localScale *= scale;
        return instance;
    }

    public void CreateQuickEffect(BaseQuickEffect effect, Vector3 position, float scale, Transform parent)
    {
        if (effect == null)
        {
            return;
        }
        BaseQuickEffect instance = (BaseQuickEffect)Instantiate(effect, position, Quaternion.identity);
        instance.transform.parent = parent;
        instance.transform.localScale *= scale;
    }
}

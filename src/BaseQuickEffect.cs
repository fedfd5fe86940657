using UnityEngine;

/// <summary>
/// A short effect prefab (a click flash) that removes itself after its life time.
/// </summary>
public class BaseQuickEffect : MonoBehaviour
{
    [SerializeField]
    private float _lifeTime = 0.5f;

    private float age;

    private void Update()
    {
        age += Time.deltaTime;
        if (age >= _lifeTime)
        {
            Destroy(gameObject);
        }
    }
}

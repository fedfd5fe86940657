// Stands in for NGUI's NGUITools helpers.
using UnityEngine;

public static class NGUITools
{
    public static void SetActive(GameObject go, bool state)
    {
        if (go != null)
        {
            go.SetActiveRecursively(state);
        }
    }
}

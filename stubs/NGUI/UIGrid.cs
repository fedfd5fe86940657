// Stands in for NGUI's UIGrid: lays its active children out in cells.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Unlike NGUI's UIGrid, this stub does not reposition on Start: children are laid out only by
/// calling Reposition or by setting repositionNow.
/// </summary>
public class UIGrid : MonoBehaviour
{
    public enum Arrangement
    {
        Horizontal,
        Vertical,
    }

    public Arrangement arrangement = Arrangement.Horizontal;
    public int maxPerLine;
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public bool repositionNow;
    public bool sorted;

    private void Update()
    {
        if (this.repositionNow)
        {
            this.repositionNow = false;
            this.Reposition();
        }
    }

    public void Reposition()
    {
        List<Transform> children = new List<Transform>();
        for (int i = 0; i < this.transform.childCount; ++i)
        {
            Transform child = this.transform.GetChild(i);
            if (child.gameObject.active)
            {
                children.Add(child);
            }
        }
        if (this.sorted)
        {
            children.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
        }
        int x = 0;
        int y = 0;
        foreach (Transform t in children)
        {
            float z = t.localPosition.z;
            t.localPosition = this.arrangement == Arrangement.Horizontal ? new Vector3(this.cellWidth * x, -this.cellHeight * y, z) : new Vector3(this.cellWidth * y, -this.cellHeight * x, z);
            if (++x >= this.maxPerLine && this.maxPerLine > 0)
            {
                x = 0;
                ++y;
            }
        }
    }
}

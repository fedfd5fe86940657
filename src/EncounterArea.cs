using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A fight area of the level, numbered along it. A level can start at an encounter; the areas
/// before it are then switched off.
/// </summary>
public class EncounterArea : MonoBehaviour
{
    private static readonly List<EncounterArea> areas = new List<EncounterArea>();

    [SerializeField]
    private int _id;
    [SerializeField]
    private Vector2 _startPos;

    /// <summary>Raised by the level's encounter scripting when it moves the wizards.</summary>
    public static event Action OnMoveWizards;

    public Vector2 StartPos { get { return _startPos; } }

    public static void DisableEncounterBeforeId(int id)
    {
        foreach (var area in areas.ToArray())
        {
            if (area._id < id)
            {
                area.gameObject.active = false;
            }
        }
    }

    public static EncounterArea GetAreaForId(int id)
    {
        return areas.Find(a => a._id == id);
    }

    private void Awake()
    {
        areas.Add(this);
    }

    private void OnDestroy()
    {
        areas.Remove(this);
    }
}

/*
 * Collects static helpers: layer masks, 2D facing angles in degrees, angle wrapping, reuse of NGUI
 * list items, a compact binary format for lengths and flag arrays, and lookups of Facebook buddies
 * in the local profile. Each write helper has a matching read helper, and the pair must be called
 * with matching arguments, since the stream holds no type information.
 */
using System;
using System.IO;
using UnityEngine;

using MagickaServer.Client.Interfaces;
using MagickaServerUtil;

public class Utility : BaseUtility
{
    #region Const
    public const float PerspectiveDepthCorrectionValue = 0.3f;
    #endregion

    #region Ctor
    /// <summary>
    /// The private constructor keeps the class from being instantiated; its members are all static.
    /// </summary>
    private Utility()
    {
    }
    #endregion

    #region Public
    #region Obsoletes
    /// <summary>
    /// Takes a value and does nothing with it.
    /// </summary>
    public static void UnusedVar(object obj)
    {
    }
    #endregion

    #region Layers
    public static UnityLayerMasks ToLayerMask(UnityLayer[] layerList)
    {
        UnityLayerMasks mask = 0;
        foreach(UnityLayer l in layerList)
        {
            // Each layer number sets its own bit: layers 0 and 5 give 1 + 32 = 33.
            mask |= (UnityLayerMasks)(1 << (int)l);
        }
        return mask;
    }

    public static UnityLayerMasks ToLayerMask(UnityLayer layer)
    {
        return (UnityLayerMasks)(1 << (int)layer);
    }

    public static void SetLayer(GameObject obj, UnityLayer layer)
    {
        obj.layer = (int)layer;

        for(int i = 0, end = obj.transform.childCount; i < end; i++)
        {
            // Recurses depth-first so every descendant gets the same layer.
            Utility.SetLayer(obj.transform.GetChild(i).gameObject, layer);
        }
    }
    #endregion

    public static void TurnObjectTo(GameObject obj, Vector3 to)
    {
        Vector3 dif = to - obj.transform.position;

        Vector2 axis = new Vector2(1, 0);
        Vector3 rotation = obj.transform.localEulerAngles;

        // Vector2.Angle is unsigned (0 to 180), so the sign is restored from the y difference; a
        // target straight below gives -90.
        rotation.z = Vector2.Angle(axis, new Vector2(dif.x, dif.y));
        if(dif.y < 0)
        {
            rotation.z = -rotation.z;
        }

        obj.transform.localEulerAngles = rotation;
    }

    public static float AngleBetween(Vector3 from, Vector3 to)
    {
        Vector3 dif = to - from;

        Vector2 axis = new Vector2(1, 0);
        Vector2 dif2 = new Vector2(dif.x, dif.y);
        
        float angle = Vector2.Angle(axis, dif2);
        if(dif2.y < 0)
        {
            angle = -angle;
        }

        return angle;
    }

    public static Vector3 AngleToVector3(float angle)
    {
        // Mathf.Cos and Mathf.Sin take radians, while the angle helpers above return degrees.
        return new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0.0f);
    }

    public static float RotateAngleTo(float angle, float target, float turnDist)
    {
        // Cycle wraps the difference into [-180, 180) to give the shortest turn. Example: angle
        // 170, target -170 and turnDist 5: -340 wraps to 20, which is clamped to 5, giving 175.
        float change = Mathf.Clamp(Cycle(target - angle, -180, 180), -turnDist, turnDist);
        return angle + change;
    }

    public static void RotateObjectTo(GameObject obj, WorldPosition to, float turnDist)
    {
        Vector3 dif = (Vector3)to - obj.transform.position;

        Vector2 axis = new Vector2(1, 0);
        Vector2 dif2 = new Vector2(dif.x, dif.y);

        float angle = Vector2.Angle(axis, dif2);
        if(dif2.y < 0)
        {
            angle = -angle;
        }

        float rotation = Mathf.Clamp(Cycle(angle - obj.transform.localEulerAngles.z, -180, 180), -turnDist, turnDist);
        // Rotate applies the clamped step relative to the current z rotation.
        obj.transform.Rotate(new Vector3(0, 0, rotation));
    }

    public static float Cycle(float x, float min, float max)
    {
        float range = max - min;
        float t = (x - min) / range;
        // Only the fractional part of the position within the range is kept. Example: Cycle(190,
        // -180, 180) gives t = 370/360, fraction 10/360, result -170.
        t -= Mathf.Floor(t);
        return min + t * range;
    }

    public static float SawWave(float t)
    {
        // Negative input wraps too: -0.25 gives 0.75.
        return t - Mathf.Floor(t);
    }

    /// <summary>
    /// Pairs with GUIGetNextListItemObject: the reset hides all rows, then each call hands out the
    /// next hidden one.
    /// </summary>
    public static void GUIResetList(Transform list)
    {
        for(int i = 0; i < list.childCount; i++)
        {
            NGUITools.SetActive(list.GetChild(i).gameObject, false);
        }
    }

    public static GameObject GUIGetNextListItemObject(Transform list, GameObject prototype)
    {
        // The prototype itself is used first, then any inactive sibling, and only then is a copy
        // made.
        if(!prototype.active)
        {
            NGUITools.SetActive(prototype, true);
            return prototype;
        }

        for(int i = 0; i < list.childCount; i++)
        {
            GameObject o = list.GetChild(i).gameObject;
            if(o == prototype || o.active)
            {
                continue;
            }
            else
            {
                NGUITools.SetActive(o, true);
                return o;
            }
        }

        // The copy gets the prototype's parent, position and scale so it lines up with the
        // existing rows.
        GameObject newOne = (GameObject)GameObject.Instantiate(prototype);
        newOne.transform.position = prototype.transform.position;
        newOne.transform.parent = prototype.transform.parent;
        newOne.transform.localScale = prototype.transform.localScale;
        NGUITools.SetActive(newOne, true);
        return newOne;
    }

    public static void WriteLength(BinaryWriter writer, int len)
    {
        // A negative length is written as its unsigned 32-bit value, which takes five bytes.
        uint value = (uint)len;
        do
        {
            // Seven bits go in each byte, lowest first, and the top bit marks that more bytes
            // follow. Example: 300 writes 172 then 2.
            if(value < 128)
            {
                writer.Write((byte)value);
            }
            else
            {
                writer.Write((byte)((value & 127) | 128));
            }
            value >>= 7;
        }
        while(value > 0);
    }

    public static int ReadLength(BinaryReader reader)
    {
        int len = 0;
        int bitShift = 0;

        // At most six bytes are read, and the first byte below 128 ends the value. Example: 172
        // then 2 gives 44 + (2 << 7) = 300.
        for(int i = 0; i < 6; i++)
        {
            bitShift = i * 7;
            var b = reader.ReadByte();
            if(b < 128)
            {
                len += (b << (bitShift & 31));
                break;
            }
            else
            {
                len += ((b & 127) << (bitShift & 31));
            }
        }

        return len;
    }

    public static void WriteBoolArray(BinaryWriter writer, bool[] array, bool dynamic = false)
    {
        // Rounds up to whole bytes: 10 flags take 2 bytes.
        int byteCount = array.Length / 8 + (((array.Length % 8) != 0) ? 1 : 0);

        if(dynamic)
        {
            // With dynamic set, the count is written first, so ReadBoolArray must also be called
            // with dynamic set; otherwise the reader must pass the same count.
            WriteLength(writer, array.Length);
        }

        for(int i = 0; i < byteCount; i++)
        {
            byte b = 0;
            int startBool = i * 8;
            int end = array.Length - startBool;
            end = (end > 8) ? 8 : end;
            for(int j = 0; j < end; j++)
            {
                bool bit = array[startBool + j];
                // Element startBool + j goes into bit j, least significant first; unused high bits
                // of the last byte stay zero.
                b |= (byte)((bit ? 1 : 0) << j);
            }
            writer.Write(b);
        }
    }

    public static bool[] ReadBoolArray(BinaryReader reader, int count, bool dynamic = false)
    {
        if(dynamic)
        {
            count = ReadLength(reader);
        }

        bool[] array = new bool[count];

        int byteCount = count / 8 + (((count % 8) != 0) ? 1 : 0);

        for(int i = 0; i < byteCount; i++)
        {
            byte b = reader.ReadByte();
            int startBool = i * 8;
            int end = array.Length - startBool;
            end = (end > 8) ? 8 : end;
            for(int j = 0; j < end; j++)
            {
                // Shift binds tighter than &, so this tests bit j.
                array[startBool + j] = (b & 1 << j) != 0;
            }
        }

        return array;
    }

    private static int ByteAndShift(bool f, int shift)
    {
        return (f ? 1 : 0) << shift;
    }

    private static bool GetBit(byte data, int bit)
    {
        return (data & (1 << bit)) != 0;
    }

    public static void WriteByteFlags(BinaryWriter writer, bool f1, bool f2 = false, bool f3 = false, bool f4 = false, bool f5 = false, bool f6 = false, bool f7 = false, bool f8 = false)
    {
        // f1 goes in bit 0 and f8 in bit 7; ReadByteFlags returns them at indexes 0 to 7 in the
        // same order.
        byte value = (byte)
        (
            ByteAndShift(f1, 0) | ByteAndShift(f2, 1) | ByteAndShift(f3, 2) | ByteAndShift(f4, 3) | ByteAndShift(f5, 4) | ByteAndShift(f6, 5) | ByteAndShift(f7, 6) | ByteAndShift(f8, 7)
        );

        writer.Write(value);
    }

    public static bool[] ReadByteFlags(BinaryReader reader)
    {
        bool[] flags = new bool[8];

        byte value = reader.ReadByte();
        flags[0] = GetBit(value, 0);
        flags[1] = GetBit(value, 1);
        flags[2] = GetBit(value, 2);
        flags[3] = GetBit(value, 3);
        flags[4] = GetBit(value, 4);
        flags[5] = GetBit(value, 5);
        flags[6] = GetBit(value, 6);
        flags[7] = GetBit(value, 7);

        return flags;
    }

    public static void DestroyMaterial(Material obj)
    {
        // Only materials with a negative instance ID are destroyed; others are left alone.
        if(obj.GetInstanceID() < 0)
        {
            GameObject.Destroy(obj);
        }
    }
    #endregion Public

    #region Facebook
    public static string FacebookColorS
    {
        get
        {
            return "[698AD1]";
        }
    }

    public static Color FacebookColor
    {
        get
        {
            return new Color32(105, 138, 209, 255);
        }
    }

    public static bool IsFacebookFriend(Guid guid)
    {
        // Friendly buddies are searched before blacklisted ones; a match needs the same id and the
        // list entry flagged as a Facebook friend.
        foreach(IBuddy b in Services.LocalProfile.GetFriendlyBuddies())
        {
            if(b.Id.Id == guid && b.FacebookFriend)
            {
                return true;
            }
        }

        foreach(IBuddy b in Services.LocalProfile.GetBlacklistedBuddies())
        {
            if(b.Id.Id == guid && b.FacebookFriend)
            {
                return true;
            }
        }

        return false;
    }

    public static IBuddy ReplaceWithFacebookBuddy(IBuddy buddy)
    {
        foreach(IBuddy b in Services.LocalProfile.GetFriendlyBuddies())
        {
            // Unlike IsFacebookFriend, this checks the Facebook flag of the passed buddy. On a
            // match it returns the profile's own entry for that id; otherwise the passed buddy
            // comes back unchanged.
            if(b.Id.Id == buddy.Id.Id && buddy.FacebookFriend)
            {
                return b;
            }
        }

        foreach(IBuddy b in Services.LocalProfile.GetBlacklistedBuddies())
        {
            if(b.Id.Id == buddy.Id.Id && buddy.FacebookFriend)
            {
                return b;
            }
        }

        return buddy;
    }
    #endregion Facebook
}

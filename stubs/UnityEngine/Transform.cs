// Stands in for the Unity engine (no rendering): Transform, local and world values through the parent chain.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public class Transform : Component, IEnumerable
{
    internal readonly List<Transform> children = new List<Transform>();
    private Transform _parent;

    public Vector3 localPosition { get; set; }
    public Quaternion localRotation { get; set; } = Quaternion.identity;
    public Vector3 localScale { get; set; } = Vector3.one;

    // Like Unity's setter, keeps the world position, rotation and scale.
    public Transform parent { get => this._parent; set => this.SetParent(value, true); }

    public void SetParent(Transform parent, bool worldPositionStays = true)
    {
        if ((object)parent == this._parent)
        {
            return;
        }
        Vector3 pos = this.position;
        Quaternion rot = this.rotation;
        Vector3 scale = this.lossyScale;
        this.AttachTo(parent);
        if (worldPositionStays)
        {
            this.position = pos;
            this.rotation = rot;
            this.localScale = parent == null ? scale : Div(scale, parent.lossyScale);
        }
        Host.Refresh(this.gameObject);
    }

    internal void AttachTo(Transform parent)
    {
        this._parent?.children.Remove(this);
        this._parent = parent;
        parent?.children.Add(this);
    }

    private static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(b.x == 0f ? a.x : a.x / b.x, b.y == 0f ? a.y : a.y / b.y, b.z == 0f ? a.z : a.z / b.z);

    public Transform root => this._parent == null ? this : this._parent.root;
    public int childCount => this.children.Count;
    public int GetChildCount() => this.children.Count;
    public Transform GetChild(int index) => this.children[index];
    public Transform FindChild(string name) => this.Find(name);
    public IEnumerator GetEnumerator() => this.children.ToArray().GetEnumerator();

    public Transform Find(string name)
    {
        Transform t = this;
        foreach (string part in name.Split('/'))
        {
            t = t?.children.Find(c => c.name == part);
        }
        return t;
    }

    public Vector3 position
    {
        get => this._parent == null ? this.localPosition : this._parent.TransformPoint(this.localPosition);
        set => this.localPosition = this._parent == null ? value : this._parent.InverseTransformPoint(value);
    }

    public Quaternion rotation
    {
        get => this._parent == null ? this.localRotation : this._parent.rotation * this.localRotation;
        set => this.localRotation = this._parent == null ? value : Quaternion.Inverse(this._parent.rotation) * value;
    }

    public Vector3 lossyScale => this._parent == null ? this.localScale : Vector3.Scale(this._parent.lossyScale, this.localScale);
    public Vector3 eulerAngles { get => this.rotation.eulerAngles; set => this.rotation = Quaternion.Euler(value); }
    public Vector3 localEulerAngles { get => this.localRotation.eulerAngles; set => this.localRotation = Quaternion.Euler(value); }
    public Vector3 TransformPoint(Vector3 p) => this.position + this.rotation * Vector3.Scale(this.lossyScale, p);
    public Vector3 InverseTransformPoint(Vector3 p) => Div(Quaternion.Inverse(this.rotation) * (p - this.position), this.lossyScale);
    public void Rotate(Vector3 eulerAngles) => this.localRotation = this.localRotation * Quaternion.Euler(eulerAngles);
}

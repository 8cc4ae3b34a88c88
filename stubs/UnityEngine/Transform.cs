// Stand-in for the Unity engine (UnityEngine): Transform and RectTransform (parent chain, Find, sibling
// order, local and world position with the parents' scale, Euler angles, anchoredPosition, sizeDelta).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Vector3 localEulerAngles;

        public Transform parent { get => _parent; set => SetParent(value); }
        public Transform root => _parent == null ? this : _parent.root;
        public int childCount => children.Count;
        public Transform GetChild(int i) => children[i];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            var world = position;
            var scale = lossyScale;
            _parent?.children.Remove(this);
            bool was = gameObject.activeInHierarchy;
            _parent = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = world;
                var ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            if (was && !gameObject.activeInHierarchy) PlayerLoop.Disable(gameObject);
            else if (!was && gameObject.activeInHierarchy) PlayerLoop.Wake(gameObject);
        }
        static float Div(float a, float b) => b == 0 ? a : a / b;

        public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);
        public Vector3 position
        {
            // World position is the parent's position plus the local position scaled by the
            // parent's lossy scale; the parent's rotation is ignored here, unlike Unity, which
            // also rotates that offset.
            get => _parent == null ? localPosition : _parent.position + Vector3.Scale(_parent.lossyScale, localPosition);
            set
            {
                if (_parent == null) { localPosition = value; return; }
                var ps = _parent.lossyScale;
                var d = value - _parent.position;
                localPosition = new Vector3(Div(d.x, ps.x), Div(d.y, ps.y), Div(d.z, ps.z));
            }
        }
        public Vector3 eulerAngles
        {
            // World Euler angles are the parent's and the local angles added component by
            // component, unlike Unity, which composes the rotations as quaternions.
            get => _parent == null ? localEulerAngles : _parent.eulerAngles + localEulerAngles;
            set => localEulerAngles = _parent == null ? value : value - _parent.eulerAngles;
        }
        public Quaternion rotation
        {
            get => Quaternion.Euler(eulerAngles.x, eulerAngles.y, eulerAngles.z);
            set => eulerAngles = value.eulerAngles;
        }

        public void SetAsLastSibling() { if (_parent != null) { _parent.children.Remove(this); _parent.children.Add(this); } }

        // a name or a/b path among the children
        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
            {
                t = t.children.Find(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }
    }

    // anchors and pivot sit in the middle of the parent: anchoredPosition is the local x and y
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100, 100);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 offsetMax;
        public Vector2 anchoredPosition
        {
            get => new Vector2(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
    }
}

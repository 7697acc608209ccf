/*
 * Base class for the example UI components: it maps Active onto the GameObject's own active flag
 * and adds helpers that clear all children or add a prefab instance as a child.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VRoidSDK.Examples.Core.View
{
    public abstract class BaseView : MonoBehaviour
    {
        public bool Active
        {
            get => gameObject.activeSelf;
            set => gameObject.SetActive(value);
        }

        public void DeleteAllChildren()
        {
            List<Transform> children = new List<Transform>();

            foreach (Transform child in gameObject.transform)
            {
                children.Add(child);
            }
            // Children are collected first and detached before Destroy, because Destroy takes
            // effect only at the end of the frame; detaching makes the transform report zero
            // children at once.
            gameObject.transform.DetachChildren();

            foreach (Transform child in children)
            {
                Destroy(child.gameObject);
            }
        }

        public T AddChild<T>(GameObject go) where T : Component
        {
            GameObject childGo = Instantiate(go, transform.position, transform.rotation);
            // The instance is reparented with worldPositionStays false and its local transform is
            // reset, so it sits at the parent's origin with unit scale whatever the prefab stored.
            childGo.transform.SetParent(gameObject.transform, false);
            childGo.transform.localPosition = Vector3.zero;
            childGo.transform.localEulerAngles = Vector3.zero;
            childGo.transform.localScale = Vector3.one;
            // Returns null if the prefab has no T component; the new child is kept either way.
            return childGo.GetComponent<T>();
        }
    }
}

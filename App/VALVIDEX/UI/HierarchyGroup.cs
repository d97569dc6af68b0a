/*
 * One node of a collapsible tree built from UI objects. A node raises OnClick from its button and
 * OnToggle from its toggle, and it holds its child nodes both in a set and as transforms under its
 * children container. AddChild and RemoveChild keep the set, the child's parent link and its
 * transform parent in step. Destroy detaches the node from its parent before destroying its
 * object.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace VALVIDEX.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class HierarchyGroup : MonoBehaviour
    {
        [SerializeField] protected Toggle _childrenToggle = null;
        [SerializeField] protected Button _button = null;
        [SerializeField] protected TextMeshProUGUI _text = null;
        [SerializeField] protected RectTransform _children = null;

        protected ToggleGroup _toggleGroup = null;
        protected readonly HashSet<HierarchyGroup> _childGroups = new HashSet<HierarchyGroup>();
        protected HierarchyGroup _parent = null;

        protected GameObject _gameObject;

        /// <summary>
        /// The object is cached on first access.
        /// </summary>
        public GameObject GameObject
        {
            get
            {
                if (!_gameObject)
                {
                    _gameObject = gameObject;
                }
                return _gameObject;
            }
        }

        protected RectTransform _rectTransform;

        public RectTransform RectTransform
        {
            get
            {
                if (!_rectTransform)
                {
                    _rectTransform = GetComponent<RectTransform>();
                }
                return _rectTransform;
            }
        }

        public RectTransform ChildrenContainer
        {
            get
            {
                return _children;
            }
        }

        /// <summary>
        /// Both events start with an empty handler, so they can be raised with no subscribers.
        /// </summary>
        public event UnityAction<HierarchyGroup> OnClick = (HierarchyGroup _) => { };

        public event UnityAction<HierarchyGroup, bool> OnToggle = (HierarchyGroup _, bool __) => { };

        protected virtual void Awake()
        {
            // Each forwarded event passes this node, so one listener can serve many nodes.
            _button?.onClick.AddListener(() => OnClick(this));
            _childrenToggle?.onValueChanged.AddListener((bool isOn) => OnToggle(this, isOn));
        }

        public void SetText(string text)
        {
            _text.text = text;
        }

        public void SetToggle(bool isOn)
        {
            _childrenToggle.isOn = isOn;
        }

        /// <summary>
        /// Only children added after this call have their toggle put in the group. Calling it again
        /// adds another ToggleGroup component and replaces the stored one.
        /// </summary>
        public ToggleGroup AddToggleGroup()
        {
            _toggleGroup = gameObject.AddComponent<ToggleGroup>();

            return _toggleGroup;
        }

        public void SetActive(bool active)
        {
            GameObject.SetActive(active);
        }

        /// <summary>
        /// Returns false and changes nothing for a child that is already in the set. A
        /// worldPositionStays of false keeps the child's local layout values under its new parent.
        /// </summary>
        public bool AddChild(HierarchyGroup childHierarchyGroup)
        {
            if (!_childGroups.Contains(childHierarchyGroup))
            {
                childHierarchyGroup._parent = this;
                childHierarchyGroup.RectTransform.SetParent(_children, false);
                if (_toggleGroup)
                {
                    // Children of a node that has a ToggleGroup share it, which makes their
                    // toggles mutually exclusive; the child's toggle must be assigned for this
                    // step.
                    childHierarchyGroup._childrenToggle.group = _toggleGroup;
                }
                _childGroups.Add(childHierarchyGroup);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Does nothing for a node that is not in the set. A removed child is moved to the scene
        /// root, not destroyed.
        /// </summary>
        public void RemoveChild(HierarchyGroup childHierarchyGroup)
        {
            if (_childGroups.Contains(childHierarchyGroup))
            {
                _childGroups.Remove(childHierarchyGroup);
                childHierarchyGroup.RectTransform.SetParent(null, false);
                childHierarchyGroup._parent = null;
            }
        }

        /// <summary>
        /// Detaching first keeps a destroyed node out of the parent's set. Unity destroys the
        /// object, with any nodes under its container, at the end of the frame.
        /// </summary>
        public void Destroy()
        {
            if (_parent)
            {
                _parent.RemoveChild(this);
            }
            Destroy(GameObject);
        }
    }
}

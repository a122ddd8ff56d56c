/*
 * Keeps an ordered list of child controls for one owner control, and lets callers add, move and
 * remove them by position, by reference or by Name. Every addition goes through Insert, which
 * rejects null, duplicates and any control that is the owner or one of its ancestors, then makes
 * the owner the parent. Removal goes through Remove, which drops the list entry and clears the
 * parent link only when it still points at the owner.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace dalbeVia.Forms
{
    public sealed class ControlCollection : ICollection, IEnumerable
    {
        private List<Control> _InnerList;
        private Control _Owner;
        public bool IsSynchronized
        {
            get
            {
                return false;
            }
        }
        public object SyncRoot
        {
            get
            {
                return this;
            }
        }
        public Control this[int Index]
        {
            get
            {
                return _InnerList[Index];
            }
        }
        public Control this[string Key]
        {
            get
            {
                // A missing key makes IndexOfKey return -1, which the list indexer then rejects
                // with an out-of-range exception.
                return this[IndexOfKey(Key)];
            }
        }
        public int Count
        {
            get
            {
                return _InnerList.Count;
            }
        }
        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }
        public ControlCollection(Control InOwner)
        {
            _InnerList = new List<Control>();
            _Owner = InOwner;
        }
        public IEnumerator GetEnumerator()
        {
            for (int Index = 0; Index < _InnerList.Count; ++Index)
            {
                yield return _InnerList[Index];
            }
            yield break;
        }
        public int IndexOfKey(string InKey)
        {
            // Uses string == on Name, an ordinal case-sensitive comparison, and returns the first
            // match.
            for (int k = 0; k < _InnerList.Count; k++)
            {
                if (_InnerList[k].Name == InKey)
                {
                    return k;
                }
            }
            return -1;
        }
        public bool Contains(Control Value)
        {
            return _InnerList.Contains(Value);
        }
        public bool ContainsKey(string Key)
        {
            return this.IndexOfKey(Key) != -1;
        }
        public void Add(Control Value)
        {
            // Appends at the current end, so each addition gets the same null, duplicate and
            // ancestor checks as Insert.
            this.Insert(this._InnerList.Count, Value);
        }
        public void AddRange(Control[] InControls)
        {
            for (int k = 0; k < InControls.Length; k++)
            {
                this.Add(InControls[k]);
            }
        }
        public void Insert(int InIndex, Control InControl)
        {
            if (InControl == null)
            {
                throw new ArgumentNullException("InControl");
            }
            if (_InnerList.Contains(InControl))
            {
                throw new Exception("Duplicate!");
            }
            bool isOwnerOrAncestor = false;
            // Walks up from the owner through each Parent and stops at the first match. For
            // example, with owner P inside grandparent G, inserting G matches on the second step
            // and throws, since making G a child of P would form a cycle.
            for (Control control = _Owner; control != null && !isOwnerOrAncestor; control = control.Parent)
            {
                isOwnerOrAncestor = (control == InControl);
            }
            if (isOwnerOrAncestor)
            {
                throw new Exception("Invalid Control Chain!");
            }
            _InnerList.Insert(InIndex, InControl);
            // Top-level controls stay in the list without getting a parent, and with no owner no
            // parent is set.
            if (!InControl.IsTopLevel && _Owner != null)
            {
                InControl.Parent = _Owner;
            }
        }
        public void Move(Control InControl, int InIndex)
        {
            // The target index applies after removal: in [A,B,C], Move(A,2) gives [B,C] and then
            // [B,C,A]. An unknown control is ignored.
            int OldIndex = this._InnerList.IndexOf(InControl);
            if (OldIndex == -1)
            {
                return;
            }
            _InnerList.RemoveAt(OldIndex);
            _InnerList.Insert(InIndex, InControl);
        }
        public void Clear()
        {
            // The loop ends only once clearing the first control's Parent has taken that control
            // out of this list, because nothing here removes entries directly.
            while (_InnerList.Count > 0)
            {
                _InnerList[0].Parent = null;
            }
        }
        public void Remove(Control InControl)
        {
            _InnerList.Remove(InControl);
            // Parent is cleared only if it is the owner, so a control that already has another
            // parent keeps it.
            if (_Owner != null && _Owner == InControl.Parent)
            {
                InControl.Parent = null;
            }
        }
        public void RemoveAt(int InIndex)
        {
            Remove(this[InIndex]);
        }
        public void RemoveByKey(string InKey)
        {
            Remove(this[InKey]);
        }
        public int IndexOf(Control InControl)
        {
            return _InnerList.IndexOf(InControl);
        }
        public void CopyTo(Array InArray, int InIndex)
        {
            for (int k = 0; k < _InnerList.Count; k++)
            {
                // Element k goes to slot InIndex + k, so the target array needs Count slots from
                // InIndex onward.
                InArray.SetValue(_InnerList[k], k + InIndex);
            }
        }
    }
}

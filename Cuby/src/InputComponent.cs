/*
 * Holds per-actor input handlers keyed by mapping name, one dictionary for axis handlers and one
 * for action handlers, and runs them when PlayerInput offers a mapping. The process methods return
 * false when no handler exists under the mapping's name, which lets PlayerInput move on to the
 * next actor. Binding a name that is already bound replaces its handler, so each name has at most
 * one handler of each kind.
 */
using System;
using System.Collections.Generic;
using dalbeVia;

namespace Cuby
{
    public class InputComponent
        : ActorComponent
    {
        private Dictionary<string, Action<float>> _AxisBindings;
        private Dictionary<string, Action> _ActionBindings;

        /// <summary>
        /// Only an actor that is GameCore.Player or the player's ViewTarget accepts input, and
        /// PlayerInput skips any component where this is false.
        /// </summary>
        public virtual bool Enabled
        {
            get
            {
                return Owner != null
                    && (Owner == GameCore.Player || Owner == GameCore.Player.ViewTarget);
            }
        }

        public InputComponent()
            : base()
        {
            _ActionBindings = new Dictionary<string, Action>();
            _AxisBindings = new Dictionary<string, Action<float>>();
        }

        public virtual bool ProcessAxisMapping(AxisMapping InMapping, float InAmount)
        {
            Action<float> Value;
            if(!_AxisBindings.TryGetValue(InMapping.Name, out Value))
                return false;
            // The amount is scaled here: KeyD at 1.0 under MoveRight (scale -1) calls the handler
            // with -1.0.
            Value(InAmount * InMapping.Scale);
            return true;
        }

        public virtual bool ProcessActionMapping(ActionMapping InMapping)
        {
            Action Value;
            if(!_ActionBindings.TryGetValue(InMapping.Name, out Value))
                return false;
            Value();
            return true;
        }

        public virtual void BindAxis(string InName, Action<float> InAxisMethod)
        {
            if(_AxisBindings.ContainsKey(InName))
            {
                _AxisBindings[InName] = InAxisMethod;
                return;
            }
            _AxisBindings.Add(InName, InAxisMethod);
        }

        public virtual void BindAction(string InName, Action InActionMethod)
        {
            if(_ActionBindings.ContainsKey(InName))
            {
                _ActionBindings[InName] = InActionMethod;
                return;
            }
            _ActionBindings.Add(InName, InActionMethod);
        }

        public virtual void UnBindAxis(string InName)
        {
            if(_AxisBindings.ContainsKey(InName))
                _AxisBindings.Remove(InName);
        }

        public virtual void UnBindAction(string InName)
        {
            if(_ActionBindings.ContainsKey(InName))
                _ActionBindings.Remove(InName);
        }
    }
}

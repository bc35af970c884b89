/*
 * ToggleAction flips a flag, calls its on or off delegate, then raises Toggled. ToggleChain
 * subscribes to a group of them and, whenever one toggles either way, switches all the others off,
 * so at most one stays on. Its _handling flag stops the Toggled events raised by those switch-offs
 * from re-entering OnToggled. For example, with A on, toggling B on calls A.ToggleOff, whose
 * Toggled returns early, leaving only B on.
 */
using System;

namespace SYDENOR.Common.Utils
{
    public class ToggleAction
    {
        /// <summary>
        /// Starts with an empty handler, so raising it needs no null check.
        /// </summary>
        public event Action<ToggleAction> Toggled = _ => { };
        private readonly Action _on;
        private readonly Action _off;
        private bool _state;

        public bool IsOn
        {
            get { return _state; }
        }

        public ToggleAction(Action on, Action off)
        {
            _on = on;
            _off = off;
        }

        public void Toggle()
        {
            _state = !_state;
            if (_state)
                _on();
            else
                _off();

            Toggled(this);
        }

        public bool ToggleOff()
        {
            if (!_state)
                return false;

            Toggle();
            return true;
        }
    }

    public class ToggleChain
    {
        private readonly ToggleAction[] _actions;
        private bool _handling;

        public ToggleChain(params ToggleAction[] actions)
        {
            _actions = actions;

            foreach (var toggleAction in actions)
            {
                toggleAction.Toggled += OnToggled;
            }
        }

        public bool ToggleOff()
        {
            foreach (var toggleAction in _actions)
            {
                if (toggleAction.ToggleOff())
                    return true;
            }
            return false;
        }

        private void OnToggled(ToggleAction toggleAction)
        {
            if (_handling)
                return;

            _handling = true;

            foreach (var action in _actions)
            {
                if (action != toggleAction)
                    action.ToggleOff();
            }

            _handling = false;
        }
    }
}

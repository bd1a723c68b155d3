// Stand-in for the Unity engine's UI Selectable and Button: plain holders of their state; a
// button's onClick fires when the game (or a typed action) invokes it.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Selectable : EventSystems.UIBehaviour
    {
        protected enum SelectionState { Normal, Highlighted, Pressed, Selected, Disabled }

        [SerializeField] private bool m_Interactable = true;

        /// <summary>Changing it redraws the state at once, as Unity does.</summary>
        public bool interactable
        {
            get { return m_Interactable; }
            set { if (m_Interactable == value) return; m_Interactable = value; DoStateTransition(currentSelectionState, true); }
        }

        /// <summary>No pointer here: a selectable is Normal, or Disabled when not interactable.</summary>
        protected SelectionState currentSelectionState { get { return IsInteractable() ? SelectionState.Normal : SelectionState.Disabled; } }
        protected override void OnEnable() { DoStateTransition(currentSelectionState, true); }
        public virtual bool IsInteractable() { return m_Interactable; }
        protected virtual void DoStateTransition(SelectionState state, bool instant) { }
    }

    public class Button : Selectable
    {
        [System.Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }
    }
}

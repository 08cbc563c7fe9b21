/*
 * A Unity UI row for one EventTable that tells a single click from a double click, edits the
 * table's name through an EditableText, mirrors a play toggle and shows a highlight. Init must run
 * before StartEditing, because that method reads _table. A click selects the row at once but opens
 * the event only after DoubleClickThreshold seconds without another click. A double click cancels
 * that wait and starts renaming. A committed name is trimmed and, if it is new and non-empty,
 * raised through OnNameChangedExternally.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityBuildingBlocks
{
    /// <summary>
    /// The row of an event in the workspace: a click opens the event, a double click on the name
    /// renames it, the play toggle plays it.
    /// </summary>
    public class EventStringInfo : MonoBehaviour, IPointerClickHandler
    {
        /// <summary>
        /// This is how many seconds a single click waits for a second one before _onClick fires.
        /// </summary>
        private const float DoubleClickThreshold = 0.25f;

        [SerializeField] private EditableText nameText;
        [SerializeField] private Toggle playToggle;
        [SerializeField] private GameObject highlight;

        public event Action<string> OnNameChangedExternally;

        private EventTable _table;
        private Action _onClick;
        private Action _onSelected;
        private Coroutine _pendingClick;

        public void Init(EventTable table, Action onClick, Action onSelected, Action<bool> onPlayButtonClicked)
        {
            _table = table;
            _onClick = onClick;
            _onSelected = onSelected;
            nameText.SetText(table.Name);
            nameText.OnDoubleClick += () => StartEditing();
            nameText.OnNameChanged += HandleNameChanged;
            playToggle.onValueChanged.AddListener(isOn => onPlayButtonClicked?.Invoke(isOn));
            SetHighlight(false);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Any click cancels the pending open. For a click at 0 s and another at 0.1 s, the
            // first open never fires.
            if (_pendingClick != null)
            {
                StopCoroutine(_pendingClick);
                _pendingClick = null;
            }
            if (eventData.clickCount >= 2)
            {
                StartEditing();
                return;
            }
            // Selection happens at once. Only the open callback is delayed, and each single click
            // restarts the wait.
            _onSelected?.Invoke();
            _pendingClick = StartCoroutine(ClickAfterDoubleClickTime());
        }

        public void StartEditing() => nameText.StartEditing(_table.Name);

        /// <summary>
        /// The state is set without notify, so setting it from code does not call
        /// onPlayButtonClicked back.
        /// </summary>
        public void SetPlayingState(bool isPlaying) => playToggle.SetIsOnWithoutNotify(isPlaying);

        public void SetHighlight(bool isHighlighted) => highlight.SetActive(isHighlighted);

        private IEnumerator ClickAfterDoubleClickTime()
        {
            yield return new WaitForSeconds(DoubleClickThreshold);
            _pendingClick = null;
            _onClick?.Invoke();
        }

        // An empty name keeps the old one.
        private void HandleNameChanged(string newName)
        {
            // A name of only spaces counts as empty. An unchanged name just redraws the old text
            // and raises nothing.
            newName = newName?.Trim();
            if (string.IsNullOrEmpty(newName) || newName == _table.Name)
            {
                nameText.SetText(_table.Name);
                return;
            }
            nameText.SetText(newName);
            // Only the shown text changes here. _table.Name keeps its old value unless a listener
            // sets it.
            OnNameChangedExternally?.Invoke(newName);
        }
    }
}

/*
 * Drives a three-choice save prompt. Awake looks up the child buttons SaveBtn, DontSaveBtn and
 * CancelBtn and wires each one to raise ButtonClicked with its matching SaveType. Show and Hide
 * switch visibility through the CanvasGroup and leave the object active, so Awake has already run
 * before either is called.
 */
using System;
using Extentions;
using UnityEngine;
using UnityEngine.UI;

namespace MVC.EntityProperty.Object3D.Properties
{
    public class SaveConfirmView : MonoBehaviour
    {
        private Button _saveBtn;
        private Button _dontSaveBtn;
        private Button _cancelBtn;

        private CanvasGroup _canvasGroup;

        /// <summary>
        /// Raised once per click with the chosen option. Acting on the choice, and hiding the
        /// prompt, is left to the listeners.
        /// </summary>
        public event Action<SaveType> ButtonClicked;

        public enum SaveType
        {
            Save, DontSave, Cancel
        }
        
        private void Awake()
        {
            _saveBtn = this.GetInChildren<Button>("SaveBtn");
            _saveBtn.onClick.AddListener(OnSaveClick);
            _dontSaveBtn = this.GetInChildren<Button>("DontSaveBtn");
            _dontSaveBtn.onClick.AddListener(OnDontSaveClick);
            _cancelBtn = this.GetInChildren<Button>("CancelBtn");
            _cancelBtn.onClick.AddListener(CancelClick);

            // The CanvasGroup must sit on this same object; without it, Show and Hide throw.
            _canvasGroup = GetComponent<CanvasGroup>();
        }

        private void CancelClick()
        {
            ButtonClicked?.Invoke(SaveType.Cancel);
        }

        private void OnDontSaveClick()
        {
            ButtonClicked?.Invoke(SaveType.DontSave);
        }

        private void OnSaveClick()
        {
            ButtonClicked?.Invoke(SaveType.Save);
        }
        
        public void Show()
        {
            _canvasGroup.alpha = 1f;
            _canvasGroup.interactable = true;
            _canvasGroup.blocksRaycasts = true;
        }

        public void Hide()
        {
            // The object stays active while hidden. Turning off interactable and blocksRaycasts is
            // what keeps the invisible buttons from catching clicks.
            _canvasGroup.alpha = 0f;
            _canvasGroup.interactable = false;
            _canvasGroup.blocksRaycasts = false;
        }
    }
}

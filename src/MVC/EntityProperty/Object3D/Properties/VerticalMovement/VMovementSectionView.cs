/*
 * Edits the vertical movement direction and speed stored on the entity's property table.
 * BeforeInit loads the prefab's defaults and reads the table into CurrentData, which lets the base
 * decide whether the section opens. AfterInit fills the controls without notify and then attaches
 * the handlers. Each edit writes the table, refreshes CurrentData, and raises Changed once Init
 * has finished.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using MVC.EntityProperty.Object3D.Shared;
using UnityEngine;
using Controls;
using TMPro;

namespace MVC.EntityProperty.Object3D.Properties.VerticalMovement
{
    public class VMovementSectionView : SectionViewBase
    {
        public override event Action Changed;

        private CustomToggleButton _isUpToggle;
        private TMP_InputField _speedInput;

        protected override void AwakeInternal()
        {
            _isUpToggle = GetComponentsInChildren<CustomToggleButton>().Single(x => x.name == "IsUpToggle");
            _speedInput = GetComponentsInChildren<TMP_InputField>().Single(x => x.name == "SpeedInput");
        }

        protected override async Task BeforeInit()
        {
            // CurrentData is a separate instance read from the table, so the base can compare it
            // with the stored defaults.
            InitialData = await PropertiesDataStorage.GetDefaultData<VMovementData>(ObjectTable.PrefabId);
            CurrentData = new VMovementData().UpdateFrom(PropertyTable);
        }

        protected override void AfterInit()
        {
            _isUpToggle.ValueChanged -= OnIsToggleChanged;
            _speedInput.onValueChanged.RemoveAllListeners();

            _isUpToggle.SetValueWithoutNotify(PropertyTable.VMovementIsUp);
            // Invariant culture keeps the decimal point, which matches the parse in
            // OnSpeedChanged.
            _speedInput.SetTextWithoutNotify(PropertyTable.VMovementSpeed.ToString(CultureInfo.InvariantCulture));

            _isUpToggle.ValueChanged += OnIsToggleChanged;
            _speedInput.onValueChanged.AddListener(OnSpeedChanged);
        }

        private void OnIsToggleChanged(bool isUp)
        {
            PropertyTable.VMovementIsUp = isUp;
            UpdateDataAndNotify();
        }

        private void OnSpeedChanged(string text)
        {
            // "1.5" is accepted, but "1,5" fails because NumberStyles.Float excludes thousands
            // separators, and the edit is ignored.
            if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var result))
            {
                PropertyTable.VMovementSpeed = result;
                UpdateDataAndNotify();
            }   
        }

        private void UpdateDataAndNotify()
        {
            CurrentData.UpdateFrom(PropertyTable);
            // CurrentData is kept up to date even during setup, but Changed waits until Init has
            // finished.
            if(!Inited) return;
            Changed?.Invoke();
        }
    }    
}

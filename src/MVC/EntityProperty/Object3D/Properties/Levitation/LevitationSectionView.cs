/*
 * Edits an object's levitation through an on/off toggle and frequency and amplitude fields, each
 * field with a reset button. AwakeInternal finds the child controls. BeforeInit loads the prefab's
 * defaults into InitialData and copies the table into CurrentData. AfterInit then wires the
 * controls to that data. Each handler writes its value into PropertyTable, refreshes CurrentData
 * from the table and raises Changed. A valid number typed into either field also switches
 * levitation on, except during a reset.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using TMPro;
using UnityEngine.UI;
using MVC.EntityProperty.Object3D.Shared;

namespace MVC.EntityProperty.Object3D.Properties.Levitation
{
    public class LevitationSectionView : SectionViewBase
    {
        private Toggle _toggle;
        private InputWithResetView _frequencyInput;
        private InputWithResetView _amplitudeInput;
        /// <summary>
        /// True only while ResetProperty runs, so a number written during a reset leaves the toggle
        /// as it is instead of forcing levitation on.
        /// </summary>
        private bool _reseting;
        public override event Action Changed;

        LevitationData Data => (LevitationData)CurrentData;

        protected override void AwakeInternal()
        {
            _toggle = GetComponentInChildren<Toggle>(true);
            // Single throws unless exactly one child, inactive ones included, carries this name.
            _frequencyInput = GetComponentsInChildren<InputWithResetView>(true).Single(x => x.name == "FrequencyInput");
            _amplitudeInput = GetComponentsInChildren<InputWithResetView>(true).Single(x => x.name == "AmplitudeInput");
        }

        protected override async Task BeforeInit()
        {
            // Defaults are looked up by the object's PrefabId; CurrentData is a separate copy
            // filled from the live table.
            InitialData = await PropertiesDataStorage.GetDefaultData<LevitationData>(ObjectTable.PrefabId);
            CurrentData = new LevitationData().UpdateFrom(PropertyTable);
        }

        protected override void AfterInit()
        {
            // Clearing first keeps a repeated AfterInit from stacking handlers. RemoveAllListeners
            // also drops any other runtime listener on these controls.
            _frequencyInput.ResetClicked -= ResetProperty;
            _frequencyInput.Input.onValueChanged.RemoveAllListeners();
            _amplitudeInput.ResetClicked -= ResetProperty;
            _amplitudeInput.Input.onValueChanged.RemoveAllListeners();
            _toggle.onValueChanged.RemoveAllListeners();

            // Set while no listener is attached, so loading the stored value doesn't write back to
            // the table.
            _toggle.isOn = Data.Enabled;

            _frequencyInput.ResetClicked += ResetProperty;
            _frequencyInput.Input.onValueChanged.AddListener(OnFrequencyChanged);
            _amplitudeInput.ResetClicked += ResetProperty;
            _amplitudeInput.Input.onValueChanged.AddListener(OnAmplitudeChanged);
            _toggle.onValueChanged.AddListener(OnToggleChanged);
            // The text is filled without notify, so showing the stored numbers doesn't enable
            // levitation. The invariant culture matches the parser, so 0.5 shows as "0.5" and
            // reads back as the same value.
            _frequencyInput.Input.SetTextWithoutNotify(Data.Frequency.ToString(CultureInfo.InvariantCulture));
            _amplitudeInput.Input.SetTextWithoutNotify(Data.Amplitude.ToString(CultureInfo.InvariantCulture));
        }

        private void OnToggleChanged(bool isOn)
        {
            // Events that arrive before the section is initialised are ignored.
            if (!Inited)
                return;
            PropertyTable.LevitationEnabled = isOn;
            UpdateDataAndNotify();
        }

        private void OnAmplitudeChanged(string text)
        {
            if (!Inited)
                return;

            // Text that doesn't parse, such as an empty field or "1,5", changes nothing; "0.25"
            // stores 0.25.
            if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var amplitude))
            {
                PropertyTable.LevitationAmplitude = amplitude;
                if (!_reseting)
                {
                    PropertyTable.LevitationEnabled = true;
                    // Set without notify, so OnToggleChanged doesn't run a second update.
                    _toggle.SetIsOnWithoutNotify(true);
                }
                UpdateDataAndNotify();
            }
        }

        private void OnFrequencyChanged(string text)
        {
            if (!Inited)
                return;

            if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var frequency))
            {
                PropertyTable.LevitationFrequency = frequency;
                if (!_reseting)
                {
                    PropertyTable.LevitationEnabled = true;
                    _toggle.SetIsOnWithoutNotify(true);
                }
                UpdateDataAndNotify();
            }
        }

        private void UpdateDataAndNotify()
        {
            // Refreshes the existing CurrentData object in place rather than replacing it.
            CurrentData.UpdateFrom(PropertyTable);
            Changed?.Invoke();
        }

        private void ResetProperty(string propName, TMP_InputField input)
        {
            // This private method shares the base name, and the reset buttons are bound to it
            // rather than to the base version.
            _reseting = true;
            base.ResetProperty(propName, input);
            UpdateDataAndNotify();
            _reseting = false;
        }
    }
}

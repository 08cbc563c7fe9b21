/*
 * Animates a section's expand arrow. Awake finds the child image named "Arrow" and the first child
 * Button. TurnRight and TurnDown only set a target rotation, and Update eases the arrow toward
 * that target every frame.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace MVC.EntityProperty.Object3D.Properties
{
    public class OpenSectionButtonView : MonoBehaviour
    {
        private Image _arrow;
        private Button _button;
        public Button Button => _button;
        private Quaternion _targetDir;
        private readonly Quaternion _rightDir = Quaternion.Euler(new Vector3(0, 0, 0));
        private readonly Quaternion _downDir = Quaternion.Euler(new Vector3(0, 0, -90f));

        void Awake()
        {
            // Single throws unless exactly one child Image is named "Arrow", so the prefab must
            // contain exactly one such image.
            _arrow = GetComponentsInChildren<Image>().Single(x => x.name == "Arrow");
            _button = GetComponentInChildren<Button>();
            _targetDir = _rightDir;
        }

        public void TurnRight()
        {
            _targetDir = _rightDir;
        }
        
        public void TurnDown()
        {
            _targetDir = _downDir;
        }

        private void Update()
        {
            // The blend factor depends on the frame time. At 60 fps it is about 0.17 of the
            // remaining angle per frame, so the arrow slows as it nears the target.
            // Quaternion.Lerp clamps factors above 1, so a long frame snaps it straight to the
            // target.
            _arrow.rectTransform.localRotation =
                Quaternion.Lerp(_arrow.rectTransform.localRotation, _targetDir, Time.deltaTime * 10f);
        }
    }
}

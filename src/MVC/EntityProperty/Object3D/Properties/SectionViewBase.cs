/*
 * Base class for collapsible property sections: it finds the open button and the content root,
 * switches between open and closed, and animates the change each frame. Start locates those
 * objects, measures the content and then calls the subclass's AwakeInternal so it can find its own
 * controls. Init stores the context and lets the subclass load InitialData and CurrentData in
 * BeforeInit. It then opens the section when the current values differ from the defaults, closes
 * it otherwise, and calls AfterInit to fill and wire the controls. Open and Close only set target
 * values, and Update eases the content position and section height toward them.
 */
using TMPro;
using System.Linq;
using System;
using UnityEngine.UI;
using System.Threading.Tasks;
using System.Reflection;
using UnityEngine;

namespace MVC.EntityProperty.Object3D.Properties
{
    public abstract class SectionViewBase : MonoBehaviour
    {
        public abstract event Action Changed;

        private bool _isOpened = false;
        private OpenSectionButtonView _openButton;
        private GameObject _content;
        protected IPropertyData InitialData;
        protected IPropertyData CurrentData;
        protected IEntityClipContext Context;
        /// <summary>
        /// This is the target local y of the content root, which Update moves it toward.
        /// </summary>
        private float _currentContentY = 0;
        private float _closedContentY = 0;
        private float _openedContentY = 0;
        /// <summary>
        /// This is the target section height: 10 when closed, and the value measured in Start when
        /// open.
        /// </summary>
        private float _sizeY = 10f;
        private float _closedSizeY = 10f;
        private float _openedSizeY = 0f;

        /// <summary>
        /// AwakeInternal runs at the end of Start, so subclass controls exist only after Start;
        /// AfterInit relies on them, so Init must not reach AfterInit before Start has run.
        /// </summary>
        private async void Start()
        {
            Debug.Log($"Start " + gameObject.name);
            _openButton = GetComponentsInChildren<OpenSectionButtonView>(true).FirstOrDefault(x => x.name == "OpenBtn");
            var contentRootTransform = GetComponentsInChildren<Transform>(true).FirstOrDefault(x => x.name == "ContentRoot");
            _content = contentRootTransform?.gameObject;
            _openButton?.Button?.onClick.AddListener(OnOpenClicked);
            var contentImage = _content?.transform?.parent?.GetComponent<RectTransform>();
            if (contentImage != null)
            { 
                // With a content parent 200 high, the opened section becomes 216 high and the
                // closed content is shifted to y 200, while the opened position stays 0.
                _openedSizeY = 16f + contentImage.sizeDelta.y;
                _closedContentY = contentImage.sizeDelta.y;
            }
            AwakeInternal();
        }

        protected abstract void AwakeInternal();

        /// <summary>
        /// The property table is recomputed on each access from the current Context.
        /// </summary>
        protected PropertyObjectTable PropertyTable => GetPropertyTable();
        protected void ResetProperty(string propName, TMP_InputField input)
        {
            // propName must name a public field of the data type, or GetField returns null; the
            // default value is copied into CurrentData and shown in the input.
            var prop = InitialData.GetType().GetField(propName);
            var value = prop.GetValue(InitialData);
            prop.SetValue(CurrentData, value);
            input.text = value.ToString();
        }

        /// <summary>
        /// The cast runs on every access, so the context's table must be an ObjectTable.
        /// </summary>
        protected ObjectTable ObjectTable => (ObjectTable)Context.Table;

        private PropertyObjectTable GetPropertyTable()
        {
            switch (Context)
            {
                case PlacemarkContext placemarkContext:
                    return placemarkContext.PropertyObjectTable;
                case ObjectContext objectContext:
                    return objectContext.PropertyObjectTable;                    
            }

            // Any other context type has no property table.
            return null;
        }

        private void OnOpenClicked()
        {
            Debug.Log("OnOpenClicked");
            if (_isOpened)
            {
                Close();
                _currentContentY = _closedContentY;
            }
            else
            {
                Open();
                _currentContentY = _openedContentY;
            }            
           
        }

        public bool Inited {get;private set;} = false;

        protected abstract Task BeforeInit();
        protected abstract void AfterInit();

        public async Task Init(IEntityClipContext ctx)
        {
            Context = ctx;
            // Inited stays false while the section loads and fills, so subclasses can hold back
            // Changed during setup.
            Inited = false;
            await BeforeInit();
            // Sections that still hold their default values start closed, and edited ones start
            // open.
            if (HasInitialData)
            {
                Close();
            }
            else
            {
                Open();
            }

            AfterInit();
            Inited = true;
        }

        void Update()
        {
            if (_content == null)
                return;

            var contentTransform = _content.GetComponent<RectTransform>();

            // A Lerp factor of deltaTime * 10 covers about a sixth of the remaining distance per
            // frame at 60 fps, so the motion eases out; Approximately stops the updates once the
            // target is reached.
            if (!Mathf.Approximately(contentTransform.localPosition.y, _currentContentY))
            {
                contentTransform.localPosition = Vector3.Lerp(contentTransform.localPosition,
                    new Vector3(contentTransform.localPosition.x, _currentContentY, contentTransform.localPosition.z),
                    Time.deltaTime * 10f);
            }

            var rt = gameObject.GetComponent<RectTransform>();

            if (!Mathf.Approximately(_sizeY, rt.sizeDelta.y))
            {
                rt.sizeDelta = Vector2.Lerp(rt.sizeDelta,
                    new Vector2(rt.sizeDelta.x, _sizeY),
                    Time.deltaTime * 10f);
            }
        }

        public void Open()
        {
            _isOpened = true;
            // Open activates the content in case it was inactive, while Close leaves it active and
            // only moves it.
            if (_content != null)
                _content.SetActive(true);

            _currentContentY = _openedContentY;
            _sizeY = _openedSizeY;

            if (_openButton != null)
                _openButton.TurnDown();
        }
        public void Close()
        {
            _isOpened = false;
            _currentContentY = _closedContentY;

            _sizeY = _closedSizeY;

            if (_openButton != null)
                _openButton.TurnRight();
        }

        private bool HasInitialData
        {
            get
            {
                // Only public instance fields are compared, boxed and checked with Equals, so
                // floats must match exactly; for example 1 against 1.0001 counts as changed.
                var fields = InitialData.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance);
                foreach (var @field in fields)
                {
                    var initialValue = @field.GetValue(InitialData);
                    var currentValue = @field.GetValue(CurrentData);
                    if (!Equals(initialValue, currentValue))
                        return false;
                }
                return true;
            }
        }

        private void OnDestroy()
        {
            // This removes only the open-button listener that Start added.
            if (_openButton != null && _openButton.Button != null)
                _openButton.Button.onClick.RemoveAllListeners();
        }
    }
}

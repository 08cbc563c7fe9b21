/*
 * Binds a list entry to one clip version. Init stores the context and replaces the listeners on
 * both buttons, so reusing the entry does not stack callbacks. It also labels the entry with the
 * version's order; for example, an order of 3 shows as "v.3". The callbacks may be null, because
 * they are invoked with a null check at click time. The same object must carry a Button.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RecordingButtonInfo : MonoBehaviour
{
    [SerializeField] private Button removeButton;
    [SerializeField] private TextMeshProUGUI versionTmp;
    
    public IVersionContext VersionContext { get; private set; }

    public void Init(IVersionContext versionContext, System.Action onRemove, System.Action onClick)
    {
        VersionContext = versionContext;
        
        removeButton.onClick.RemoveAllListeners();
        removeButton.onClick.AddListener(() => onRemove?.Invoke());

        var mainButton = GetComponent<Button>();
        if (mainButton == null)
        {
            mainButton = GetComponent<Button>();
        }
        
        mainButton.onClick.RemoveAllListeners();
        mainButton.onClick.AddListener(() => onClick?.Invoke());

        var order = versionContext.Table.Order.ToString();
        versionTmp.text = "v." +  order;
    }
}

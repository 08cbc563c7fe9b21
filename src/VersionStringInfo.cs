/*
 * Shows one version entry in a list. It displays the order as "v." plus the number and a parameter
 * text, uses a background that marks the highlight, and runs click and delete callbacks supplied
 * through Init.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VersionStringInfo : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI orderTmp;
    [SerializeField] private TextMeshProUGUI paramsTmp;
    [SerializeField] private Button deleteButton;
    [SerializeField] private Image backgroundImage;
    
    [SerializeField] private Color normalColor = Color.white;
    [SerializeField] private Color highlightColor = Color.yellow;

    internal IVersionableTable VersionTable;
    private System.Action _onClick;
    private System.Action _onDelete;

    public void Init(IVersionableTable versionTable, string Params, System.Action onClick, System.Action onDelete)
    {
        orderTmp.text = "v." + versionTable.Order.ToString();
        VersionTable = versionTable;
        paramsTmp.text = Params;

        _onClick = onClick;
        _onDelete = onDelete;

        Button itemButton = GetComponent<Button>();
        // The listeners read the stored callbacks at click time, and a Button component must exist
        // on this object.
        itemButton.onClick.AddListener(() => _onClick?.Invoke());

        if (deleteButton != null)
        {
            deleteButton.onClick.AddListener(() => _onDelete?.Invoke());
        }

        // Init always leaves the entry unhighlighted.
        SetHighlight(false);
    }

    public void UpdateOrder()
    {
        // Re-reads Order from the stored table so the label matches after the order changes.
        orderTmp.text = "v." + VersionTable.Order.ToString();
    }

    public void SetHighlight(bool highlighted)
    {
        if (backgroundImage != null)
        {
            backgroundImage.color = highlighted ? highlightColor : normalColor;
        }
    }
}

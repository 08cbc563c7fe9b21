/*
 * Each menu button click flips the list's visibility; isShow starts false, so the first click
 * shows the list whatever its state in the scene.
 */
using UnityEngine;
using UnityEngine.UI;

public class DropdownList : MonoBehaviour
{
    [SerializeField] private Button menuButton;
    [SerializeField] private GameObject buttonList;

    private bool isShow;

    private void Awake()
    {
        menuButton.onClick.AddListener(OpenList);
    }

    private void OpenList()
    {
        isShow = !isShow;
        buttonList.SetActive(isShow);
    }
}

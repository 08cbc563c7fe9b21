/*
 * Makes a row of buttons act as a single-choice travel mode picker. A click tints that button
 * yellow and the rest white, then stores the matching mode in a static field that route searches
 * read.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProfileButtonsController : MonoBehaviour
{
    [SerializeField]
    private Button[] buttons;

    /// <summary>
    /// Indexed in step with buttons, so button 0 selects walking, 1 cycling and 2 driving; a fourth
    /// button would throw on click.
    /// </summary>
    private ModeType[] modeTypes = new ModeType[] { ModeType.Walking, ModeType.Cycling, ModeType.Driving };

    public static ModeType CurrentModeType;

    private void Awake()
    {
        for (int i = 0; i < buttons.Length; i++)
        {
            int index = i;

            buttons[i].onClick.AddListener(() =>
            {
                SetActiveButton(index);
                SetCurrentProfileType(index);
            });
        }
    }

    private void SetActiveButton(int index)
    {
        ResetButtons();
        buttons[index].GetComponent<Image>().color = Color.yellow;
    }

    private void SetCurrentProfileType(int index) => CurrentModeType = modeTypes[index];

    private void ResetButtons()
    {
        foreach (var button in buttons)
        {
            button.GetComponent<Image>().color = Color.white;
        }
    }
}

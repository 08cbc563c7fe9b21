/*
 * Sets the visibility of a placemark's label and mask from a style state, and writes the cleaned
 * label text. The mask wrapper is on only when the placemark is revealed but not visible. In that
 * case, a selected placemark shows only its label. An unselected one shows its label and mask text
 * only when the wrapper is not active in the hierarchy.
 */
using PeldarenGIS.Geointerface;

public class PlacemarkStyleController : IObjectStyleUpdatable
{
    private PlacemarkComonents _pc;

    public PlacemarkStyleController(PlacemarkComonents pc)
    {
        _pc = pc;
    }

    public void UpdateStyle(StyleState styleState)
    {
        PlacemarkStyleState state = styleState as PlacemarkStyleState;
        
        bool need_enable_mask = !state.IsVisible && state.IsRevealed;
        _pc.MaskWrapper.enabled = need_enable_mask;
        _pc.MaskWrapper.GetComponent<UnityEngine.UI.Image>().enabled = need_enable_mask;
        
        if (styleState.IsRevealed && !styleState.IsVisible)
        {
            if (styleState.IsSelected)
            {
                // Выбранная скрытая метка: показываем только подпись без маски
                _pc.Lable.enabled = true;
                _pc.MaskText.enabled = false;
                _pc.MaskText.GetComponent<UnityEngine.UI.Image>().enabled = false;
                
            }else if (!_pc.MaskWrapper.isActiveAndEnabled)
            {
                // This branch is reached with the wrapper just enabled, so it runs only when the
                // wrapper's GameObject is inactive.
                _pc.Lable.enabled = true;
                _pc.MaskText.enabled = true;
                _pc.MaskText.GetComponent<UnityEngine.UI.Image>().enabled = true;
            }
            else
            {
                // Скрытая невыбранная метка: подпись не показывается
                _pc.Lable.enabled = false;
            }
        }
        else
        {
            // Метка видима: подпись показывается, маска выключена
            _pc.Lable.enabled = true;
            _pc.MaskText.enabled = false;
            _pc.MaskText.GetComponent<UnityEngine.UI.Image>().enabled = false;
        }
        
        // Example: the label "North Gate // 12" becomes "North Gate" before GetCleanName runs;
        // null or empty labels pass through unchanged.
        _pc.Lable.text = StringFormatting.GetCleanName(ExtractLabelBeforeDoubleSlash(state.Lable),  new PlacemarkContext());
    }
    
    private string ExtractLabelBeforeDoubleSlash(string fullLabel)
    {
        if (string.IsNullOrEmpty(fullLabel))
            return fullLabel;

        int idx = fullLabel.IndexOf("//");
        if (idx >= 0)
        {
            // Берём всё, что слева от "//", и отбрасываем хвостовые пробелы
            return fullLabel.Substring(0, idx).TrimEnd();
        }

        // Иначе возвращаем исходную строку целиком
        return fullLabel;
    }
}

/*
 * Gives every text in each UIScaleGroup one shared, fixed font size. That size is the mean point
 * size of all visible characters across the group's non-null texts, and auto sizing is then
 * switched off.
 */
using TMPro;
using System.Collections.Generic;

public static class FontSizeUtility
{
    /// <summary>
    /// Beállítja az azonos méretű elemek szövegméretét az átlag szerint.
    /// </summary>
    /// <param name="groups">Méret csoportok</param>
    public static void SetFontSizes(List<UIScaleGroup> groups)
    {
        foreach (var group in groups)
        {
            float sum = 0f;
            int count = 0;

            foreach (var tmp in group.tmpList)
            {
                if (tmp == null) continue;

                // Rebuilds the text layout so characterInfo holds the current point sizes,
                // including any chosen by auto sizing.
                tmp.ForceMeshUpdate();
                TMP_CharacterInfo[] charInfo = tmp.textInfo.characterInfo;

                foreach (var c in charInfo)
                {
                    if (c.isVisible)
                    {
                        sum += c.pointSize;
                        count++;
                    }
                }
            }

            foreach (var tmp in group.tmpList)
            {
                if (tmp == null) continue;

                // The mean is weighted by visible characters: 10 characters at 20 and 2 at 30 give
                // 260/12 ≈ 21.67. With no visible characters, each text keeps its own size.
                float avgSize = (count > 0) ? (sum / count) : tmp.fontSize;

                // Betesszük fixen
                tmp.enableAutoSizing = false;
                tmp.fontSize = avgSize;
            }
        }
    }
}

/*
 * On start, fills the tile URL template with zoom, y and x, requests that tile as a texture and
 * logs its size on success. On failure it logs the status code and error, then sends HEAD requests
 * to two other templates for the same tile and logs the first one that answers successfully,
 * stopping there.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class ArcGISTileDownloader : MonoBehaviour
{
    public string baseUrl = "https://services.arcgisonline.com/ArcGIS/rest/services/World_Imagery/MapServer/tile/{z}/{y}/{x}";
    public int zoom = 9;
    public int x = 200;
    public int y = 200;

    /// <summary>
    /// Unity runs Start as a coroutine because it returns IEnumerator, so the request is awaited
    /// without blocking the frame.
    /// </summary>
    IEnumerator Start()
    {
        // Placeholders are filled by plain text substitution, with y in the second segment and x
        // in the third: zoom 9, y 200 and x 200 give a path ending in tile/9/200/200.
        string url = baseUrl
            .Replace("{z}", zoom.ToString())
            .Replace("{y}", y.ToString())
            .Replace("{x}", x.ToString());

        Debug.Log("Запрашиваю тайл: " + url);

        using (UnityWebRequest www = UnityWebRequestTexture.GetTexture(url))
        {
            yield return www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.Success)
            {
                Texture2D tileTexture = DownloadHandlerTexture.GetContent(www);
                Debug.Log($"<color=green>Успех!</color> Получен тайл {tileTexture.width}x{tileTexture.height}");
            }
            else
            {
                Debug.LogError($"<color=red>Ошибка {www.responseCode}:</color> {www.error}");
                // Yielding the nested enumerator makes Start wait until every probe has finished
                // or one has succeeded.
                yield return CheckAlternativeUrls(zoom, x, y);
            }
        }
    }

    IEnumerator CheckAlternativeUrls(int z, int x, int y)
    {
        string[] alternativeUrls =
        {
            "https://server.arcgisonline.com/ArcGIS/rest/services/World_Imagery/MapServer/tile/{z}/{y}/{x}",
            "https://basemaps.arcgis.com/arcgis/rest/services/World_Imagery/MapServer/tile/{z}/{y}/{x}"
        };

        foreach (var template in alternativeUrls)
        {
            var url = template
                .Replace("{z}", z.ToString())
                .Replace("{y}", y.ToString())
                .Replace("{x}", x.ToString());

            // HEAD asks only for the response status, so no image body is downloaded while
            // probing.
            using (UnityWebRequest www = UnityWebRequest.Head(url))
            {
                yield return www.SendWebRequest();
                if (www.result == UnityWebRequest.Result.Success)
                {
                    Debug.Log($"<color=yellow>Альтернативный URL работает:</color> {url}");
                    break;
                }
            }
        }
    }
}

/*
 * Resolves a placemark's styleUrl through a StyleMap to its "normal" Style and copies the icon
 * scale, icon href and label scale from it into the caller's ref variables. A value is written
 * only when its node exists, so the caller's defaults survive any missing step.
 */
using System.Xml;
using System.Globalization;

internal static class StyleApplier
{
    public static void ExtractStyleInfo(string styleUrl, XmlNode placemarkNode, ref string spritePath, ref float spriteScaleSize, ref float labelScaleSize, XmlNamespaceManager nsmgr)
    {
        // "#pinMap" becomes "pinMap"; the id is then searched only within this document.
        string styleId = styleUrl.TrimStart('#');


        // Only a StyleMap with this id is looked up, so a styleUrl that points straight at a Style
        // matches nothing here and leaves every value unchanged.
        XmlNode styleMapNode = placemarkNode.OwnerDocument.SelectSingleNode($"//kml:StyleMap[@id='{styleId}']", nsmgr);
        if (styleMapNode != null)
        {

            // Only the pair keyed "normal" is used; other pairs are not read.
            string defaultStyleId = styleMapNode.SelectSingleNode("kml:Pair[kml:key='normal']/kml:styleUrl", nsmgr)?.InnerText.TrimStart('#');

            if (!string.IsNullOrEmpty(defaultStyleId))
            {
                XmlNode styleNode = placemarkNode.OwnerDocument.SelectSingleNode($"//kml:Style[@id='{defaultStyleId}']", nsmgr);
                if (styleNode != null)
                {
                    ApplyStyleAttributes(styleNode, ref spritePath, ref spriteScaleSize, ref labelScaleSize, nsmgr);
                }
            }
        }
    }

    private static void ApplyStyleAttributes(XmlNode styleNode, ref string spritePath, ref float spriteScaleSize, ref float labelScaleSize, XmlNamespaceManager nsmgr)
    {
        var iconStyle = styleNode.SelectSingleNode("kml:IconStyle", nsmgr);
        if (iconStyle != null)
        {
            var scaleNode = iconStyle.SelectSingleNode("kml:scale", nsmgr);
            if (scaleNode != null)
                spriteScaleSize = float.Parse(scaleNode.InnerText, CultureInfo.InvariantCulture);

            var hrefNode = iconStyle.SelectSingleNode("kml:Icon/kml:href", nsmgr);
            if (hrefNode != null)
                spritePath = hrefNode.InnerText;
        }

        var labelScaleNode = styleNode.SelectSingleNode("kml:LabelStyle/kml:scale", nsmgr);
        if (labelScaleNode != null)
            labelScaleSize = float.Parse(labelScaleNode.InnerText, CultureInfo.InvariantCulture);
    }
}

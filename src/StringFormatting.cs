/*
 * Turns a stored entity name into display text and back. FormatEntityName caps the input at 40
 * characters and strips quotes and a leading Clip or Track word. It then builds the form for the
 * context's table type: Clip "name", Track "name", a quoted object name, or a default.
 * GetCleanName removes that decoration from shown text so the plain name can be stored again.
 */
using ObjectsBrowser.Scripts.View;
using System;
using System.Text.RegularExpressions;
using UnityEngine;

public static class StringFormatting
{
    public static string FormatEntityName(string newName, IEntityContext context)
    {
        // A null name becomes empty so the Length check below cannot throw.
        if (string.IsNullOrEmpty(newName))
        {
            newName = string.Empty;
        }

        // Limit length
        if (newName.Length > 40)
        {
            // The cut comes before stripping, so quotes and a prefix count toward the 40
            // characters.
            newName = newName.Substring(0, 40);
        }

        // Remove existing prefixes/formatting to get clean name
        var cleanName = Regex.Replace(newName.Replace("\"", ""), @"^\s*(Clip|Track)\b", "").Trim();

        if (context.Table is ClipTable)
        {
            return string.IsNullOrEmpty(cleanName) ? "Clip" : $"Clip \"{cleanName}\"";
        }

        if (context.Table is TrackTable)
        {
            // This second pass is case-insensitive, so track 2 becomes 2 and is shown as Track
            // "2".
            cleanName = Regex.Replace(cleanName, @"^track\b", "", RegexOptions.IgnoreCase).Trim();
            return string.IsNullOrEmpty(cleanName) ? "Track" : $"Track \"{cleanName}\"";
        }

        if (context.Table is ObjectTable objectTable)
        {
            if (context is ObjectContext objectContext) // For anything that has a trackpoint ect. basically the core object
            {
                string itemName = CategoryItemsCache.CategoryItems[objectTable.PrefabId].ItemName;

                if (string.IsNullOrEmpty(cleanName))
                {
                    // An empty name falls back to the catalogue item name found by PrefabId.
                    return !string.IsNullOrEmpty(itemName) ? itemName : string.Empty;
                }
                else
                {
                    return $"\"{cleanName}\"";
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(cleanName)) //For the tailored Objects/Entities like beacon, sensor, roundRecord, pixelSensor
                {
                    return $"\"{cleanName}\"";
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        return cleanName;
    }

    public static string GetCleanName(string currentText, IEntityContext context)
    {
        switch (context.Table)
        {
            case ClipTable _:
                // Strips only a case-sensitive prefix followed by a space, so Clip "Intro" gives
                // Intro. A bare Clip or Track, which is what an empty name is shown as, returns
                // empty.
                var cleanName = Regex.Replace(currentText.Replace("\"", ""), "^Clip ", "").Trim();
                return (cleanName == "Clip" || string.IsNullOrEmpty(cleanName)) ? string.Empty : cleanName;

            case TrackTable _:
                cleanName = Regex.Replace(currentText.Replace("\"", ""), "^Track ", "").Trim();
                return (cleanName == "Track" || string.IsNullOrEmpty(cleanName)) ? string.Empty : cleanName;

            case ObjectTable _:
                // Objects only lose their quotes, so a row showing the catalogue name returns that
                // name.
                return currentText.Replace("\"", "").Trim();

            default:
                return currentText;
        }
    }
}

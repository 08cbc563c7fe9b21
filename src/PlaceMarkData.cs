/*
 * Plain value describing one placemark: its coordinate, a label with its scale, and a sprite held
 * both as an object and as a URL, with its own scale.
 */
using UnityEngine;

public struct PlaceMarkData
{
    public GeoPoint Coordinate { get; set; }
    public string Label { get; set; }
    public float LabelScaleSize { get; set; }
    public Sprite Sprite { get; set; }
    public string SpriteUrl { get; set; }
    public float SpriteScaleSize { get; set; }

    public PlaceMarkData(GeoPoint coordinate, string label, 
        float labelScaleSize, Sprite sprite, string spritePath, float spriteScaleSize)
    { 
        Coordinate = coordinate; 
        Label = label;
        LabelScaleSize = labelScaleSize;
        Sprite = sprite;
        // The spritePath argument is stored as SpriteUrl.
        SpriteUrl = spritePath;
        SpriteScaleSize = spriteScaleSize;
    }
}

/*
 * Holds data for an asset: an icon, a title, headed text sections with a link text and URL, and a
 * layout flag.
 */
using System;
using UnityEngine;

public class Readme : ScriptableObject
{
	public Texture2D icon;
	public string title;
	public Section[] sections;
	public bool loadedLayout;
	
	[Serializable]
	public class Section
	{
		public string heading, text, linkText, url;
	}
}

// Stand-in for TMPro (TextMeshPro): text components; they keep their values and parse the text's characters and links.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public struct TMP_CharacterInfo
    {
        public bool isVisible;
        public float pointSize;
    }

    public struct TMP_LinkInfo
    {
        internal string id;

        public string GetLinkID() => id;
    }

    public class TMP_TextInfo
    {
        public TMP_CharacterInfo[] characterInfo;
        public TMP_LinkInfo[] linkInfo;
    }

    public abstract class TMP_Text : Graphic
    {
        private static readonly Regex Tag = new Regex("<[^<>]*>");
        private static readonly Regex Link = new Regex("<link=\"?([^\">]*)\"?>");

        [SerializeField] private string m_text = "";
        [SerializeField] private float m_fontSize = 36f;
        [NonSerialized] private TMP_TextInfo info;
        [NonSerialized] private Material fontMaterialInstance;

        public string text
        {
            get => m_text;
            set
            {
                m_text = value ?? "";
                info = null;
            }
        }

        public float fontSize
        {
            get => m_fontSize;
            set
            {
                m_fontSize = value;
                info = null;
            }
        }

        public bool enableAutoSizing { get; set; }
        public bool enableWordWrapping { get; set; } = true;

        public Material fontMaterial => fontMaterialInstance ??= new Material(Shader.Find("TextMeshPro/Distance Field"));

        /// <summary>
        /// Every &lt;...&gt; pair is removed, even one that TextMeshPro would not read as a
        /// rich-text tag and would show as plain text.
        /// </summary>
        private string GetParsedText() => Tag.Replace(m_text, "");

        // No glyphs are measured here: each character is taken as half the font size wide.
        public float preferredWidth
        {
            get
            {
                var longest = 0;
                foreach (var line in GetParsedText().Split('\n'))
                    longest = Mathf.Max(longest, line.Length);
                return longest * m_fontSize * 0.5f;
            }
        }

        public TMP_TextInfo textInfo => info ??= BuildTextInfo();

        public void ForceMeshUpdate()
        {
            info = BuildTextInfo();
        }

        private TMP_TextInfo BuildTextInfo()
        {
            var parsed = GetParsedText();
            var result = new TMP_TextInfo();
            result.characterInfo = new TMP_CharacterInfo[Mathf.Max(parsed.Length, 1)];
            for (var i = 0; i < parsed.Length; i++)
            {
                result.characterInfo[i] = new TMP_CharacterInfo
                {
                    isVisible = !char.IsWhiteSpace(parsed[i]),
                    pointSize = m_fontSize
                };
            }
            var links = new List<TMP_LinkInfo>();
            foreach (Match match in Link.Matches(m_text))
                links.Add(new TMP_LinkInfo { id = match.Groups[1].Value });
            result.linkInfo = links.ToArray();
            return result;
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public static class TMP_TextUtilities
    {
        // Nothing is laid out, so a pointer over the text object counts as over its first link.
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            // The position and camera arguments are ignored here, while TextMeshPro tests the
            // position against the character bounds of each link.
            var target = Host.PointerTarget;
            if (text == null || target == null || text.textInfo.linkInfo.Length == 0)
                return -1;
            return target.transform.IsChildOf(text.transform) ? 0 : -1;
        }
    }
}

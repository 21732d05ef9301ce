// Stand-in for TextMesh Pro text (TMP_Text, TextMeshPro, TextMeshProUGUI, TMP_TextInfo): values are held, layout is estimated (a character 0.5 * fontSize wide, a line fontSize high), nothing is drawn.
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 0x101, Top = 0x102, TopRight = 0x104,
        Left = 0x201, Center = 0x202, Right = 0x204,
        BottomLeft = 0x401, Bottom = 0x402, BottomRight = 0x404,
        MidlineLeft = 0x1001, Midline = 0x1002, MidlineRight = 0x1004
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        string content = "";

        public virtual string text { get { return content; } set { content = value ?? ""; } }
        public float fontSize { get; set; } = 36;
        public float fontSizeMax { get; set; } = 72;
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public bool enableWordWrapping { get; set; } = true;
        public Vector4 margin { get; set; }
        public int maxVisibleCharacters { get; set; } = 99999;

        public float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (string line in Lines(text)) longest = Math.Max(longest, line.Length);
                return longest * 0.5f * fontSize;
            }
        }

        public float preferredHeight => text.Length == 0 ? 0 : Lines(text).Length * fontSize;

        /// <summary>
        /// Lays out the given text (the object's own text is not changed): one character info per visible
        /// character, bottomLeft advancing along x and lines going down. As TMP's preallocated array, it has
        /// at least one entry.
        /// </summary>
        public TMP_TextInfo GetTextInfo(string text)
        {
            string[] lines = Lines(text ?? "");
            float charWidth = 0.5f * fontSize;
            Rect area = transform is RectTransform rt ? rt.rect : new Rect(0, 0, 0, 0);
            int horizontal = (int)alignment & 0xFF;
            int count = 0;
            foreach (string line in lines) count += line.Length;
            var info = new TMP_TextInfo { characterInfo = new TMP_CharacterInfo[Math.Max(1, count)] };
            float top = area.y + area.height - margin.y;
            info.characterInfo[0].bottomLeft = new Vector3(area.x + margin.x, top - fontSize, 0);
            int index = 0;
            for (int l = 0; l < lines.Length; l++)
            {
                float width = lines[l].Length * charWidth;
                float left = area.x + margin.x, right = area.x + area.width - margin.z;
                float x = horizontal == 2 ? (left + right - width) / 2 : horizontal == 4 ? right - width : left;
                float y = top - (l + 1) * fontSize;
                for (int c = 0; c < lines[l].Length; c++, index++)
                {
                    info.characterInfo[index] = new TMP_CharacterInfo
                    {
                        character = lines[l][c],
                        index = index,
                        bottomLeft = new Vector3(x + c * charWidth, y, 0),
                        topRight = new Vector3(x + (c + 1) * charWidth, y + fontSize, 0)
                    };
                }
            }
            return info;
        }

        static readonly Regex spriteTag = new Regex("<sprite[^>]*>", RegexOptions.IgnoreCase);
        static readonly Regex anyTag = new Regex("<[^>]*>");

        /// <summary>The visible lines: rich-text tags removed, a sprite counted as one character.</summary>
        static string[] Lines(string s) => anyTag.Replace(spriteTag.Replace(s, "\uFFFC"), "").Split('\n');
    }

    public class TextMeshPro : TMP_Text { }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_TextInfo
    {
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
    }

    public struct TMP_CharacterInfo
    {
        public char character;
        public int index;
        public Vector3 bottomLeft;
        public Vector3 topRight;
    }
}

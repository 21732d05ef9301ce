// Stand-in for TextMesh Pro's TMP_InputField: holds its text, clipped to characterLimit when that is above 0.
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        string content = "";

        public int characterLimit { get; set; }

        public string text
        {
            get { return content; }
            set
            {
                content = value ?? "";
                if (characterLimit > 0 && content.Length > characterLimit) content = content.Substring(0, characterLimit);
            }
        }
    }
}

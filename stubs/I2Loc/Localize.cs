// Stands in for I2 Localization's Localize component: keeps its TMP text translated from its term.
namespace I2.Loc
{
    /// <summary>
    /// Sets the text of the TMP_Text on its object to the term's translation when the term is
    /// set, when it is enabled, and when LocalizationManager.CurrentLanguage changes.
    /// </summary>
    public class Localize : UnityEngine.MonoBehaviour
    {
        string mTerm;

        public string Term
        {
            get { return mTerm; }
            set { SetTerm(value); }
        }

        public void SetTerm(string primary)
        {
            mTerm = primary;
            OnLocalize();
        }

        void OnEnable()
        {
            LocalizationManager.Register(this);
            OnLocalize();
        }

        void OnDisable()
        {
            LocalizationManager.Unregister(this);
        }

        internal void OnLocalize()
        {
            if (string.IsNullOrEmpty(mTerm))
            {
                return;
            }

            TMPro.TMP_Text text = GetComponent<TMPro.TMP_Text>();

            if (text != null)
            {
                text.text = LocalizationManager.GetTranslation(mTerm);
            }
        }
    }
}

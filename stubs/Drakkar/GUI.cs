// Replaces the maker's Drakkar framework: the HUD's root, its elements and the trackers that drive
// them, and the quad whose colour a script sets.
using UnityEngine;

namespace Drakkar
{
    public class D_DrakkarGUI : MonoBehaviour
    {
        public static D_DrakkarGUI MainGUI;
        // Whether the HUD takes input.
        public bool Focus = true;

        void Awake()
        {
            MainGUI = this;
        }
    }

    public class D_HudElement : MonoBehaviour
    {
        public D_HudElement DrivenBy;
        public D_Tracker Tracker;
        internal bool buttonEnabled = true;

        public void SetEnableButton(bool enable)
        {
            buttonEnabled = enable;
        }

        public void SetEnable(bool enable)
        {
            gameObject.SetActive(enable);
        }
    }

    public class D_Tracker : MonoBehaviour
    {
        public bool Enable = true;
    }

    public class QuadMapper : MonoBehaviour
    {
        public Color col = Color.white;

        public void SetColor(Color c)
        {
            col = c;
        }
    }
}

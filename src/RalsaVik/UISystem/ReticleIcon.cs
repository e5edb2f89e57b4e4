using UnityEngine;

namespace RalsaVik.UISystem
{
    public class ReticleIcon : MonoBehaviour
    {
        /// <summary>
        /// Delegate notified evfery time the icon changes
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="icon"></param>
        public delegate void ReticleIconDelegate(ReticleIcon provider, Texture icon);

        /// <summary>
        /// The texture if the icon
        /// </summary>
        public Texture Icon { get; private set; }
        /// <summary>
        /// Event called every time the icon changes
        /// </summary>
        public ReticleIconDelegate OnIconChanged;

        [SerializeField] private bool useOnIcon = true;
        [SerializeField] private Texture onIcon;
        [SerializeField] private Texture offIcon;
        [SerializeField] private Texture altIcon;

        private int iconIndex = 0;

        // Named icon indices for ToggleIcon(int)
        public enum ReticleMode { Loading = 2 }

        public void ToggleIcon(ReticleMode mode)
        {
            ToggleIcon((int) mode);
        }

        /// <summary>
        /// Set current icon
        /// </summary>
        private void Awake()
        {
            iconIndex = useOnIcon ? 1 : 0;
            UpdateIcon();
        }

        /// <summary>
        /// Switch between On and Off Icons. If you're using Alt it won't cycle back until you call at least once with (true, false) or (false, false) parameters
        /// </summary>
        public void ToggleIcon()
        {
            // Any index other than 1, including 2 and -1, switches to 1. Only 1 switches to 0.
            iconIndex = iconIndex == 1 ? 0 : 1;
            ToggleIcon(iconIndex);
        }

        /// <summary>
        /// Set the on or off icon
        /// </summary>
        /// <param name="useOn"></param>
        public void ToggleIcon(bool useOn)
        {
            iconIndex = useOn ? 1 : 0;
            UpdateIcon();
        }

        /// <summary>
        /// Use toggle Icon index
        /// -1 - no icon
        /// 0 - off 
        /// 1 - on
        /// 2 - alt
        /// </summary>
        /// <param name="index"></param>
        public void ToggleIcon(int index)
        {
            iconIndex = index;
            UpdateIcon();
        }

        /// <summary>
        /// Update the Icon and notify the listener
        /// </summary>
        private void UpdateIcon()
        {
            // Any index other than 0 or 1 selects altIcon.
            Icon = iconIndex == 0 ? offIcon : (iconIndex == 1 ? onIcon : altIcon);

            if (OnIconChanged != null)
            {
                OnIconChanged.Invoke(this, Icon);
            }
        }
    }
}

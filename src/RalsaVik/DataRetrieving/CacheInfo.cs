using System.Collections;
using UnityEngine;

namespace RalsaVik.DataRetrieving
{
    /// <summary>
    /// Simple scirpt to show the cache size and clear it
    /// </summary>
    public class CacheInfo : MonoBehaviour
    {
        /// <summary>
        /// 1024 * 1024. Integer division truncates, so anything under 1 MB shows as 0MB.
        /// </summary>
        private static long BYTE_TO_MEGABYTE = 1048576L;

        [SerializeField] private TMPro.TextMeshProUGUI cacheSizeLabel;

        /// <summary>
        /// One instance is reused each loop rather than allocated per wait.
        /// </summary>
        private WaitForSeconds wait = new WaitForSeconds(10.0f);

        private void OnEnable()
        {
            StartCoroutine(UpdateRoutine());
        }

        public void CleanCache()
        {
            Cacher.CleanCache();
        }

        /// <summary>
        /// Update timer, needed because the size on the first frame always comes as 0.
        /// </summary>
        /// <returns></returns>
        private IEnumerator UpdateRoutine()
        {
            // Disabling only this component does not stop its coroutine, so the loop checks
            // enabled itself.
            while (enabled)
            {
                UpdateSizeLabel();
                yield return wait;
            }
        }

        private void UpdateSizeLabel()
        {
            cacheSizeLabel.text =$"Cache size:  <b>{Cacher.CacheSize() / BYTE_TO_MEGABYTE}MB";
        }
    }
}

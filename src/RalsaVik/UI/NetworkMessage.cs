/*
 * Shows a fixed "can't connect" warning only while Fetcher reports no connection. It listens for
 * connectivity changes while enabled, and Start sets the text and applies the current state once.
 */
using RalsaVik.DataRetrieving;
using TMPro;
using UnityEngine;

namespace RalsaVik.UI
{
  public class NetworkMessage : MonoBehaviour
  {
    TextMeshProUGUI warningLabel;

    private void Start()
    {
      warningLabel = GetComponent<TextMeshProUGUI>();
      warningLabel.text = "Can't connect to the Internet.";
      ConnectivityUpdated(Fetcher.CanConnect);
    }

    private void OnEnable()
    {
      Fetcher.OnCanConnectChanged += ConnectivityUpdated;
    }

    private void OnDisable()
    {
      Fetcher.OnCanConnectChanged -= ConnectivityUpdated;
    }

    /// <summary>
    /// The label is only enabled or disabled here; its text never changes after Start.
    /// </summary>
    private void ConnectivityUpdated(bool canConnect)
    {
      warningLabel.enabled = !canConnect;
    }
  }
}

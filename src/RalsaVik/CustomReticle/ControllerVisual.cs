/*
 * Shows the controller model that matches the current headset while a controller is connected.
 * Start picks the type from the VR platform, and Update toggles the visuals only on the first
 * frame or when the connection state changes.
 */
using System.Collections.Generic;
using UnityEngine;
using RalsaVik.Utils;

namespace RalsaVik.CustomReticle
{
    public class ControllerVisual : MonoBehaviour
    {
        public List<ControllerBody> controllers;

        private ControllerBody.Type currentType;

        private bool m_prevControllerConnected, m_prevControllerConnectedCached;

        void Start()
        {
            // Oculus devices other than the Oculus Go are treated as Gear VR; other platforms keep
            // the default type, None.
            if (VRPlatform.CurrentDevice == VRPlatform.VRDevice.Daydream)
            {
                currentType = ControllerBody.Type.Daydream;
            }
            else if (VRPlatform.CurrentDevice == VRPlatform.VRDevice.Oculus)
            {
                switch (OVRPlugin.productName)
                {
                    case "Oculus Go":
                        currentType = ControllerBody.Type.OculusGo;
                        break;
                    default:
                        currentType = ControllerBody.Type.GearVR;
                        break;
                }
            }
        }
        void Update()
        {
            bool controllerConnected = GvrControllerInput.State == GvrConnectionState.Connected;
            // changed
            if (controllerConnected != m_prevControllerConnected || !m_prevControllerConnectedCached)
            {
                // Only visuals whose type matches are shown, and only while connected; all others
                // are hidden.
                controllers.ForEach((ControllerBody ctr) => ctr.visual.SetActive(currentType == ctr.type && controllerConnected));
                m_prevControllerConnected = controllerConnected;
                m_prevControllerConnectedCached = true;
            }
        }
    }

    [System.Serializable]
    public class ControllerBody
    {
        public enum Type { None, GearVR, OculusGo, Daydream };
        public Type type;
        public GameObject visual;
    }
}

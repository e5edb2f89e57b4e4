/*
 * Works out which VR device the app targets from the first entry of XRSettings.supportedDevices
 * and caches the answer for later reads.
 */
using System;
using UnityEngine;
using UnityEngine.XR;

namespace RalsaVik.Utils {
    public static class VRPlatform {

        public enum VRDevice {
            Unassigned,
            None,
            Daydream,
            Cardboard,
            Oculus
        }

        /// <summary>
        /// Unassigned means not yet looked up; the getter replaces it on first read, and since
        /// ObtainDevice never returns Unassigned, the lookup runs once.
        /// </summary>
        private static VRDevice _currentDevice = VRDevice.Unassigned;
        public static VRDevice CurrentDevice {
            get {
                if (_currentDevice == VRDevice.Unassigned) {
                    _currentDevice = ObtainDevice();
                }
                return _currentDevice;
            }
        }

        private static VRDevice ObtainDevice() {
            string assignedDevice = string.Empty;

            // With no supported devices the name stays empty and the result is None; ToLower makes
            // the match case-insensitive, e.g. "Oculus" gives VRDevice.Oculus, and any other name
            // gives None.
            if (XRSettings.supportedDevices.Length > 0) {
                assignedDevice = XRSettings.supportedDevices[0].ToLower();
            }
            
            //Check if it is assigned
            if (assignedDevice == "daydream") return VRDevice.Daydream;
            if (assignedDevice == "cardboard") return VRDevice.Cardboard;
            if (assignedDevice == "oculus") return VRDevice.Oculus;

            return VRDevice.None;
        }
    }
}

/*
 * Declares the internal contracts through which controller, headset and keyboard backends are
 * read, and the enum values used for features, properties, recenter flags and value types.
 * Controller and keyboard providers fill a state object passed in, while the headset's TryGet
 * methods each return a bool together with a ref parameter for the value.
 */
using UnityEngine;

namespace Gvr.Internal {
    internal interface IControllerProvider {
        bool SupportsBatteryStatus { get; }
        void OnPause();
        void OnResume();
        void ReadState(ControllerState outState);
    }

    internal interface IHeadsetProvider {
        bool SupportsPositionalTracking { get; }
        /// <summary>
        /// The state is taken by ref, so the provider can assign to the caller's own variable
        /// rather than a copy.
        /// </summary>
        void PollEventState(ref HeadsetState outState);
        bool TryGetFloorHeight(ref float floorHeight);
        bool TryGetRecenterTransform(ref Vector3 position, ref Quaternion rotation);
        bool TryGetSafetyRegionType(ref GvrSafetyRegionType safetyType);
        bool TryGetSafetyCylinderInnerRadius(ref float innerRadius);
        bool TryGetSafetyCylinderOuterRadius(ref float outerRadius);
    }

    /// <summary>
    /// Pause and resume hooks match those of IControllerProvider, and Render takes one eye index
    /// with its own matrices and viewport per call.
    /// </summary>
    internal interface IKeyboardProvider {
        void OnPause();
        void OnResume();
        void ReadState(KeyboardState outState);
        bool Create(GvrKeyboard.KeyboardCallback keyboardEvent);
        void UpdateData();
        void Render(int eye, Matrix4x4 modelview, Matrix4x4 projection, Rect viewport);
        void Hide();
        void Show(Matrix4x4 controllerMatrix, bool useRecommended, float distance, Matrix4x4 model);
        void SetInputMode(GvrKeyboardInputMode mode);
        string EditorText { get; set; }
    }

    internal enum gvr_feature {
        HeadPose6dof = 3
    }

    internal enum gvr_property_type {
        TrackingFloorHeight = 1,
        RecenterTransform = 2,
        SafetyRegion = 3,
        SafetyCylinderInnerRadius = 4,
        SafetyCylinderOuterRadius = 5
    }

    internal enum gvr_recenter_flags {
        None = 0
    }

    /// <summary>
    /// Value types run from 0 to 13 with no gaps.
    /// </summary>
    internal enum gvr_value_type {
        None = 0,
        Float = 1,
        Double = 2,
        Int = 3,
        Int64 = 4,
        Flags = 5,
        Sizei = 6,
        Recti = 7,
        Rectf = 8,
        Vec2f = 9,
        Vec3f = 10,
        Quat = 11,
        Mat4f = 12,
        ClockTimePoint = 13
    }
}

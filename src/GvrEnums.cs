/// <summary>
/// Public enums for controller connection, API status and battery level, error codes, headset and
/// keyboard events, keyboard input mode, recentering and safety regions. Several start at -1 for
/// Error or Invalid, so in those 0 is not the failure value.
/// </summary>
public enum GvrConnectionState {
    Error = -1,
    Disconnected = 0,
    Scanning = 1,
    Connecting = 2,
    Connected = 3
}

public enum GvrControllerApiStatus {
    Error = -1,
    Ok = 0,
    Unsupported = 1,
    NotAuthorized = 2,
    Unavailable = 3,
    ApiServiceObsolete = 4,
    ApiClientObsolete = 5,
    ApiMalfunction = 6
}

public enum GvrControllerBatteryLevel {
    Error = -1,
    Unknown = 0,
    CriticalLow = 1,
    Low = 2,
    Medium = 3,
    AlmostFull = 4,
    Full = 5
}

public enum GvrErrorType {
    None = 0,
    ControllerCreateFailed = 2,
    NoFrameAvailable = 3,
    /// <summary>
    /// These two codes sit at 1000000 and 1000001, far from the low values above, so checks must
    /// compare exact members rather than ranges.
    /// </summary>
    NoEventAvailable = 1000000,
    NoPropertyAvailable = 1000001
}

public enum GvrEventType {
    Invalid = -1,
    Recenter = 1,
    SafetyRegionExit = 2,
    SafetyRegionEnter = 3
}

public enum GvrKeyboardError {
    UNKNOWN = 0,
    SERVICE_NOT_CONNECTED = 1,
    NO_LOCALES_FOUND = 2,
    SDK_LOAD_FAILED = 3
}

public enum GvrKeyboardEvent {
    /// <summary>
    /// The error members share numbers 0 to 3 with GvrKeyboardError, so a cast between the two
    /// keeps those four; 4 to 7 exist only here.
    /// </summary>
    GVR_KEYBOARD_ERROR_UNKNOWN = 0,
    GVR_KEYBOARD_ERROR_SERVICE_NOT_CONNECTED = 1,
    GVR_KEYBOARD_ERROR_NO_LOCALES_FOUND = 2,
    GVR_KEYBOARD_ERROR_SDK_LOAD_FAILED = 3,
    GVR_KEYBOARD_SHOWN = 4,
    GVR_KEYBOARD_HIDDEN = 5,
    GVR_KEYBOARD_TEXT_UPDATED = 6,
    GVR_KEYBOARD_TEXT_COMMITTED = 7
}

public enum GvrKeyboardInputMode {
    DEFAULT = 0,
    NUMERIC = 1
}

public enum GvrRecenterEventType {
    Invalid = -1,
    RecenterEventRestart = 1,
    RecenterEventAligned = 2
}

public enum GvrRecenterFlags {
    None = 0
}

public enum GvrSafetyRegionType {
    None = 0,
    Cylinder = 1
}

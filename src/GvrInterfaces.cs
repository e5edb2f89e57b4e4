/*
 * Declares the contracts of the GVR pointer input path: receivers of an arm model, an executor
 * shaped like the ExecuteEvents calls of Unity's event system, an input module controller exposing
 * raycast results and base event data, a hover handler, and scroll inertia overrides.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public interface IGvrArmModelReceiver {
    GvrBaseArmModel ArmModel { get; set; }
}

public interface IGvrEventExecutor {
    bool Execute<T>(GameObject target, BaseEventData eventData, ExecuteEvents.EventFunction<T> functor) where T : IEventSystemHandler;
    /// <summary>
    /// Returns a GameObject, as ExecuteEvents.ExecuteHierarchy does for the object that handled the
    /// event.
    /// </summary>
    GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, ExecuteEvents.EventFunction<T> callbackFunction) where T : IEventSystemHandler;
    GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler;
}

public interface IGvrInputModuleController {
    EventSystem eventSystem { get; }
    List<RaycastResult> RaycastResultCache { get; }
    bool ShouldActivate();
    void Deactivate();
    GameObject FindCommonRoot(GameObject g1, GameObject g2);
    BaseEventData GetBaseEventData();
    RaycastResult FindFirstRaycast(List<RaycastResult> candidates);
}

public interface IGvrPointerHoverHandler : IEventSystemHandler {
    void OnGvrPointerHover(PointerEventData eventData);
}

public interface IGvrScrollSettings {
    bool InertiaOverride { get; }
    float DecelerationRateOverride { get; }
}

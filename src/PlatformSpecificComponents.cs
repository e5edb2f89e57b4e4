using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using RalsaVik.Utils;

/// <summary>
/// Sets up the correct object depending on the VR platform we're running on. Removes the unecessary ones.
/// This is done at runtime instead of editor time because we may have different configurations depending on user input.
/// </summary>
public class PlatformSpecificComponents : MonoBehaviour
{
    [SerializeField]
    List<Component> daydreamObjects;
    
    [SerializeField]
    List<Component> cardboardObjects;
    
    [SerializeField]
    List<Component> gearVRObjects;
	
	void Awake ()
	{
		// Objects in the current device's list survive even if other lists also include them,
		// because of Except.
		if (VRPlatform.CurrentDevice == VRPlatform.VRDevice.Daydream)
		{
		    RemoveObjects(cardboardObjects.Union(gearVRObjects).Except(daydreamObjects));
		}
		else if (VRPlatform.CurrentDevice == VRPlatform.VRDevice.Cardboard)
		{
		    RemoveObjects(daydreamObjects.Union(gearVRObjects).Except(cardboardObjects));
		}
		else if (VRPlatform.CurrentDevice == VRPlatform.VRDevice.Oculus)
		{
		    RemoveObjects(daydreamObjects.Union(cardboardObjects).Except(gearVRObjects));
		}
	}

    void RemoveObjects(IEnumerable<Component> objects)
    {
        foreach (var component in objects)
        {
            // Destroy takes effect at the end of the frame, so the components are still present
            // during this Awake.
            Destroy(component);
        }
    }
}

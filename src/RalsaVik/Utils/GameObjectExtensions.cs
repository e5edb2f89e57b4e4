using System.Reflection;
using UnityEngine;

namespace RalsaVik.Utils {
    public static class GameobjectExtensions {

        /// <summary>
        /// Convenience method reducing the complexity of the original getComponent implementation of Unity.
        /// i.e.:
        /// GameObject obj;
        /// if(someCondition) {
        ///     == else ==
        /// }
        /// Complex getComponent(){
        ///     Component cmp = obj.getComponent<Component>();
        ///     
        ///     if(cmp == null){
        ///     cmp = obj.addComponent<Component>();
        ///     }
        /// 
        ///     return cmp;
        /// }
        /// 
        /// vs
        /// 
        /// GameObject obj;
        /// if(someCondition) {
        ///     == else ==
        /// }
        /// obj.getOrAddComponent<Component>().doYOLO();
        /// 
        /// </summary>
        public static T GetOrAddComponent<T>(this GameObject go)
        where T : Component {
            // Returns the existing component when there is one, so repeated calls never add a
            // second T to the same object.
            var cmp = go.GetComponent<T>();
            if (cmp == null) {
                cmp = go.AddComponent<T>();
            }
            return cmp;
        }

        /// <summary>
        /// Destroys all the children gameobjects from the first level down
        /// </summary>
        public static void DestroyChildren(this GameObject go) {
            // Only direct children are visited; deeper levels go with their parent. Object.Destroy
            // is deferred to the end of the frame, so the children are still listed under the
            // transform right after this call.
            foreach (Transform child in go.transform) {
                Object.Destroy(child.gameObject);
            }
        }

        /// <summary>
        /// so-called CopyComponents of Component
        /// </summary>
        public static T CloneComponent<T>(this GameObject destination, T original) where T : Component {
            // Uses the runtime type of original, not T, so a subclass passed as its base type is
            // rebuilt with its own public members.
            System.Type type = original.GetType();
            Component copy = destination.AddComponent(type);
            // Copied fields can be restricted with BindingFlags
            System.Reflection.PropertyInfo[] properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (var property in properties) {
                // Read-only properties are skipped because SetValue would throw on them; name and
                // tag belong to the destination's game object, so they are not copied either.
                if (property.CanWrite && property.Name != "name" && property.Name != "tag") {
                    property.SetValue(copy, property.GetValue(original, null), null);
                }
            }
            // Public instance fields are copied after the properties. Non-public fields, including
            // serialized private ones, are not copied.
            System.Reflection.FieldInfo[] fields = type.GetFields(BindingFlags.Public | BindingFlags.Instance);
            foreach (FieldInfo field in fields) {
                field.SetValue(copy, field.GetValue(original));
            }
            return copy as T;
        }
    }
}

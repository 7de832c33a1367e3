/*
 * Caches scene lookups in static dictionaries that every subclass shares. Component lookups are
 * keyed by type and fall back to FindObjectOfType or FindObjectsOfType on a miss or when the
 * cached entry is null. GetValue keys its cache by the delegate passed in. Destroying any
 * Reference instance clears all three caches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Reference : MonoBehaviour
{
    /// <summary>
    /// Keys compare by delegate equality (same method and same target), so only an equal Func hits
    /// the cache.
    /// </summary>
    private static Dictionary<object, object> _cacheValue = new Dictionary <object, object> ();
    private static Dictionary<Type, Component> _cacheComponent = new Dictionary<Type, Component>();
    private static Dictionary<Type, Component[]> _cacheComponents = new Dictionary<Type, Component[]>();

    private void OnDestroy ()
    {
        Clear();
    }

    public static void Clear ()
    {
        DropCacheValueAll();
        DropCacheComponentAll();
        DropCacheComponentsAll();
    }

    public static void DropCacheValueAll ()
    {
        _cacheValue.Clear();
    }

    public static void DropCacheComponentAll ()
    {
        _cacheComponent.Clear();
    }

    public static void DropCacheComponentsAll ()
    {
        _cacheComponents.Clear();
    }

    protected static T GetValue <T> (Func <T> calculateValue)
    {
        object result = null;
        bool isTry = _cacheValue.TryGetValue (calculateValue, out result);

        // A cached null counts as missing, so a calculation that returns null runs again on every
        // call.
        if (isTry && result != null)
        {
            return (T) result;
        }

        T componentResult = calculateValue.Invoke ();

        // Reaching here with isTry true means the key holds null, so the indexer overwrites it
        // instead of Add throwing on a duplicate key.
        if (isTry)
        {
            _cacheValue [calculateValue] = componentResult;
        }
        else
        {
            _cacheValue.Add (calculateValue, componentResult);
        }

        return componentResult;
    }

    protected static T FindAndCacheComponent <T> () where T : Component
    {
        Component result = null;
        bool isTry = _cacheComponent.TryGetValue (typeof (T), out result);

        // Because result is typed as Component, Unity's == treats a destroyed object as null, so a
        // manager lost with its scene is found again.
        if (isTry && result != null)
        {
            return result as T;
        }

        result = FindComponent <T> ();

        // A null find result is not stored, so the next call searches again.
        if (result != null)
        {
            if (isTry)
            {
                _cacheComponent [typeof(T)] = result;
            }
            else
            {
                _cacheComponent.Add (typeof(T), result);
            }

            return result as T;
        }

        return null;
    }

    protected static T[] FindAndCacheComponents <T> () where T : Component
    {
        Component[] result = null;
        bool isTry = _cacheComponents.TryGetValue(typeof(T), out result);

        if (isTry && result != null)
        {
            return result as T [];
        }

        // Same flow as the single lookup, with the array itself cached per type.
        result = FindComponents<T>();

        if (result != null)
        {
            if (isTry)
            {
                _cacheComponents[typeof(T)] = result;
            }
            else
            {
                _cacheComponents.Add(typeof(T), result);
            }

            return result as T[];
        }
        return null;
    }

    protected static T FindComponent<T>() where T : Component
    {
        return FindObjectOfType (typeof(T)) as T;
    }

    protected static T[] FindComponents<T>() where T : Component
    {
        return FindObjectsOfType (typeof(T)) as T [];
    }

    /// <summary>
    /// Public entry for any component type, sharing one cache with Ref's properties.
    /// </summary>
    public static T Get<T>() where T : Component
    {
        return FindAndCacheComponent <T>();
    }

    public static T [] Gets<T>() where T : Component
    {
        return FindAndCacheComponents<T>();
    }
}

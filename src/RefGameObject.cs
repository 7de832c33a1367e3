using System.Linq;
using UnityEngine;

/// <summary>
/// Указать этот класс какому то объекта, чтобы в последующем получить его из скриптов
/// </summary>
public class RefGameObject : MonoBehaviour
{
    public string id;

    public static RefGameObject GetRef (string id)
    {
        return ((RefGameObject [])FindObjectsOfType (typeof(RefGameObject))).
            Where (x => x.id == id).FirstOrDefault ();
    }

    public static RefGameObject[] GetRefs (string id)
    {
        return ((RefGameObject [])FindObjectsOfType (typeof(RefGameObject))).
            Where (x => x.id == id).ToArray ();
    }
}

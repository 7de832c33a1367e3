using UnityEngine;

namespace APath
{
    /// <summary>
    /// Scene component reached through Ref.path; nothing calls into it.
    /// </summary>
    public class LevelPathFinder : MonoBehaviour
    {
    }
}

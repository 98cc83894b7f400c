using UnityEngine;

namespace OBVORIO
{
    /// <summary>
    /// Inside OBVORIO this class hides UnityEngine.Time, so engine timing needs the full name.
    /// </summary>
    public class Time : MonoBehaviour
    {
        public static bool isDay => GameClock.IsDay;
    }
}

using UnityEngine;

namespace UI.Arsenal
{
    /// <summary>
    /// Страница арсенала.
    /// </summary>
    public class ArsenalView : MonoBehaviour
    {
    }
}

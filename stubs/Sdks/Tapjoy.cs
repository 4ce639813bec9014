// Stands in for the Tapjoy Unity SDK's callback base class (TapjoyUnity.TapjoyRuntimeCallbacks).
using UnityEngine;

namespace TapjoyUnity
{
    public class TapjoyRuntimeCallbacks : MonoBehaviour
    {
        public virtual string GetFyberUserId() { return ""; }
    }
}

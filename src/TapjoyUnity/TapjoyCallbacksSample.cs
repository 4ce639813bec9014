using UnityEngine;

namespace TapjoyUnity
{
    //subclass this class for each notification delegate you will use
    public class TapjoyCallbacksSample : TapjoyRuntimeCallbacks
    {
        /// <summary>
        /// Supplies an empty string instead of a user id for this callback.
        /// </summary>
        public override string GetFyberUserId()
        {
            return string.Empty;
        }
    }  
}

// Stand-in for the Unity engine: Behaviour and MonoBehaviour (life cycle state, coroutines, Invoke).
using System.Collections;

namespace UnityEngine
{
    public class Behaviour : Component
    {
        internal bool enabledField = true;
        public bool enabled
        {
            get { return enabledField; }
            set
            {
                if (enabledField == value) return;
                enabledField = value;
                var mb = this as MonoBehaviour;
                if (mb == null || go == null || !go.live || !mb.awoken) return;
                if (value) EngineHost.Wake(mb);
                else EngineHost.Disable(mb);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, running, started;

        public Coroutine StartCoroutine(IEnumerator routine) { return EngineHost.StartRoutine(this, routine, null); }
        public Coroutine StartCoroutine(string methodName)
        {
            var m = EngineHost.FindMethod(GetType(), methodName);
            if (m != null) return EngineHost.StartRoutine(this, (IEnumerator)m.Invoke(this, null), methodName);
            Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
            return null;
        }
        public void StopCoroutine(IEnumerator routine) { EngineHost.StopRoutines(this, c => c.root == routine); }
        public void StopCoroutine(string methodName) { EngineHost.StopRoutines(this, c => c.methodName == methodName); }
        public void StopCoroutine(Coroutine routine) { EngineHost.StopRoutines(this, c => c == routine); }
        public void StopAllCoroutines() { EngineHost.StopRoutines(this, c => true); }

        public void Invoke(string methodName, float time) { EngineHost.AddInvoke(this, methodName, time, -1f); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { EngineHost.AddInvoke(this, methodName, time, repeatRate); }
        public void CancelInvoke() { EngineHost.invokes.RemoveAll(i => i.owner == this); }
        public void CancelInvoke(string methodName) { EngineHost.invokes.RemoveAll(i => i.owner == this && i.method == methodName); }
    }
}

// Stand-in for the Unity engine: UnityEvent with runtime listeners and persistent calls (the calls a
// bundle names by target and method).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase
    {
        internal List<(Object target, string method, object argument)> persistentCalls = new List<(Object, string, object)>();

        internal UnityEventBase Clone(Dictionary<Object, Object> map)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType());
            copy.persistentCalls = persistentCalls
                .Select(c => (c.target != null && map.TryGetValue(c.target, out Object t) ? t : c.target, c.method, c.argument)).ToList();
            return copy;
        }

        /// <summary>A persistent call passes its fixed argument where it has one, else the event's own.</summary>
        protected void InvokePersistent(object[] dynamicArgs)
        {
            foreach ((Object target, string method, object argument) in persistentCalls.ToList())
            {
                if (target == null) continue;
                // Only public instance methods with the matching parameter count are found here,
                // and when none matches, First throws InvalidOperationException; Unity's own
                // lookup also finds non-public methods.
                MethodInfo info = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                    .First(m => m.Name == method && m.GetParameters().Length == (argument != null ? 1 : dynamicArgs.Length));
                info.Invoke(target, argument != null
                    ? new[] { Convert.ChangeType(argument, info.GetParameters()[0].ParameterType) }
                    : dynamicArgs);
            }
        }
    }

    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> _listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => _listeners.Add(call);
        public void RemoveAllListeners() => _listeners.Clear();

        public void Invoke()
        {
            InvokePersistent(Array.Empty<object>());
            _listeners.ToList().ForEach(l => l());
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => _listeners.Add(call);

        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            _listeners.ToList().ForEach(l => l(arg0));
        }
    }
}

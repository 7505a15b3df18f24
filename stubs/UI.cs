// Stand-in for the Unity engine: the UI components and the persistent calls of a button's onClick.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1;
    }

    public class Button : Behaviour
    {
        public bool interactable = true;
        public UnityEvent onClick = new UnityEvent();
    }
}

namespace UnityEngine.Events
{
    /// <summary>Holds persistent calls as a scene stores them: target component, method name, optional argument.</summary>
    [Serializable]
    public class UnityEvent
    {
        List<PersistentCall> calls = new List<PersistentCall>();

        public void AddPersistentListener(Object target, string method, object argument = null) => calls.Add(new PersistentCall { target = target, method = method, argument = argument });

        public void Invoke()
        {
            foreach (PersistentCall call in calls.ToArray())
                if (call.target) Engine.Call(call.target, call.method, call.argument);
        }
    }

    [Serializable]
    class PersistentCall
    {
        public Object target;
        public string method;
        public object argument;
    }
}

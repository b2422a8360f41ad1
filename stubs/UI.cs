// Stand-in for Unity's UI dropdown and UnityEvent, written from what the scripts in src/ call.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent<T0>
    {
        List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void Invoke(T0 arg0) => listeners.ForEach(call => call(arg0));
    }
}

namespace UnityEngine.UI
{
    public class Dropdown : MonoBehaviour
    {
        public Events.UnityEvent<int> onValueChanged = new Events.UnityEvent<int>();
        int selected;

        // A new value tells the listeners, as the UI control does
        public int value
        {
            get => selected;
            set
            {
                if (value == selected) return;
                selected = value;
                onValueChanged.Invoke(value);
            }
        }
    }
}

/*
 * Shows and hides two lists of objects from one key, either while the key is held or flipping on
 * each press. In toggle mode ToggleState carries the state across frames, and Start applies it
 * once so the lists match it before the first press. In hold mode Update rewrites every object's
 * active flag each frame.
 */
using System.Collections.Generic;
using UnityEngine;


public class HideKey : MonoBehaviour
{
    public bool ToggleMode;
    public bool ToggleState;
    public KeyCode Key = KeyCode.Tab;
    public List<GameObject> ShowWhenPressed = new List<GameObject>();
    public List<GameObject> HideWhenPressed = new List<GameObject>();


    void Start()
    {
        if(ToggleMode)
        {
            foreach(var g in ShowWhenPressed)
            {
                g.SetActive(ToggleState);
            }
            foreach (var g in HideWhenPressed)
            {
                g.SetActive(!ToggleState);
            }
        }
    }

    void Update()
    {
        if (ToggleMode)
        {
            if (Input.GetKeyDown(Key))
            {
                ToggleState = !ToggleState;

                foreach (var g in ShowWhenPressed)
                {
                    g.SetActive(ToggleState);
                }
                foreach (var g in HideWhenPressed)
                {
                    g.SetActive(!ToggleState);
                }
            }
        }
        else
        {
            // While Key is held, ShowWhenPressed objects are active and HideWhenPressed ones
            // inactive; on release both flip back the same frame.
            bool keyState = Input.GetKey(Key);

            foreach (var g in ShowWhenPressed)
            {
                g.SetActive(keyState);
            }
            foreach (var g in HideWhenPressed)
            {
                g.SetActive(!keyState);
            }
        }
    }
}

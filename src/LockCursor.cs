/*
 * A middle mouse click toggles between a locked cursor with the player controller enabled and a
 * free cursor with the controller switched off.
 */
using UnityEngine;
using UnityStandardAssets.Characters.FirstPerson;

public class LockCursor : MonoBehaviour
{
    public MonoBehaviour controller;

    // Use this for initialization
    void Start ()
    {
        // Player movement
        if (controller == null)
        {
            // An assigned controller wins; otherwise ExtendedFlycam is tried before
            // FirstPersonController on this object.
            controller = transform.GetComponent<ExtendedFlycam>();
        }
        if (controller == null)
        {
            controller = transform.GetComponent<FirstPersonController>();
        }
    }
	
	// Update is called once per frame
	void Update ()
    {
		if (Input.GetKeyDown(KeyCode.Mouse2))
        {
            if (Cursor.lockState == CursorLockMode.Locked)
            {
                Cursor.visible = true;
                Cursor.lockState = CursorLockMode.None;
                controller.enabled = false;
            }
            else
            {
                // The cursor is left visible in both states.
                Cursor.visible = true;
                Cursor.lockState = CursorLockMode.Locked;
                controller.enabled = true;
            }
        }
    }
}

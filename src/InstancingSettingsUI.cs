/*
 * Keeps a dropdown in step with the instancingMode of the scene's first CityGridInstancing: Start
 * copies the mode into the dropdown by its enum number, and UpdateInstanceType writes the chosen
 * entry back.
 */
using UnityEngine;
using UnityEngine.UI;

public class InstancingSettingsUI : MonoBehaviour
{
    public Dropdown InstanceType;
    private CityGridInstancing instancing;
    
	// Use this for initialization
	public void Start ()
    {
        instancing = FindObjectOfType<CityGridInstancing>();
        InstanceType.value = (int)instancing.instancingMode;
    }
	
    public void UpdateInstanceType()
    {
        // Entries 0, 1 and 2 map to the three modes; any other index leaves the mode unchanged.
        switch (InstanceType.value)
        {
            case 0:
                instancing.instancingMode = InstancingMode.DISABLED;
                break;
            case 1:
                instancing.instancingMode = InstancingMode.INSTANCED;
                break;
            case 2:
                instancing.instancingMode = InstancingMode.INSTANCED_INDIRECT;
                break;
        }
    }
}

using System.Collections.Generic;
using UnityEngine;
using Vectrosity;

public class ShadowFinder : MonoBehaviour
{
    public Color color;
    public Material mat;
    public Light sun;
    public float width = 20;
    public float rayLength = 1000;

    List<Vector3> linePoints = new List<Vector3>();
    VectorLine myLine;

    // Use this for initialization
    void Start ()
    {
        myLine = new VectorLine("Shadow Finder Rays", linePoints, width, LineType.Discrete);
        myLine.color = color;
        myLine.material = mat;
    }
	
	// Update is called once per frame
	void Update ()
    {
        // Drawn every frame, so points added on click show up from the next frame.
        myLine.Draw3D();

        if (Input.GetKeyDown(KeyCode.Mouse0))
        {
            ShadowCheckRay();
        }
	}

    void ShadowCheckRay()
    {
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        // Moving the origin half a unit along the ray skips colliders within that distance of the
        // camera.
        ray.origin += ray.direction * 0.5f;

        RaycastHit rayHit;
        if(Physics.Raycast(ray, out rayHit))
        {
            Vector3 position = rayHit.point;
            // A directional light's forward points away from the light, so negating it gives the
            // direction toward the sun.
            Vector3 direction = sun.transform.forward * -1; //Sun IS the light source

            // Draw ray from position on surface towards our light source
            linePoints.Add(position);
            linePoints.Add(position + direction * rayLength);
        }
    }
}

using System.IO;
using System;
using UnityEngine;

/// <summary>
/// Attach this to an editor camera object to take the screenshot. The screenshot
/// will be saved in a directory called Screenshots in the same folder to where
/// the .exe is. Size is a multiplier of the screen size so 2 is twice the
/// screen size. The hotkeys are F1 to F4.
/// </summary>
public class Screenshotter : MonoBehaviour
{
    Camera cam;
    public int F1Size = 1;
    public int F2Size = 2;
    public int F3Size = 8;
    public int F4Size = 32;
    public string Path = "Screenshots/";
    public string Name = "screenshotter";
    
    KeyCode shotKey1 = KeyCode.F1;
    KeyCode shotKey2 = KeyCode.F2;
    KeyCode shotKey3 = KeyCode.F3;
    KeyCode shotKey4 = KeyCode.F4;
    
    // Use this for initialization
    void Start()
    {
        cam = GetComponent<Camera>();
    }

    // Update is called once per frame
    void Update()
    {
        if(Input.GetKeyDown(shotKey1))
            ScreenShot(F1Size);
        
        if(Input.GetKeyDown(shotKey2))
            ScreenShot(F2Size);

        if(Input.GetKeyDown(shotKey3))
            ScreenShot(F3Size);
        
        if(Input.GetKeyDown(shotKey4))
            ScreenShot(F4Size);
    }
    
    public void ScreenShot(int ss = 1, string sizeString=null)
    {
        // Path is joined without a separator, so it must end in one; the folder is made when missing.
        // Example name: Screenshots/screenshotter_x2_<ticks>.png.
        string path = Path + Name + "_" + (sizeString ?? ("x"+ss)) + "_" + DateTime.UtcNow.Ticks + ".png";

        Debug.Log(path);
        
        // The multiplier scales the screen resolution, so 1920x1080 at 8 gives 15360x8640.
        Texture2D screenShot = ScreenCapture.CaptureScreenshotAsTexture(ss);
        Directory.CreateDirectory(Path);
        File.WriteAllBytes(path, screenShot.EncodeToPNG());
        // Textures are not freed by garbage collection, so each capture is destroyed here.
        Destroy(screenShot);
    }
}

// Stand-in for Unity's input, screen, camera, physics and application members that the scripts in src/ call.
// The device is SceneHost's: keys pressed in the frame, the mouse position and instancing support are set there.
using System;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode { None, Tab, Escape, Space, F1, F2, F3, F4, Mouse0, Mouse1, Mouse2 }

    public static class Input
    {
        // A key pressed in a frame is down and held for that frame
        public static bool GetKey(KeyCode key) => SceneHost.keys.Contains(key);
        public static bool GetKeyDown(KeyCode key) => SceneHost.keys.Contains(key);
        public static Vector3 mousePosition => SceneHost.mousePosition;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static bool visible = true;
        public static CursorLockMode lockState;
    }

    public static class SystemInfo
    {
        public static bool supportsInstancing => SceneHost.supportsInstancing;
    }

    public static class Screen
    {
        public static int width = 640, height = 480;
    }

    public class Light : Behaviour { }

    public class Camera : Behaviour
    {
        public static Camera main =>
            SceneHost.scene.Where(g => g.activeInHierarchy).Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);

        // A perspective camera with a 60 degree vertical field of view over the whole screen
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float tan = MathF.Tan(MathF.PI / 6);
            Vector3 view = new Vector3((2 * pos.x / Screen.width - 1) * tan * Screen.width / Screen.height, (2 * pos.y / Screen.height - 1) * tan, 1);
            return new Ray(transform.position, transform.TransformDirection(view));
        }
    }

    // The world is one ground plane at y = 0
    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = default;
            float distance = -ray.origin.y / ray.direction.y;
            if (ray.direction.y == 0 || distance < 0) return false;
            hitInfo.point = ray.origin + ray.direction * distance;
            return true;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class Application
    {
        public static string dataPath => Environment.CurrentDirectory + "/Assets";
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class DelayedAttribute : Attribute { }
}

namespace UnityEngine.Rendering { }
namespace UnityEngine.SceneManagement { }
namespace UnityEngine.Experimental.Rendering { }

// Stand-in for the Unity engine (UnityEngine): the legacy Input class; no key is ever down (the device stand-in drives the Input System instead).
namespace UnityEngine
{
    public enum KeyCode { None, Escape, Space, Return, Tab, F1, F2, F3, F4, F5 }
    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => false;
        public static bool GetKey(KeyCode key) => false;
        public static bool GetKeyUp(KeyCode key) => false;
    }
}

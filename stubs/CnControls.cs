// Small replacement for CN Controls (CnControls): the on-screen joystick's axes, read from the engine stand-in's input axes.
namespace CnControls
{
    public static class CnInputManager
    {
        public static float GetAxis(string axisName) => UnityEngine.Input.GetAxis(axisName);
    }
}

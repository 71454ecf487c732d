// Stand-in for SlimDX on this machine: namespaces the code imports but barely uses. SlimDX.Multimedia holds
// UsageId (the HID usage of a DirectInput device); SlimDX.RawInput, SlimDX.XInput and SlimDX.Direct3D9 only
// have to exist, so each holds one internal type.
namespace SlimDX.Multimedia
{
    /// <summary>HID usages of the generic desktop page.</summary>
    public enum UsageId
    {
        Undefined = 0,
        Pointer = 1,
        Mouse = 2,
        Joystick = 4,
        Gamepad = 5,
        Keyboard = 6,
        Keypad = 7,
        MultiAxisController = 8,
        SystemControl = 0x80,
    }
}

namespace SlimDX.RawInput
{
    internal static class RawInputNamespace
    {
    }
}

namespace SlimDX.XInput
{
    internal static class XInputNamespace
    {
    }
}

namespace SlimDX.Direct3D9
{
    internal static class Direct3D9Namespace
    {
    }
}

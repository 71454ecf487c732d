// Stand-in for SlimDX on this machine (namespace SlimDX.DirectInput): game controllers are virtual devices.
// Nothing is attached unless a caller plugs one in with DirectInput.AttachVirtualDevice (and unplugs it with
// DetachVirtualDevice). GetDevices lists the attached ones; a Joystick opened on one reads the state set on
// it. Once its device is unplugged, Acquire and GetCurrentState throw SlimDXException, like a real unplugged
// controller.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SlimDX.Multimedia;

namespace SlimDX.DirectInput
{
    public enum DeviceClass
    {
        GameController = 4,
    }

    [Flags]
    public enum DeviceEnumerationFlags
    {
        AttachedOnly = 1,
    }

    /// <summary>
    /// A game controller plugged in by a caller. Its description (names, usage, path, counts) and its state
    /// (buttons, axes, point-of-view hats, sliders) can be set at any time; joysticks read the state when
    /// polled.
    /// </summary>
    public class VirtualDevice
    {
        private readonly object sync = new object();
        private int x, y, z, rotationX, rotationY, rotationZ;

        internal VirtualDevice(Guid instanceGuid, Guid productGuid, string name, int joystickId)
        {
            InstanceGuid = instanceGuid;
            ProductGuid = productGuid;
            Name = name ?? string.Empty;
            ProductName = Name;
            UsageId = UsageId.Joystick;
            InterfacePath = "\\\\?\\hid#virtual#" + instanceGuid.ToString("B");
            JoystickId = joystickId;
            ButtonCount = 12;
            AxesCount = 2;
            PovCount = 1;
            Buttons = new bool[128];
            PointOfViewControllers = new[] { -1, -1, -1, -1 };
            Sliders = new int[2];
        }

        public Guid InstanceGuid { get; private set; }
        public Guid ProductGuid { get; private set; }
        /// <summary>The instance name.</summary>
        public string Name { get; private set; }
        public string ProductName { get; set; }
        /// <summary>Joystick by default; ControllerManager skips Undefined, Pointer and SystemControl.</summary>
        public UsageId UsageId { get; set; }
        /// <summary>An XInput pad has "ig_00".."ig_03" in it.</summary>
        public string InterfacePath { get; set; }
        /// <summary>By default the number of devices attached before it.</summary>
        public int JoystickId { get; set; }
        public int ButtonCount { get; set; }
        public int AxesCount { get; set; }
        public int PovCount { get; set; }

        /// <summary>False once detached (or replaced by a device attached with the same instance guid).</summary>
        public bool IsAttached { get; internal set; }

        /// <summary>128 buttons, true while pressed.</summary>
        public bool[] Buttons { get; private set; }
        /// <summary>4 hats in hundredths of a degree clockwise from north (0, 9000, 18000, 27000...), -1 centred.</summary>
        public int[] PointOfViewControllers { get; private set; }
        /// <summary>2 sliders.</summary>
        public int[] Sliders { get; private set; }

        public int X { get { lock (sync) return x; } set { lock (sync) x = value; } }
        public int Y { get { lock (sync) return y; } set { lock (sync) y = value; } }
        public int Z { get { lock (sync) return z; } set { lock (sync) z = value; } }
        public int RotationX { get { lock (sync) return rotationX; } set { lock (sync) rotationX = value; } }
        public int RotationY { get { lock (sync) return rotationY; } set { lock (sync) rotationY = value; } }
        public int RotationZ { get { lock (sync) return rotationZ; } set { lock (sync) rotationZ = value; } }

        internal DeviceInstance Describe()
        {
            return new DeviceInstance(InstanceGuid, Name, ProductGuid, ProductName, UsageId);
        }

        internal void CopyStateTo(JoystickState state)
        {
            lock (sync)
            {
                state.Fill(x, y, z, rotationX, rotationY, rotationZ, Buttons, PointOfViewControllers, Sliders);
            }
        }
    }

    /// <summary>Entry point of the stand-in: lists attached virtual devices.</summary>
    public class DirectInput : ComObject
    {
        private static readonly object attachLock = new object();
        private static readonly List<VirtualDevice> attached = new List<VirtualDevice>();

        public DirectInput()
        {
        }

        /// <summary>
        /// Plugs in a virtual game controller and returns it, so its state can be set. A device already
        /// attached with the same instance guid is unplugged first.
        /// </summary>
        public static VirtualDevice AttachVirtualDevice(Guid instanceGuid, Guid productGuid, string name)
        {
            lock (attachLock)
            {
                DetachVirtualDevice(instanceGuid);
                VirtualDevice device = new VirtualDevice(instanceGuid, productGuid, name, attached.Count);
                device.IsAttached = true;
                attached.Add(device);
                return device;
            }
        }

        /// <summary>Unplugs the virtual device with that instance guid; false when none is attached.</summary>
        public static bool DetachVirtualDevice(Guid instanceGuid)
        {
            lock (attachLock)
            {
                VirtualDevice device = Find(instanceGuid);
                if (device == null)
                    return false;

                device.IsAttached = false;
                attached.Remove(device);
                return true;
            }
        }

        /// <summary>The attached devices in the order they were plugged in.</summary>
        public DeviceInstance[] GetDevices(DeviceClass deviceClass, DeviceEnumerationFlags enumerationFlags)
        {
            ThrowIfDisposed();
            lock (attachLock)
            {
                return attached.ConvertAll(device => device.Describe()).ToArray();
            }
        }

        internal static VirtualDevice Find(Guid instanceGuid)
        {
            lock (attachLock)
            {
                return attached.Find(device => device.InstanceGuid == instanceGuid);
            }
        }
    }

    /// <summary>What GetDevices reports about one device.</summary>
    public class DeviceInstance
    {
        internal DeviceInstance(Guid instanceGuid, string instanceName, Guid productGuid, string productName, UsageId usageId)
        {
            InstanceGuid = instanceGuid;
            InstanceName = instanceName;
            ProductGuid = productGuid;
            ProductName = productName;
            UsageId = usageId;
        }

        public Guid InstanceGuid { get; private set; }
        public string InstanceName { get; private set; }
        public Guid ProductGuid { get; private set; }
        public string ProductName { get; private set; }
        public UsageId UsageId { get; private set; }
    }

    public class DeviceProperties
    {
        private readonly VirtualDevice device;

        internal DeviceProperties(VirtualDevice device)
        {
            this.device = device;
        }

        /// <summary>Kept; the stand-in has no buffered data.</summary>
        public int BufferSize { get; set; }

        public string InterfacePath
        {
            get { return device.InterfacePath; }
        }

        public int JoystickId
        {
            get { return device.JoystickId; }
        }
    }

    /// <summary>How many buttons, axes and point-of-view hats a device has.</summary>
    public class Capabilities
    {
        internal Capabilities(VirtualDevice device)
        {
            ButtonCount = device.ButtonCount;
            AxesCount = device.AxesCount;
            PovCount = device.PovCount;
        }

        public int ButtonCount { get; private set; }
        public int AxesCount { get; private set; }
        public int PovCount { get; private set; }
    }

    /// <summary>One button, axis or hat of a device.</summary>
    public struct DeviceObjectInstance
    {
        private readonly string name;
        private readonly int reportId;

        internal DeviceObjectInstance(string name, int reportId)
        {
            this.name = name;
            this.reportId = reportId;
        }

        public string Name
        {
            get { return name; }
        }

        public int ReportId
        {
            get { return reportId; }
        }
    }

    /// <summary>A device opened on an attached virtual device (by instance guid).</summary>
    public abstract class Device : ComObject
    {
        private static readonly string[] axisNames = { "X Axis", "Y Axis", "Z Axis", "X Rotation", "Y Rotation", "Z Rotation", "Slider", "Slider" };

        /// <summary>Throws SlimDXException (DIERR_DEVICENOTREG) when no device with that guid is attached.</summary>
        internal Device(DirectInput directInput, Guid instanceGuid)
        {
            if (directInput == null)
                throw new ArgumentNullException("directInput");
            directInput.ThrowIfDisposed();

            Source = DirectInput.Find(instanceGuid) ?? throw new SlimDXException(Result.DeviceNotRegistered);
            Properties = new DeviceProperties(Source);
            Information = Source.Describe();
            Capabilities = new Capabilities(Source);
        }

        internal VirtualDevice Source { get; private set; }

        public DeviceProperties Properties { get; private set; }

        public DeviceInstance Information { get; private set; }

        public Capabilities Capabilities { get; private set; }

        /// <summary>Succeeds while the device is attached; otherwise throws SlimDXException (DIERR_UNPLUGGED).</summary>
        public Result Acquire()
        {
            ThrowIfDisposed();
            if (!Source.IsAttached)
                throw new SlimDXException(Result.Unplugged);

            return Result.Success;
        }

        /// <summary>The device's axes, then buttons, then hats, as its Capabilities count them.</summary>
        public IList<DeviceObjectInstance> GetObjects()
        {
            ThrowIfDisposed();
            List<DeviceObjectInstance> objects = new List<DeviceObjectInstance>();
            for (int i = 0; i < Capabilities.AxesCount; i++)
                objects.Add(new DeviceObjectInstance(i < axisNames.Length ? axisNames[i] : "Axis " + i, 0));
            for (int i = 0; i < Capabilities.ButtonCount; i++)
                objects.Add(new DeviceObjectInstance("Button " + i, 0));
            for (int i = 0; i < Capabilities.PovCount; i++)
                objects.Add(new DeviceObjectInstance("Hat Switch " + i, 0));
            return new ReadOnlyCollection<DeviceObjectInstance>(objects);
        }
    }

    public class Joystick : Device
    {
        public Joystick(DirectInput directInput, Guid instanceGuid)
            : base(directInput, instanceGuid)
        {
        }

        /// <summary>The device's state now; throws SlimDXException (DIERR_INPUTLOST) once it is unplugged.</summary>
        public JoystickState GetCurrentState()
        {
            JoystickState state = new JoystickState();
            GetCurrentState(ref state);
            return state;
        }

        /// <summary>Fills the given state (a new one when null); throws like GetCurrentState().</summary>
        public Result GetCurrentState(ref JoystickState data)
        {
            ThrowIfDisposed();
            if (!Source.IsAttached)
                throw new SlimDXException(Result.InputLost);

            if (data == null)
                data = new JoystickState();
            Source.CopyStateTo(data);
            return Result.Success;
        }
    }

    /// <summary>A snapshot of a joystick. The Get... methods return copies.</summary>
    public class JoystickState
    {
        private bool[] buttons = new bool[128];
        private int[] pointOfViewControllers = { -1, -1, -1, -1 };
        private int[] sliders = new int[2];
        private readonly int[] accelerationSliders = new int[2];
        private readonly int[] forceSliders = new int[2];
        private readonly int[] velocitySliders = new int[2];

        public JoystickState()
        {
        }

        public int X { get; private set; }
        public int Y { get; private set; }
        public int Z { get; private set; }
        public int RotationX { get; private set; }
        public int RotationY { get; private set; }
        public int RotationZ { get; private set; }

        /// <summary>128 buttons, true while pressed.</summary>
        public bool[] GetButtons()
        {
            return (bool[])buttons.Clone();
        }

        /// <summary>4 hats, hundredths of a degree, -1 when centred.</summary>
        public int[] GetPointOfViewControllers()
        {
            return (int[])pointOfViewControllers.Clone();
        }

        public int[] GetSliders()
        {
            return (int[])sliders.Clone();
        }

        /// <summary>Always 2 zeros.</summary>
        public int[] GetAccelerationSliders()
        {
            return (int[])accelerationSliders.Clone();
        }

        /// <summary>Always 2 zeros.</summary>
        public int[] GetForceSliders()
        {
            return (int[])forceSliders.Clone();
        }

        /// <summary>Always 2 zeros.</summary>
        public int[] GetVelocitySliders()
        {
            return (int[])velocitySliders.Clone();
        }

        internal void Fill(int x, int y, int z, int rotationX, int rotationY, int rotationZ,
                           bool[] buttons, int[] pointOfViewControllers, int[] sliders)
        {
            X = x;
            Y = y;
            Z = z;
            RotationX = rotationX;
            RotationY = rotationY;
            RotationZ = rotationZ;
            this.buttons = (bool[])buttons.Clone();
            this.pointOfViewControllers = (int[])pointOfViewControllers.Clone();
            this.sliders = (int[])sliders.Clone();
        }
    }
}

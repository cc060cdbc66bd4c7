// Stand-in for Franson BlueTools 2.0: the stack manager and its network (the local radio), which
// discovers the devices the setting lists (see StandInDevices.cs).
using System;
using System.Collections.Generic;

namespace Franson.BlueTools
{
    public class Manager : IDisposable
    {
        private static Manager s_manager;
        private readonly Network[] m_networks = new Network[] { new Network() };

        private Manager()
        {
        }

        public static Manager GetManager()
        {
            if (s_manager == null)
            {
                s_manager = new Manager();
            }
            return s_manager;
        }

        public Network[] Networks
        {
            get { return m_networks; }
        }

        public void Dispose()
        {
            s_manager = null;
        }
    }

    public class Network
    {
        internal Network()
        {
        }

        /// <summary>
        /// Returns the devices in range, one per setting entry.
        /// </summary>
        public Device[] DiscoverDevices()
        {
            List<Device> devices = new List<Device>();
            foreach (StandInDevice d in StandInDevices.Load())
            {
                devices.Add(new RemoteDevice(d));
            }
            return devices.ToArray();
        }
    }

    public abstract class Device
    {
        public abstract string Name { get; }

        public abstract Address Address { get; }
    }

    public class Address
    {
        private readonly long m_value;

        internal Address(long value)
        {
            m_value = value;
        }

        public override string ToString()
        {
            return m_value.ToString("X12");
        }
    }

    public class RemoteDevice : Device
    {
        private readonly StandInDevice m_device;

        internal RemoteDevice(StandInDevice device)
        {
            m_device = device;
        }

        public override string Name
        {
            get { return m_device.Name; }
        }

        public override Address Address
        {
            get { return new Address(m_device.Address); }
        }

        /// <summary>
        /// Every stand-in device offers one service, the serial port profile.
        /// </summary>
        public Service[] DiscoverServices(ServiceType type)
        {
            if (type != ServiceType.SerialPort)
            {
                return new Service[0];
            }
            return new Service[] { new RemoteService(this, m_device.Port) };
        }
    }

    public enum ServiceType
    {
        SerialPort
    }

    public abstract class Service
    {
        public abstract string Name { get; }
    }

    /// <summary>
    /// A service of a remote device. Its Stream opens the link on first use.
    /// </summary>
    public class RemoteService : Service
    {
        private readonly RemoteDevice m_device;
        private readonly int m_port;
        private ServiceStream m_stream;

        internal RemoteService(RemoteDevice device, int port)
        {
            m_device = device;
            m_port = port;
        }

        public override string Name
        {
            get { return "Serial Port"; }
        }

        public RemoteDevice Device
        {
            get { return m_device; }
        }

        /// <summary>
        /// Connects to the device and returns the stream; a closed stream is replaced by a new link.
        /// </summary>
        public ServiceStream Stream
        {
            get
            {
                if (m_stream == null || m_stream.IsClosed)
                {
                    m_stream = new ServiceStream(m_port);
                }
                return m_stream;
            }
        }
    }
}

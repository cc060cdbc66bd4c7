// Stand-in for the communication DTM of an FDT frame (a HART modem / FF H1 interface DTM): it takes
// the device DTM's connect, disconnect and transaction requests (FDT communication XML) and answers
// them, on its own thread as a frame does, from a simulated device.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Jigfdt.Fdt100;

namespace FdtFrameStandIn
{
    /// <summary>
    /// Communication DTM (IFdtCommunication) for HART and FF, answering from a
    /// <see cref="SimulatedHartDevice"/> or a <see cref="SimulatedFFDevice"/>.
    /// </summary>
    public class CommunicationDtm : IFdtCommunication
    {
        private readonly object _Lock = new object();
        private readonly Dictionary<string, IFdtCommunicationEvents> _Connections = new Dictionary<string, IFdtCommunicationEvents>();
        private readonly List<Thread> _Threads = new List<Thread>();

        private const string FFBusCategory = "036D1691-387B-11D4-86E1-00E0987270B9";

        public CommunicationDtm(SimulatedHartDevice device)
        {
            Device = device;
        }

        public CommunicationDtm(SimulatedFFDevice device)
        {
            FFDevice = device;
        }

        public SimulatedHartDevice Device { get; private set; }

        public SimulatedFFDevice FFDevice { get; private set; }

        /// <summary>When false the connect is answered with a communication error.</summary>
        public bool DeviceConnected { get; set; } = true;

        /// <summary>Transaction requests received, as XML.</summary>
        public List<string> Transactions { get; } = new List<string>();

        public bool ConnectRequest(IFdtCommunicationEvents callback, string invokeId, string protocolId, string fdtXml)
        {
            if (callback == null)
            {
                return false;
            }
            XDocument request = XDocument.Parse(fdtXml);
            XElement root = request.Root;
            XNamespace ns = root.GetDefaultNamespace();
            XNamespace fdt = root.GetNamespaceOfPrefix("fdt") ?? XNamespace.None;
            XElement connect = root.DescendantsAndSelf().FirstOrDefault(e => e.Name.LocalName == "ConnectRequest");
            string tag = connect == null ? string.Empty : (string)connect.Attributes().FirstOrDefault(a => a.Name.LocalName == "tag") ?? string.Empty;
            XElement shortAddressElement = root.Descendants().FirstOrDefault(e => e.Name.LocalName == "ShortAddress");
            int shortAddress = shortAddressElement == null ? 0 : int.Parse((string)shortAddressElement.Attribute("shortAddress") ?? "0");

            XElement answer;
            if (string.Equals(protocolId, FFBusCategory, StringComparison.OrdinalIgnoreCase))
            {
                answer = ConnectFF(root, tag, callback);
            }
            else if (Device == null || !DeviceConnected || shortAddress != Device.PollingAddress)
            {
                answer = new XElement(ns + "ConnectResponse", new XAttribute("tag", tag),
                    new XElement(fdt + "CommunicationError", new XAttribute("communicationError", "connectionFault"),
                        new XAttribute("tag", tag), new XAttribute("descriptor", "No device at address " + shortAddress)));
            }
            else
            {
                string reference = Guid.NewGuid().ToString();
                lock (_Lock)
                {
                    _Connections[reference] = callback;
                }
                answer = new XElement(ns + "ConnectResponse",
                    new XAttribute("communicationReference", reference), new XAttribute("tag", tag),
                    new XAttribute("ShortAddress", shortAddress), new XAttribute("LongAddress", "true"),
                    new XAttribute("preambleCount", Device.Preambles), new XAttribute("primaryMaster", "true"),
                    new XElement(ns + "LongAddress",
                        new XAttribute("manufacturerId", Device.ManufacturerId), new XAttribute("deviceTypeId", Device.DeviceType),
                        new XAttribute("address1", Device.DeviceId[0]), new XAttribute("address2", Device.DeviceId[1]),
                        new XAttribute("address3", Device.DeviceId[2])));
            }
            string responseXml = Wrap(root, answer);
            Answer(() => callback.OnConnectResponse(invokeId, responseXml));
            return true;
        }

        /// <summary>FF connect: the H1 device is reached; the reference is an fftypes attribute.</summary>
        private XElement ConnectFF(XElement root, string tag, IFdtCommunicationEvents callback)
        {
            XNamespace ns = root.GetDefaultNamespace();
            XNamespace fdt = root.GetNamespaceOfPrefix("fdt") ?? XNamespace.None;
            XNamespace fftypes = root.GetNamespaceOfPrefix("fftypes") ?? XNamespace.None;
            if (FFDevice == null || !DeviceConnected)
            {
                return new XElement(ns + "ConnectResponse",
                    new XElement(fdt + "CommunicationError", new XAttribute("communicationError", "connectionFault"),
                        new XAttribute("tag", tag), new XAttribute("descriptor", "No H1 device")));
            }
            string reference = Guid.NewGuid().ToString();
            lock (_Lock)
            {
                _Connections[reference] = callback;
            }
            return new XElement(ns + "ConnectResponse", new XAttribute(fftypes + "communicationReference", reference));
        }

        public bool DisconnectRequest(string communicationReference, string fdtXml)
        {
            XDocument request = XDocument.Parse(fdtXml);
            XElement root = request.Root;
            XElement disconnect = root.DescendantsAndSelf().FirstOrDefault(e => e.Name.LocalName == "DisconnectRequest");
            XAttribute referenceAttribute = disconnect == null ? null : disconnect.Attributes().FirstOrDefault(a => a.Name.LocalName == "communicationReference");
            string reference = string.IsNullOrEmpty((string)referenceAttribute) ? communicationReference : (string)referenceAttribute;
            IFdtCommunicationEvents callback;
            lock (_Lock)
            {
                if (!_Connections.TryGetValue(reference, out callback))
                {
                    return false;
                }
                _Connections.Remove(reference);
            }
            string responseXml = Wrap(root, new XElement(root.GetDefaultNamespace() + "DisconnectResponse",
                new XAttribute(referenceAttribute == null ? XName.Get("communicationReference") : referenceAttribute.Name, reference)));
            Answer(() => callback.OnDisconnectResponse(communicationReference, responseXml));
            return true;
        }

        /// <summary>
        /// Takes a HART DataExchangeRequest (command number and data bytes as hex) and answers with
        /// a DataExchangeResponse carrying the device's command response code and data.
        /// </summary>
        public bool TransactionRequest(string invokeId, string fdtXml)
        {
            XDocument request = XDocument.Parse(fdtXml);
            XElement root = request.Root;
            XNamespace ns = root.GetDefaultNamespace();
            XNamespace fdt = root.GetNamespaceOfPrefix("fdt") ?? XNamespace.None;
            XElement exchange = root.DescendantsAndSelf().FirstOrDefault(e => e.Name.LocalName == "DataExchangeRequest");
            if (exchange == null)
            {
                return FFTransaction(invokeId, fdtXml, root);
            }
            string reference = (string)exchange.Attribute("communicationReference");
            IFdtCommunicationEvents callback;
            lock (_Lock)
            {
                Transactions.Add(fdtXml);
                if (reference == null || !_Connections.TryGetValue(reference, out callback))
                {
                    return false;
                }
            }
            int command = int.Parse((string)exchange.Attribute("commandNumber"));
            XElement data = exchange.Descendants().FirstOrDefault(e => e.Name.LocalName == "CommunicationData");
            byte[] requestData = FromHex(data == null ? string.Empty : (string)data.Attribute("byteArray"));

            byte responseCode;
            byte[] responseData = Device.Execute(command, requestData, out responseCode);
            XElement answer = new XElement(ns + "DataExchangeResponse",
                new XAttribute("commandNumber", command), new XAttribute("communicationReference", reference),
                // A Status holds the command response; a CommunicationStatus only on a
                // communication error, which this device never has.
                new XElement(ns + "Status", new XAttribute("deviceStatus", Device.DeviceStatus),
                    new XElement(ns + "CommandResponse", new XAttribute("value", responseCode))),
                new XElement(fdt + "CommunicationData", new XAttribute("byteArray", ToHex(responseData))));
            string responseXml = Wrap(root, answer);
            Answer(() => callback.OnTransactionResponse(invokeId, responseXml));
            return true;
        }

        /// <summary>
        /// FF FMS read or write of an object dictionary entry (index, subindex, data as hex); the
        /// answer is an FMS read/write response, or an FMS service error.
        /// </summary>
        private bool FFTransaction(string invokeId, string fdtXml, XElement root)
        {
            XElement request = root.Descendants().FirstOrDefault(e => e.Name.LocalName == "FmsReadRequest" || e.Name.LocalName == "FmsWriteRequest"
                || e.Name.LocalName == "SmIdentifyRequest" || e.Name.LocalName == "FmsInitiateRequest");
            if (request == null || FFDevice == null)
            {
                return false;
            }
            XNamespace fdt = root.GetNamespaceOfPrefix("fdt") ?? XNamespace.None;
            XNamespace fms = root.GetNamespaceOfPrefix("fms") ?? XNamespace.None;
            XNamespace fftypes = root.GetNamespaceOfPrefix("fftypes") ?? XNamespace.None;
            string reference = (string)request.Attributes().FirstOrDefault(a => a.Name.LocalName == "communicationReference");
            IFdtCommunicationEvents callback;
            lock (_Lock)
            {
                Transactions.Add(fdtXml);
                if (reference == null || !_Connections.TryGetValue(reference, out callback))
                {
                    return false;
                }
            }
            // The two steps after the FF connect: SM Identify answers the device's tag and device ID,
            // FMS Initiate opens the session and answers its communication reference.
            if (request.Name.LocalName == "SmIdentifyRequest" || request.Name.LocalName == "FmsInitiateRequest")
            {
                XNamespace ns = root.GetDefaultNamespace();
                XElement session = request.Name.LocalName == "SmIdentifyRequest"
                    ? new XElement(ns + "SmIdentifyResponse", new XAttribute(fftypes + "communicationReference", reference),
                        new XElement(ns + "SmIdentifyResponseEntry", new XAttribute(fdt + "tag", FFDevice.Tag),
                            new XAttribute(fftypes + "devID", FFDevice.DeviceId)))
                    : new XElement(fms + "FmsInitiateResponse", new XAttribute(fftypes + "communicationReference", reference));
                string sessionXml = Wrap(root, session);
                Answer(() => callback.OnTransactionResponse(invokeId, sessionXml));
                return true;
            }
            XElement indexElement = request.Descendants().First(e => e.Name.LocalName == "Index");
            int index = int.Parse((string)indexElement.Attributes().First(a => a.Name.LocalName == "index"));
            XElement subIndexElement = request.Descendants().FirstOrDefault(e => e.Name.LocalName == "SubIndex");
            int subIndex = subIndexElement == null ? 0 : int.Parse((string)subIndexElement.Attribute("subIndex"));

            XElement answer;
            if (request.Name.LocalName == "FmsWriteRequest")
            {
                XElement data = request.Descendants().FirstOrDefault(e => e.Name.LocalName == "CommunicationData");
                FFDevice.Write(index, subIndex, FromHex(data == null ? string.Empty : (string)data.Attribute("byteArray")));
                answer = new XElement(fms + "FmsWriteResponse", new XAttribute(fftypes + "communicationReference", reference));
            }
            else
            {
                byte[] value;
                if (FFDevice.Read(index, subIndex, out value))
                {
                    answer = new XElement(fms + "FmsReadResponse", new XAttribute(fftypes + "communicationReference", reference),
                        new XElement(fdt + "CommunicationData", new XAttribute("byteArray", ToHex(value))));
                }
                else
                {
                    answer = new XElement(fms + "FmsServiceError",
                        new XElement(fms + "CommonErrorType",
                            new XElement(fms + "ErrorInfo", new XAttribute("errorClass", SimulatedFFDevice.AccessErrorClass),
                                new XAttribute("errorCode", SimulatedFFDevice.ObjectNonExistent))));
                }
            }
            string responseXml = Wrap(root, answer);
            Answer(() => callback.OnTransactionResponse(invokeId, responseXml));
            return true;
        }

        /// <summary>Aborts every open connection, as when the modem is unplugged.</summary>
        public void Abort()
        {
            List<KeyValuePair<string, IFdtCommunicationEvents>> connections;
            lock (_Lock)
            {
                connections = _Connections.ToList();
                _Connections.Clear();
            }
            foreach (var connection in connections)
            {
                connection.Value.OnAbort(connection.Key);
            }
        }

        /// <summary>Waits for the answers still on their way.</summary>
        public void WaitIdle(int timeoutMs)
        {
            List<Thread> threads;
            lock (_Lock)
            {
                threads = _Threads.ToList();
            }
            foreach (Thread thread in threads)
            {
                thread.Join(timeoutMs);
            }
        }

        private void Answer(Action answer)
        {
            Thread thread = new Thread(() => answer()) { IsBackground = true, Name = "CommunicationDtm answer" };
            lock (_Lock)
            {
                _Threads.RemoveAll(t => !t.IsAlive);
                _Threads.Add(thread);
            }
            thread.Start();
        }

        /// <summary>Puts the answer in an FDT root with the request's namespace declarations.</summary>
        private static string Wrap(XElement requestRoot, XElement answer)
        {
            XElement root = new XElement(requestRoot.Name, requestRoot.Attributes().Where(a => a.IsNamespaceDeclaration), answer);
            return root.ToString(SaveOptions.DisableFormatting);
        }

        private static byte[] FromHex(string hex)
        {
            if (string.IsNullOrEmpty(hex))
            {
                return new byte[0];
            }
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return bytes;
        }

        private static string ToHex(byte[] bytes)
        {
            return BitConverter.ToString(bytes ?? new byte[0]).Replace("-", string.Empty);
        }
    }
}

using System.Linq;
using NationalInstruments.FieldBus;
using NationalInstruments.FieldBus.ElementHandler;
using NationalInstruments.FieldBus.ExceptionHandler;
using NationalInstruments.FieldBus.ParameterHandler;
using Xunit;

namespace NationalInstruments.FieldBus.Tests
{
    /// <summary>
    /// The NI-FBUS object model over the nifb stand-in (stubs/nifb): one link, one device, one
    /// VFD with resource, transducer and AI blocks.
    /// </summary>
    public class ObjectModelTests
    {
        /// <summary>
        /// Opens each level before taking its first child: session, link 0, device 0, VFD 0. The
        /// caller owns the returned session and must close it.
        /// </summary>
        private static Vfd OpenVfd(out Session session)
        {
            session = new Session();
            session.Open();
            Link link = (Link)session.Links[0];
            link.Open();
            Device device = (Device)link.Devices[0];
            device.Open();
            Vfd vfd = (Vfd)device.Vfds[0];
            vfd.Open();
            return vfd;
        }

        [Fact]
        public void OpensTheTreeAndReadsAndWritesAParameter()
        {
            Vfd vfd = OpenVfd(out Session session);
            try
            {
                Assert.Equal(20, ((Device)((Link)session.Links[0]).Devices[0]).NodeAddress);
                Block tb = vfd.Blocks.Cast<Block>().Single(b => b.Type == BlockType.TransducerBlock);
                Assert.Equal(1200, tb.StartIndex);

                SimpleVarParameter sp = (SimpleVarParameter)tb.ReadParameterByName("FINAL_VALUE_SP");
                Assert.Equal(10.0f, (float)sp.Element.Value);
                sp.Element.Value = 42.5f;
                sp.Write();

                // Reading by index through the VFD gives a fresh descriptor. Getting 42.5 back
                // shows the write reached the device, not only the local element.
                SimpleVarParameter again = (SimpleVarParameter)vfd.ReadParameterByIndex(1211);
                Assert.Equal(42.5f, (float)again.Element.Value);

                RecordParameter pv = (RecordParameter)tb.ReadParameterByName("PRIMARY_VALUE");
                // PRIMARY_VALUE is a record: element 0 is a byte and element 1 a float.
                Assert.Equal((byte)0x80, pv.Elements[0].Value);
                Assert.Equal(50.0f, (float)pv.Elements[1].Value);
            }
            finally
            {
                session.Close();
            }
        }

        [Fact]
        public void ReservedArrayAnswersAModbusRequestOnTheNextRead()
        {
            Vfd vfd = OpenVfd(out Session session);
            try
            {
                // Each element is one unsigned byte, so the array carries one raw frame per write
                // or read.
                ArrayParameter reserved = (ArrayParameter)vfd.ReadParameterByIndex(0x0510);
                Assert.Equal(ElementType.FF_UNSIGNED8, reserved.Elements[0].Type);
                Assert.EndsWith(".1", reserved.Elements[0].Name);

                // write holding register 5 = 0x1234 (fc 6), then read it back (fc 3)
                Send(reserved, new byte[] { 1, 6, 0, 5, 0x12, 0x34 });
                // Every Send writes and then reads, so after it the elements hold the reply to
                // that request.
                Send(reserved, new byte[] { 1, 3, 0, 5, 0, 1 });
                // Reply: address 1, function 3, byte count 2, then the register value 0x1234.
                Assert.Equal(new byte[] { 1, 3, 2, 0x12, 0x34 }, Reply(reserved, 5));

                // unknown function: exception reply 01
                Send(reserved, new byte[] { 1, 0x2B, 0, 0, 0, 0 });
                // An exception reply sets the high bit of the function code (0x2B | 0x80 = 0xAB),
                // followed by exception code 1.
                Assert.Equal(new byte[] { 1, 0xAB, 1 }, Reply(reserved, 3));
            }
            finally
            {
                session.Close();
            }
        }

        [Fact]
        public void DriverErrorsBecomeExceptions()
        {
            Vfd vfd = OpenVfd(out Session session);
            try
            {
                Block tb = vfd.Blocks.Cast<Block>().Single(b => b.Type == BlockType.TransducerBlock);
                Assert.Throws<FBNotFoundException>(() => tb.ReadParameterByName("NO_SUCH_PARAM"));

                SimpleVarParameter stRev = (SimpleVarParameter)tb.ReadParameterByName("ST_REV");
                Assert.Equal(7, stRev.Element.Value);
                Assert.Throws<FBDataNeverWritableException>(() => stRev.Write());
                // The setter itself throws for 70000, before any Write is attempted.
                Assert.Throws<FBBadArgumentException>(() => stRev.Element.Value = 70000);
            }
            finally
            {
                session.Close();
            }
        }

        [Fact]
        public void CodecDecodesAndEncodesTheSimpleTypes()
        {
            Vfd vfd = OpenVfd(out Session session);
            try
            {
                Block rb = vfd.Blocks.Cast<Block>().Single(b => b.Type == BlockType.ResouceBlock);

                SimpleVarParameter date = (SimpleVarParameter)rb.ReadParameterByName("FAULT_TIME");
                FBDate fault = (FBDate)date.Element.Value;
                Assert.Equal(new object[] { (byte)126, (byte)12, (byte)13, Day.Sunday, (byte)14, (byte)30, 15250 },
                             new object[] { fault.Year, fault.Month, fault.DayOfMonth, fault.DayOfWeek, fault.Hour, fault.Minute, fault.Millisecond });

                SimpleVarParameter offset = (SimpleVarParameter)rb.ReadParameterByName("TEMP_OFFSET");
                Assert.Equal((short)-300, offset.Element.Value);
                SimpleVarParameter text = (SimpleVarParameter)rb.ReadParameterByName("DEV_STRING");
                // The string comes back padded with spaces to 8 characters.
                Assert.Equal("VA-FF   ", text.Element.Value);

                // encode: write new values and read them back through a fresh descriptor
                fault.Month = 2;
                fault.DayOfMonth = 28;
                fault.Summertime = true;
                // This only works if FBDate is a class: the field changes reach date.Write because
                // fault is the same object as Element.Value.
                date.Write();
                offset.Element.Value = (short)1234;
                offset.Write();
                text.Element.Value = "VALVE";
                text.Write();

                // A second session, opened while the first is still open, reads through new
                // descriptors, so the values must come from the device.
                Vfd again = OpenVfd(out Session second);
                Block rb2 = again.Blocks.Cast<Block>().Single(b => b.Type == BlockType.ResouceBlock);
                FBDate read = (FBDate)((SimpleVarParameter)rb2.ReadParameterByName("FAULT_TIME")).Element.Value;
                // DayOfWeek stays Sunday and Year stays 126 after the month and day change, so the
                // encoder writes the fields as given without recomputing them.
                Assert.Equal(new object[] { (byte)2, (byte)28, true, Day.Sunday, (byte)126 },
                             new object[] { read.Month, read.DayOfMonth, read.Summertime, read.DayOfWeek, read.Year });
                Assert.Equal((short)1234, ((SimpleVarParameter)rb2.ReadParameterByName("TEMP_OFFSET")).Element.Value);
                // "VALVE" is written as 5 characters and read back as 5 characters plus 3 pad
                // spaces.
                Assert.Equal("VALVE   ", ((SimpleVarParameter)rb2.ReadParameterByName("DEV_STRING")).Element.Value);
                second.Close();
            }
            finally
            {
                session.Close();
            }
        }

        [Fact]
        public void CommunicationsManagerShutdownRefusesSessionsUntilStartup()
        {
            NifbApplication application = new NifbApplication();
            Session open = new Session();
            open.Open();

            // Shutdown still succeeds while a session is open and reports E_SHUTDOWN_FORCE. After
            // it, opening a new session fails until startup.
            Assert.Equal(ErrorCode.E_SHUTDOWN_FORCE, application.nifShutdownCM(0));
            Assert.Throws<FBServerNotRespondingException>(() => new Session().Open());

            Assert.Equal(ErrorCode.E_OK, application.nifStartupCM(0, 0));
            Vfd vfd = OpenVfd(out Session session);
            try
            {
                string domain = System.IO.Path.GetTempFileName();
                vfd.DownloadDomain(1, domain);
                System.IO.File.Delete(domain);
                // Downloading needs the domain file to exist. The same call that worked before
                // fails once the file is deleted.
                Assert.Throws<FBUnknownException>(() => vfd.DownloadDomain(1, domain));
            }
            finally
            {
                session.Close();
            }
        }

        /// <summary>
        /// Builds a Modbus RTU frame: CRC-16 starting at 0xFFFF with the reflected polynomial
        /// 0xA001, appended low byte first. Unused elements are zeroed so a longer earlier frame
        /// leaves no stale bytes. Frame bytes past the array's length are dropped.
        /// </summary>
        private static void Send(ArrayParameter reserved, byte[] pdu)
        {
            ushort crc = 0xFFFF;
            foreach (byte b in pdu)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                    crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1);
            }
            byte[] frame = pdu.Concat(new[] { (byte)crc, (byte)(crc >> 8) }).ToArray();
            for (int i = 0; i < reserved.Elements.Length; i++)
                reserved.Elements[i].Value = i < frame.Length ? frame[i] : (byte)0;
            reserved.Write();
            reserved.Read();
        }

        private static byte[] Reply(ArrayParameter reserved, int count)
        {
            // Take stops at the array's end, so a count larger than the array returns fewer bytes.
            return reserved.Elements.Take(count).Select(e => (byte)e.Value).ToArray();
        }
    }
}

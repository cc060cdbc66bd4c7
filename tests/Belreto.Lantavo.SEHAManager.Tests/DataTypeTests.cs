using System.Collections.Generic;
using System.Linq;
using Belreto.Lantavo.SEHAManager.Domain.Actuator;
using Belreto.Lantavo.SEHAManager.Domain.Actuator.DataType;
using Belreto.Lantavo.SEHAManager.Domain.Actuator.DefinitionSchema;
using Belreto.Lantavo.SEHAManager.Domain.Language;
using Xunit;

namespace Belreto.Lantavo.SEHAManager.Tests
{
    public class DataTypeTests
    {
        public DataTypeTests()
        {
            LanguageManager.LanguageID = LanguageManager.Language.English;
        }

        [Fact]
        public void BitStringWithSparseKeysReadsBackTheBitsWritten()
        {
            LowLevelObject llo = LowLevelObject.Create(20, true, 1, AdsBlockParamType.PARAM, "RW", "PSW_1", "B", "T");
            BIT_STRING bits = new BIT_STRING(llo, "ALARMS", "BIN", "0", "0", "000", new Dictionary<short, string> { { 0, "Low" }, { 2, "High" } });
            bits.Value = new Dictionary<short, string> { { 2, "High" } };
            Assert.Equal(new short[] { 2 }, ((Dictionary<short, string>)bits.Value).Keys.ToArray());
        }

        [Fact]
        public void SignedTwoDecimalValueIsStoredRoundedNotTruncated()
        {
            INT16 int16 = new INT16(LowLevelObject.Create(22, true, 2, AdsBlockParamType.PARAM, "RW", "PSW_1", "B", "T"), "TRIM", "DEC_2", "-1000", "1000", "0");
            INT8 int8 = new INT8(LowLevelObject.Create(23, true, 1, AdsBlockParamType.PARAM, "RW", "PSW_1", "B", "T"), "OFFSET", "DEC_2", "-100", "100", "0");
            int16.Value = 0.29;
            int8.Value = -0.29;
            Assert.Equal(0.29, int16.Value);
            Assert.Equal(-0.29, int8.Value);
        }

        [Fact]
        public void UnreadableDateIsReportedAndSetWithinItsLimits()
        {
            LowLevelObject llo = LowLevelObject.Create(21, true, 14, AdsBlockParamType.PARAM, "RW", "PSW_1", "B", "T");
            llo.Bytes = new byte[14];
            DATE date = new DATE(llo, "SERVICE", "DATE", "2015.1.1", "2030.1.1", "2016.1.1");
            List<ObjectExceptionToLog> errors = new List<ObjectExceptionToLog>();
            Assert.False(date.CheckLowLevCorrectness(errors));
            Assert.Single(errors);
            Assert.Equal(date.Min, date.Value);
        }
    }
}

using System.Linq;
using Belreto.Lantavo.SEHAManager.Domain.Actuator.DefinitionSchema;
using Xunit;

namespace Belreto.Lantavo.SEHAManager.Tests
{
    public class AdsParserTests
    {
        [Fact]
        public void ParsesListsBlocksAndParameterFields()
        {
            // The lines include a comment line, spaces inside quotes and a trailing NUL after an
            // ID, and all of them are accepted.
            Ads ads = AdsParser.Create(new[]
            {
                "// comment",
                "BLOCK_INFORMATION LIST",
                "LIST_SEL \"Off\" \" Local \" \"Remote\"",
                "END_BLOCK",
                "BLOCK_INFORMATION Block \"Setup\" \"Limits\"",
                "ID 10",
                "NAME Opening speed",
                "HELP Speed of the opening stroke",
                "PARAM \"OPSPD\" RW 2 SIMPLE UINT16 1 DEC_1 PSW_1 \"%\"",
                "#500 #100 #1000 RW",
                "ID 30\0",
                "NAME Reset",
                "SCMD \"RST\" W 1 SIMPLE UINT8 1 DEC PSW_1 \"-\"",
                "END_BLOCK",
                "BLOCK_INFORMATION Block \"Setup\" \"Limits\"",
                "ID 11",
                "NAME Closing torque",
                "PARAM \"CLTRQ\" RW 2 SIMPLE INT16 1 DEC PSW_2 \"Nm\"",
                "#0 #-100 #100 RW",
                "END_BLOCK",
            }).Parse();

            // List values are trimmed, so " Local " becomes "Local".
            Assert.Equal(new[] { "Off", "Local", "Remote" }, AdsParser.GetAdsList(ads, "LIST_SEL").Values);
            AdsBlock block = Assert.Single(ads.Blocks);
            // The SCMD entry is dropped, and the reopened block gets the parameters that follow.
            Assert.Equal(new short[] { 10, 11 }, block.Params.Select(p => p.ID).ToArray());
            AdsBlockParam speed = AdsParser.GetAdsBlockParamFromAds(ads, 10);
            Assert.Equal(AdsBlockParamType.PARAM, speed.AdsBlockParamType);
            Assert.Equal("Opening speed", speed.Name);
            Assert.Equal(new[] { "OPSPD", "RW", "2", "UINT16", "DEC_1", "PSW_1", "%" },
                new[] { speed.ShortName, speed.Flags, speed.Size, speed.DataType, speed.DisplayFormat, speed.PasswordLevel, speed.Unit });
            // The line after PARAM gives default, min, max and sub-index access, with the '#'
            // removed.
            Assert.Equal(new[] { "500", "100", "1000", "RW" }, new[] { speed.Default, speed.Min, speed.Max, speed.SubIndexAccess });
        }

        /// <summary>
        /// Errors name the row, counted from 1, for an ID outside a block, a list entry after
        /// END_BLOCK, a nested BLOCK_INFORMATION and a non-numeric ID. An ID repeated in another
        /// block fails as a rule over the whole file.
        /// </summary>
        [Theory]
        [InlineData("line 1", new[] { "ID 10" })]
        [InlineData("line 3", new[] { "BLOCK_INFORMATION LIST", "END_BLOCK", "LIST_A \"x\"" })]
        [InlineData("line 2", new[] { "BLOCK_INFORMATION Block \"B\" \"T\"", "BLOCK_INFORMATION LIST" })]
        [InlineData("line 2", new[] { "BLOCK_INFORMATION Block \"B\" \"T\"", "ID ten" })]
        [InlineData("ID 5 must be unique", new[] { "BLOCK_INFORMATION Block \"B\" \"T\"", "ID 5", "END_BLOCK", "BLOCK_INFORMATION Block \"B\" \"U\"", "ID 5", "END_BLOCK" })]
        public void ReportsTheRowOrTheRuleThatFails(string expected, string[] lines)
        {
            AdsParserException error = Assert.Throws<AdsParserException>(() => AdsParser.Create(lines).Parse());
            Assert.Contains(expected, error.Message);
        }
    }
}

/*
 * Pins down the phone rules that recording and lookup use: CheckPhone, outphone, GetPhoneRegion
 * and GetRandom, reached by name through Behind.Static on Behind.Tools, plus Form1's GetStatusNo
 * and IfRightToMonitor. Each Theory row is one input with its expected result.
 */
using System.Linq;
using MySql.Data.MySqlClient;
using Xunit;

namespace TorlaTo.Tests
{
    /// <summary>The rules that recording and caller lookup rest on.</summary>
    public class PhoneRulesTests
    {
        /// <summary>
        /// Numbers that are too long are cut to their kind's length, as 0755123456789 to 12 digits
        /// and 100861 to 10086. Numbers that are too short come back empty. # and * are dropped
        /// first, so 13#800*138000 passes as 13800138000.
        /// </summary>
        [Theory]
        [InlineData("13800138000123", "13800138000")]
        [InlineData("1380013", "")]
        [InlineData("010123456789", "01012345678")]
        [InlineData("0101234567", "")]
        [InlineData("0755123456789", "075512345678")]
        [InlineData("00852123", "")]
        [InlineData("100861", "10086")]
        [InlineData("4001234567", "4001234567")]
        [InlineData("8888888899", "88888888")]
        [InlineData("955880", "95588")]
        [InlineData("9123", "")]
        [InlineData("13#800*138000", "13800138000")]
        public void CheckPhoneTrimsOrRefusesByKind(string phone, string expected)
        {
            Assert.Equal(expected, Behind.Static(Behind.Tools, "CheckPhone", phone));
        }

        /// <summary>
        /// With prefix 9, both 913800138000 and 9713800138000 end as 13800138000; with no prefix, a
        /// zero before a mobile goes, but 01012345678 keeps its leading zero.
        /// </summary>
        [Theory]
        [InlineData("9", "913800138000", "13800138000")]
        [InlineData("9", "9713800138000", "13800138000")]
        [InlineData("", "013800138000", "13800138000")]
        [InlineData("", "01012345678", "01012345678")]
        public void OutphoneStripsTrunkPrefixesAndAddedZero(string prefix, string phone, string expected)
        {
            Assert.Equal(expected, Behind.Static(Behind.Tools, "outphone", prefix, phone));
        }

        [Fact]
        public void GetPhoneRegionFollowsEachKindOfNumber()
        {
            // Table text goes in through gb2312_iso8859. 010 has no tbl_phonesource row yet
            // answers 北京市, and 021 joins region and cityname into 上海市. 00852 is found in
            // tbl_country, mobiles and 9-prefixed mobiles are found by their first seven digits in
            // tbl_telsource, and an eight-digit number counts as local.
            Behind.Clean("tbl_phonesource", "tbl_country", "tbl_telsource");
            Behind.Sql("insert into tbl_phonesource(citynum,region,cityname) values('21',@r,@c),('755',@g,@s)", new MySqlParameter("@r", MyCode.gb2312_iso8859("上海")), new MySqlParameter("@c", MyCode.gb2312_iso8859("市")), new MySqlParameter("@g", MyCode.gb2312_iso8859("广东")), new MySqlParameter("@s", MyCode.gb2312_iso8859("深圳")));
            Behind.Sql("insert into tbl_country(Ldc,Countryname) values('852',@n)", new MySqlParameter("@n", MyCode.gb2312_iso8859("香港")));
            Behind.Sql("insert into tbl_telsource(num,city) values('1380013',@c)", new MySqlParameter("@c", MyCode.gb2312_iso8859("广东深圳")));
            string Region(string prefix, string phone) => (string)Behind.Static(Behind.Tools, "GetPhoneRegion", prefix, phone);

            Assert.Equal("北京市", Region("", "010"));
            Assert.Equal("上海市", Region("", "021"));
            Assert.Equal("400电话", Region("", "400"));
            Assert.Equal("特服号", Region("", "10086"));
            Assert.Equal("香港", Region("", "0085212345678"));
            Assert.Equal("广东深圳", Region("", "075512345678"));
            Assert.Equal("未知区域", Region("", "099912345678"));
            Assert.Equal("广东深圳", Region("", "13800138000"));
            Assert.Equal("广东深圳", Region("9", "9013800138000"));
            Assert.Equal("未知区域", Region("", "13900139000"));
            Assert.Equal("本地号码", Region("", "28888888"));
            Assert.Equal("未知区域", Region("", "P1"));
        }

        [Fact]
        public void GetRandomDrawsEachNumberOnce()
        {
            // Drawing 10 numbers from 0 to 9 must give each digit once, which the sorted string
            // checks.
            string digits = (string)Behind.Static(Behind.Tools, "GetRandom", 0, 10, 10);
            Assert.Equal("0123456789", string.Concat(digits.OrderBy(c => c)));
        }

        /// <summary>
        /// Two- and four-line boards double the channel, so channel 3 of four lines is 6, while an
        /// eight-line board gives -1.
        /// </summary>
        [Theory]
        [InlineData(2, 1, 2)]
        [InlineData(2, 0, 0)]
        [InlineData(4, 2, 4)]
        [InlineData(4, 3, 6)]
        [InlineData(8, 3, -1)]
        public void GetStatusNoNumbersTheLinesOfTwoAndFourLineBoards(int lines, int ch, int expected)
        {
            Form1 form = Behind.NewForm(lines);
            Assert.Equal(expected, form.GetStatusNo(ch));
        }

        /// <summary>
        /// Only ConState 2 answers 1, and only before any key such as 12* has come in.
        /// </summary>
        [Theory]
        [InlineData(2, "", 1)]
        [InlineData(2, "12*", 0)]
        [InlineData(1, "", 0)]
        [InlineData(0, "", 0)]
        [InlineData(3, "", 0)]
        public void IfRightToMonitorWaitsForTheStartKeyOnlyUnderKeyControl(int conState, string keys, int expected)
        {
            Form1 form = Behind.NewForm();
            Behind.SetCh(form, "ChState", 1, "ConState", conState);
            Assert.Equal(expected, form.IfRightToMonitor(1, 1, keys));
        }
    }
}

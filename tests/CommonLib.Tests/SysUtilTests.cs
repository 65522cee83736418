/*
 * Tests for SysUtil's byte conversion and serialization that pin down edge cases: empty input
 * gives null, offset and length pick a substring of the bytes, and a big-endian flag reverses each
 * two-byte character. JSON is expected compact and XML to start with a declaration. An undefined
 * serialize type must raise AppException.
 */
using System;
using System.Linq;
using System.Text;
using Xunit;

namespace DorlaNor.WebAPI.CommonLib.Tests
{
    /// <summary>
    /// 公共工具类测试
    /// </summary>
    public class SysUtilTests
    {
        #region 实体类
        /// <summary>
        /// 用于序列化的示例数据
        /// </summary>
        public class SampleData
        {
            public int Id { get; set; }
            public String Name { get; set; }
        }
        #endregion

        #region 通用例程
        [Fact]
        public void StringToBytes_BytesToString_RoundTrip()
        {
            Assert.Equal("日志abc", SysUtil.BytesToString(SysUtil.StringToBytes("日志abc", Encoding.UTF8), Encoding.UTF8));
            // With the default encoding, "ABCDE" from offset 1, length 3, decodes to "BCD".
            Assert.Equal("BCD", SysUtil.BytesToString(SysUtil.StringToBytes("ABCDE"), 1, 3));
            // Start index 2 with no length decodes to the end: "CDE".
            Assert.Equal("CDE", SysUtil.BytesToString(SysUtil.StringToBytes("ABCDE"), Encoding.ASCII, 2));
            Assert.Null(SysUtil.StringToBytes(""));
            Assert.Null(SysUtil.BytesToString(new Byte[0], Encoding.UTF8));
        }

        [Fact]
        public void StringToBytes_BigEndian_ReversesTwoByteChars()
        {
            // Encoding.Unicode is UTF-16 little-endian, so 'A' is 0x41 0x00; passing true gives
            // 0x00 0x41.
            Assert.Equal(new Byte[] { 0x00, 0x41, 0x00, 0x42 }, SysUtil.StringToBytes("AB", Encoding.Unicode, true).ToArray());
            Assert.Equal(new Byte[] { 0x41, 0x00, 0x42, 0x00 }, SysUtil.StringToBytes("AB", Encoding.Unicode).ToArray());
        }

        [Fact]
        public void SerializeObject_JsonAndXml()
        {
            var lData = new SampleData { Id = 1, Name = "日志" };
            // Properties in declaration order, no whitespace, and the Chinese text left unescaped.
            Assert.Equal("{\"Id\":1,\"Name\":\"日志\"}", SysUtil.SerializeObject(lData));
            var lXml = SysUtil.SerializeObject(lData, SysUtil.Enums.SerializeTypeList.Xml);
            Assert.StartsWith("<?xml", lXml);
            // The element has no namespace attributes and no indentation between child elements.
            Assert.Contains("<SampleData><Id>1</Id><Name>日志</Name></SampleData>", lXml);
        }

        [Fact]
        public void SerializeObject_NullData_UnsupportedType()
        {
            Assert.Null(SysUtil.SerializeObject(null));
            // 99 matches no named member of SerializeTypeList.
            Assert.Throws<AppException>(() => SysUtil.SerializeObject(new SampleData(), (SysUtil.Enums.SerializeTypeList)99));
        }
        #endregion
    }
}

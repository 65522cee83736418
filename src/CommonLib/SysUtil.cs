/*
 * Provides byte-to-string conversion helpers and an object serializer that produces JSON through
 * Newtonsoft.Json or XML through XmlSerializer. When no encoding is given, the conversion helpers
 * fall back to ASCII, except the BytesToString overload without an encoding parameter, which
 * passes UTF-8. SerializeObject passes JSON text through StringToBytes and BytesToString using the
 * chosen encoding, and builds XML in a memory stream before decoding it with that same encoding.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace DorlaNor.WebAPI.CommonLib
{
    /// <summary>
    /// 公共工具类
    /// </summary>
    public class SysUtil
    {
        #region 系统级全局常量

        internal static string htlAppConn = "User Id=htlapp;Password=<PASSWORD>;Data Source=(DESCRIPTION =(ADDRESS = (PROTOCOL = TCP)(HOST = 203.0.113.10)(PORT = 5265))"
                + "(CONNECT_DATA =(SERVER = DEDICATED)(SERVICE_NAME = xe)));";
        #endregion

        #region 通用例程
        /// <summary>
        /// 字节数组转换成字符串，默认采用UTF8编码
        /// </summary>
        /// <param name="pSourceBytes">字节数组</param>
        /// <param name="pIndex">起始点</param>
        /// <param name="pLength">要处理的长度，默认为0，即处理整个数组长度</param>
        /// <returns>返回String结果</returns>
        public static string BytesToString(IEnumerable<Byte> pSourceBytes, int pIndex = 0, int pLength = 0)
        {
            // Passes UTF-8 explicitly, so this overload decodes as UTF-8 while the overload taking
            // an Encoding falls back to ASCII.
            return BytesToString(pSourceBytes, Encoding.UTF8, pIndex, pLength);
        }

        /// <summary>
        /// 字节数组转换成字符串，默认采用ASCII编码
        /// </summary>
        /// <param name="pSourceBytes">字节数组</param>
        /// <param name="pEncoding">编码类型，默认采用ASCII</param>
        /// <param name="pIndex">起始点</param>
        /// <param name="pLength">要处理的长度，默认为0，即处理整个数组长度</param>
        /// <returns>返回String结果</returns>
        public static string BytesToString(IEnumerable<Byte> pSourceBytes, Encoding pEncoding = null, int pIndex = 0, int pLength = 0)
        {
            // Null or empty input yields null rather than an empty string.
            if (pSourceBytes == null || !pSourceBytes.Any()) return null;
            // A negative start is clamped to 0, and a length of zero or less means "to the end".
            // For example, 10 bytes with pIndex 4 and pLength 0 decode bytes 4 to 9, six bytes in
            // all; a range beyond the array makes GetString throw.
            return (pEncoding ?? Encoding.ASCII).GetString(pSourceBytes.ToArray(), pIndex < 0 ? 0 : pIndex, pLength <= 0 ? pSourceBytes.Count() - pIndex : pLength);
        }

        /// <summary>
        /// 字符串转换成字节数组，默认采用ASCII编码
        /// </summary>
        /// <param name="pSourceString">源字符</param>
        /// <returns>返回转换后的字节数组</returns>
        public static IEnumerable<Byte> StringToBytes(string pSourceString)
        {
            // Uses ASCII with no byte reversal.
            return StringToBytes(pSourceString, null, false);
        }

        /// <summary>
        /// 字符串转换成字节数组
        /// </summary>
        /// <param name="pSourceString">源字符</param>
        /// <param name="pEncoding">编码方式，默认采用ASCII</param>
        /// <param name="pIsBigEndian">大小端，默认是小端，采用LittleEndian</param>
        /// <returns>返回转换后的字节数组</returns>
        public static IEnumerable<Byte> StringToBytes(string pSourceString, Encoding pEncoding = null, Boolean pIsBigEndian = false)
        {
            // Null or empty strings yield null rather than an empty array.
            if (String.IsNullOrEmpty(pSourceString)) return null;
            var lEncoding = pEncoding ?? Encoding.ASCII;
            //如果编码方式是兼容ACSII编码或者系统处理采用BigEndian方式的话，直接执行标准编码转换
            if (lEncoding == Encoding.ASCII || !BitConverter.IsLittleEndian || !pIsBigEndian)
                return lEncoding.GetBytes(pSourceString);
            //如果是非兼容ASCII编码，则需要把字节数组顺序颠倒过来
            var lRetBuffer = new List<byte>();
            // Reached only when the encoding is not ASCII, the machine is little-endian and
            // pIsBigEndian is true. Each character is encoded on its own and its bytes are
            // reversed; for example, Encoding.Unicode turns 'A' into 41 00, which is stored here
            // as 00 41.
            foreach (var i in pSourceString)
            {
                lRetBuffer.AddRange(lEncoding.GetBytes(i.ToString()).Reverse());
            }
            return lRetBuffer.ToArray();
        }

        /// <summary>
        /// 把一个对象序列化
        /// </summary>
        /// <param name="pData">对象数据</param>
        /// <param name="pSerializeType">序列化方式</param>
        /// <param name="pEncoding">字符编码</param>
        /// <param name="pJsonSerializerSettings">JSON序列化设置，仅对JSON序列化方式有效</param>
        /// <returns></returns>
        public static String SerializeObject(object pData, Enums.SerializeTypeList pSerializeType = Enums.SerializeTypeList.Json
            , Encoding pEncoding = null, JsonSerializerSettings pJsonSerializerSettings = null)
        {
            // A null object yields null for both formats.
            if (pData == null) return null;
            // Without an encoding, Runtime.DEFAULT_ENCODING is used for both the JSON round trip
            // and the XML writer.
            var lEncoding = pEncoding ?? Runtime.DEFAULT_ENCODING;
            String lRetStr;
            switch (pSerializeType)
            {
                case Enums.SerializeTypeList.Json:
                    var lSetting = pJsonSerializerSettings ?? new JsonSerializerSettings();
                    lRetStr = JsonConvert.SerializeObject(pData, lSetting);
                    // For any encoding except ASCII, the JSON text is encoded and then decoded
                    // again with that encoding. Because StringToBytes receives the default
                    // pIsBigEndian false, this is a plain GetBytes/GetString round trip, and
                    // characters the encoding cannot represent come back as its replacement
                    // characters.
                    if (!string.IsNullOrEmpty(lRetStr) && (lEncoding != Encoding.ASCII))
                        lRetStr = BytesToString(StringToBytes(lRetStr, lEncoding), lEncoding);
                    break;
                case Enums.SerializeTypeList.Xml:
                    // The writer's encoding decides both the encoding named in the XML declaration
                    // and the bytes written to the stream, which are decoded with the same
                    // encoding below.
                    var lXmlWriterSettings = new XmlWriterSettings { Encoding = lEncoding };
                    using (var lStream = new System.IO.MemoryStream())
                    {
                        using (var lWriter = XmlWriter.Create(lStream, lXmlWriterSettings))
                        {
                            var lXmlSerializerNamespaces = new XmlSerializerNamespaces();
                            // Registering only an empty prefix and namespace stops XmlSerializer
                            // from adding the xsi and xsd namespace declarations to the root
                            // element.
                            lXmlSerializerNamespaces.Add("", "");
                            var lSerializer = new XmlSerializer(pData.GetType());
                            lSerializer.Serialize(lWriter, pData, lXmlSerializerNamespaces);
                            // Closing the writer flushes its buffered output into the stream, so
                            // that ToArray below sees the complete document.
                            lWriter.Close();
                        }
                        lRetStr = lEncoding.GetString(lStream.ToArray());
                        lStream.Close();
                    }
                    break;
                default:
                    // Any enum value other than Json or Xml, including a cast integer, throws
                    // instead of returning null.
                    throw new AppException($"序列化类型{pSerializeType}暂不支持");

            }
            return lRetStr;
        }
        #endregion

        #region 工具类常量定义
        /// <summary>
        /// 系统常量定义
        /// </summary>
        public class Enums
        {
            /// <summary>
            /// 序列化方式
            /// </summary>
            public enum SerializeTypeList
            {
                /// <summary>
                /// JSON格式
                /// </summary>
                Json,
                /// <summary>
                /// XML格式
                /// </summary>
                Xml,
            }
        }
        #endregion
    }
}

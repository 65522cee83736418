using System;
using System.Text;

namespace DorlaNor.WebAPI.CommonLib
{
    /// <summary>
    /// 运行时环境
    /// </summary>
    public class Runtime
    {
        #region 常量定义
        /// <summary>
        /// 应用程序根目录，以目录分隔符结尾
        /// </summary>
        public static readonly String AppRootPath = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// 默认字符编码，采用不带BOM的UTF8编码
        /// </summary>
        public static readonly Encoding DEFAULT_ENCODING = new UTF8Encoding(false);
        #endregion
    }
}

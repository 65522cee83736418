using System;

namespace DorlaNor.WebAPI.CommonLib
{
    /// <summary>
    /// 应用程序异常
    /// </summary>
    public class AppException : Exception
    {
        #region 构造函数
        /// <summary>
        /// 以错误信息构造异常
        /// </summary>
        /// <param name="pMessage">错误信息</param>
        public AppException(String pMessage) : base(pMessage)
        {
        }
        #endregion
    }
}

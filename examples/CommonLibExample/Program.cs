/*
 * Runs the library's helpers one after another and prints what each produces. LogHelper writes a
 * dated log line, appends to a file and then overwrites it. The code polls until the overwrite is
 * on disk before calling Stop, so both files can be read back and printed. It then prunes old
 * logs, round-trips a string through bytes, and serializes a sample object as JSON, as XML and as
 * an undefined format whose AppException is caught.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace DorlaNor.WebAPI.CommonLib.Example
{
    /// <summary>
    /// 公共类库示例程序
    /// </summary>
    public class Program
    {
        /// <summary>
        /// 用于序列化的示例数据
        /// </summary>
        public class SampleData
        {
            public int Id { get; set; }
            public String Name { get; set; }
        }

        public static void Main()
        {
            #region 日志
            // This path must match where WriteData saves: LogHelper.LogFolder, then the prefix
            // "Example" passed below, then today's date as yyyyMMdd.
            var lLogFile = $"{LogHelper.LogFolder}{Path.DirectorySeparatorChar}Example{DateTime.Now:yyyyMMdd}.log";
            var lFileName = Runtime.AppRootPath + "example.txt";
            LogHelper.WriteData("示例日志", true, "Example");
            LogHelper.WriteFile("追加的一行", false, lFileName);
            LogHelper.ReplaceFile(lFileName, "覆盖后的内容");
            //写日志线程每100毫秒保存一次队列，Stop不保存队列中剩余的内容，所以先等待保存完成
            for (var i = 0; i < 50 && !(File.Exists(lFileName) && File.ReadAllText(lFileName) == "覆盖后的内容"); i++)
            {
                // Gives up after 50 sleeps of 100 ms, about 5 seconds, and goes on even if the
                // overwritten content never appeared.
                Thread.Sleep(100);
            }
            LogHelper.Stop();
            Console.WriteLine($"{lLogFile}:\n{File.ReadAllText(lLogFile)}");
            Console.WriteLine($"{lFileName}:\n{File.ReadAllText(lFileName)}");
            #endregion

            #region 清除过时日志
            // The tests resolve folder names under the application root, so "Log" is the folder
            // WriteData writes into; files last written more than 30 days ago are removed.
            LogHelper.ClearOverdueLog(new[] { "Log" }, 30);
            Console.WriteLine("清除30天前的日志后剩余: " + String.Join(", ", Directory.GetFiles(LogHelper.LogFolder).Select(Path.GetFileName)));
            #endregion

            #region 字节与字符串转换
            var lBytes = SysUtil.StringToBytes("日志abc", Encoding.UTF8);
            // ToArray turns the byte result into the array that BitConverter.ToString takes.
            Console.WriteLine($"字节: {BitConverter.ToString(lBytes.ToArray())}，转回: {SysUtil.BytesToString(lBytes, Encoding.UTF8)}");
            #endregion

            #region 序列化
            var lData = new SampleData { Id = 1, Name = "日志" };
            Console.WriteLine("JSON: " + SysUtil.SerializeObject(lData));
            Console.WriteLine("XML: " + SysUtil.SerializeObject(lData, SysUtil.Enums.SerializeTypeList.Xml));
            try
            {
                // 99 is cast to the enum but names none of its members, so the library throws
                // AppException, which is caught so the example can finish.
                SysUtil.SerializeObject(lData, (SysUtil.Enums.SerializeTypeList)99);
            }
            catch (AppException ex)
            {
                Console.WriteLine("AppException: " + ex.Message);
            }
            #endregion
        }
    }
}

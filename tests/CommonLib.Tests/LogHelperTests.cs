/*
 * xUnit tests for LogHelper. Writes are queued and saved by a background thread, so every
 * assertion about file contents polls through waitFor instead of checking at once. Files and
 * folders get GUID names so tests don't collide with each other or with earlier runs. The Stop
 * test loads a second copy of the assembly in a collectible AssemblyLoadContext. The timer test
 * reads a private static field by reflection.
 */
using System;
using System.IO;
using System.Runtime.Loader;
using System.Reflection;
using System.Threading;
using Xunit;

namespace DorlaNor.WebAPI.CommonLib.Tests
{
    /// <summary>
    /// 日志类测试
    /// </summary>
    public class LogHelperTests
    {
        #region 内部函数
        /// <summary>
        /// 等待条件成立，写日志线程每100毫秒保存一次队列，最多等待5秒
        /// </summary>
        private static Boolean waitFor(Func<Boolean> pCondition)
        {
            // Up to 100 polls of 50 ms, about 5 seconds; the condition is checked once more on
            // return, so success on the last poll still counts, and the result is false if it
            // never holds.
            for (var i = 0; i < 100 && !pCondition(); i++)
            {
                Thread.Sleep(50);
            }
            return pCondition();
        }

        private static String newFileName()
        {
            return Path.Combine(Runtime.AppRootPath, "LogTest", Guid.NewGuid().ToString("N") + ".log");
        }

        private static String readText(String pFileName)
        {
            // A missing file reads as empty, so conditions just stay false before the writer has
            // created the file, instead of throwing.
            return File.Exists(pFileName) ? File.ReadAllText(pFileName) : "";
        }

        private static String newOverdueFolder(out String pOldFile, out String pNewFile)
        {
            var lFolderName = "Overdue" + Guid.NewGuid().ToString("N");
            // Returns only the folder name, not the full path, because ClearOverdueLog receives
            // names resolved against the application root.
            var lFolder = Directory.CreateDirectory(Runtime.AppRootPath + lFolderName).FullName;
            pOldFile = Path.Combine(lFolder, "old.log");
            pNewFile = Path.Combine(lFolder, "new.log");
            File.WriteAllText(pOldFile, "old");
            File.WriteAllText(pNewFile, "new");
            // With a 2-day limit, the file backdated 3 days is overdue and the one written just
            // now is not.
            File.SetLastWriteTime(pOldFile, DateTime.Now.AddDays(-3));
            return lFolderName;
        }
        #endregion

        #region 数据录入
        [Fact]
        public void WriteData_AppendsLineToDatedLogFile()
        {
            var lPrefix = "Test" + Guid.NewGuid().ToString("N");
            var lFileName = Path.Combine(Runtime.AppRootPath, "Log", $"{lPrefix}{DateTime.Now:yyyyMMdd}.log");
            LogHelper.WriteData("日志内容", false, lPrefix);
            // Only the tail is checked: a tab, the text and CRLF; whatever WriteData puts before
            // the tab is not asserted.
            Assert.True(waitFor(() => readText(lFileName).EndsWith("\t日志内容\r\n")));
        }

        [Fact]
        public void WriteFile_Appends_ReplaceFile_Overwrites()
        {
            var lFileName = newFileName();
            LogHelper.WriteFile("第一行", false, lFileName);
            LogHelper.WriteFile("第二行", false, lFileName);
            // Each WriteFile call adds its text plus CRLF in call order; ReplaceFile below writes
            // its content with no trailing newline.
            Assert.True(waitFor(() => readText(lFileName) == "第一行\r\n第二行\r\n"));
            LogHelper.ReplaceFile(lFileName, "替换");
            Assert.True(waitFor(() => readText(lFileName) == "替换"));
        }

        [Fact]
        public void Stop_EndsWriterThread()
        {
            //在独立的加载上下文中加载本库，以免结束其他测试共用的写日志线程
            var lType = new AssemblyLoadContext("StopTest", true).LoadFromAssemblyPath(typeof(LogHelper).Assembly.Location)
                .GetType(typeof(LogHelper).FullName);
            var lWriteFile = lType.GetMethod(nameof(LogHelper.WriteFile));
            var lSavedFile = newFileName();
            var lLostFile = newFileName();
            lWriteFile.Invoke(null, new object[] { "保存", false, lSavedFile });
            // Confirms the copy's writer thread is saving before it is stopped, so the later
            // missing file shows Stop took effect.
            Assert.True(waitFor(() => File.Exists(lSavedFile)));
            var lStopThread = new Thread(() => lType.GetMethod(nameof(LogHelper.Stop)).Invoke(null, null));
            lStopThread.Start();
            // Stop runs on its own thread with a 5-second Join, so a Stop that blocks fails the
            // test instead of hanging it.
            Assert.True(lStopThread.Join(5000));
            lWriteFile.Invoke(null, new object[] { "丢弃", false, lLostFile });
            // 500 ms spans several save cycles, so a file still missing afterwards means the queue
            // is no longer processed.
            Thread.Sleep(500);
            Assert.False(File.Exists(lLostFile));
        }
        #endregion

        #region 日志定时器
        [Fact]
        public void ClearOverdueLog_DeletesOverdueFiles_SkipsMissingFolder()
        {
            var lFolderName = newOverdueFolder(out var lOldFile, out var lNewFile);
            // The missing folder comes first, so the test passes only if it is skipped without
            // throwing and the next folder is still pruned.
            LogHelper.ClearOverdueLog(new[] { "NoSuchFolder" + Guid.NewGuid().ToString("N"), lFolderName }, 2);
            Assert.False(File.Exists(lOldFile));
            Assert.True(File.Exists(lNewFile));
        }

        [Fact]
        public void InitTimer_ClearsOverdueLogHourly()
        {
            var lFolderName = newOverdueFolder(out var lOldFile, out var lNewFile);
            LogHelper.InitTimer(new[] { lFolderName }, 2);
            var lTimer = (System.Timers.Timer)typeof(LogHelper).GetField("timerWaitWatchLog", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // One hour in milliseconds: 60 × 60 × 1000 = 3,600,000.
            Assert.Equal(60 * 60 * 1000, lTimer.Interval);
            //缩短间隔，以免测试等待一小时
            lTimer.Interval = 50;
            Assert.True(waitFor(() => !File.Exists(lOldFile)));
            // Stops the shared static timer so it doesn't keep firing during other tests.
            lTimer.Stop();
            Assert.True(File.Exists(lNewFile));
        }
        #endregion
    }
}

/*
 * Buffers log lines and whole-file overwrites in a shared concurrent queue and writes them to disk
 * on a single background thread. An hourly timer deletes old log files. WriteData stamps a line
 * with the current time, picks a per-day file and hands it to WriteFile. WriteFile and ReplaceFile
 * start the writer thread on first use and enqueue a LogFileInfo while holding the queue's lock.
 * The writer thread takes a snapshot of the queue under that same lock, empties the queue, and
 * appends to or overwrites each target file in queue order; Stop sets an exit flag and blocks
 * until that thread has ended.
 */
using System.Collections.Concurrent;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Timers;
using System.IO;

namespace DorlaNor.WebAPI.CommonLib
{
    /// <summary>
    /// 日志类
    /// </summary>
    public class LogHelper
    {
        #region 常量定义
        /// <summary>
        /// 日志文件夹
        /// </summary>
        public static readonly String LogFolder = Runtime.AppRootPath + "Log";
        #endregion

        #region 内部变量
        /// <summary>
        /// Cleanup timer created by InitTimer; each call to InitTimer replaces this reference with
        /// a new timer.
        /// </summary>
        private static System.Timers.Timer timerWaitWatchLog = null;
        /// <summary>
        /// 用于保存外存文件的日志队列
        /// </summary>
        public static ConcurrentQueue<LogFileInfo> LogContents { get; private set; } = new ConcurrentQueue<LogFileInfo>();
        /// <summary>
        /// Set by the first init call so that the writer thread is created and started only once.
        /// </summary>
        private static Boolean isInit = false;
        /// <summary>
        /// The writer thread running writeLog; Stop polls its state until it reports Stopped or
        /// Unstarted.
        /// </summary>
        private static Thread trLog = null;
        /// <summary>
        /// Exit request, read by writeLog only at the top of each loop pass.
        /// </summary>
        private static Boolean needExit = false;
        #endregion

        #region 内部函数
        /// <summary>
        /// Called by both enqueue methods before they add an entry, so the writer exists as soon as
        /// anything is queued; on first use any entries already in the queue are discarded.
        /// </summary>
        private static void init()
        {
            if (!isInit)
            {
                isInit = true;
                clearLogContents();
                trLog = new Thread(writeLog) { IsBackground = true };//把IsBackground设定为true，可以保证线程不影响系统关闭
                trLog.Start();
            }
        }

        private static void clearLogContents()
        {
            // Dequeues one item at a time until the queue is empty; writeLog calls this inside the
            // queue lock.
            while (LogContents.Any()) { LogContents.TryDequeue(out _); }
        }
        /// <summary>
        /// 停止日志功能
        /// </summary>
        public static void Stop()
        {
            // After the flag is set, the loop below checks every 50 ms. A batch the writer has
            // already taken is finished first, but entries still queued when the flag is seen are
            // not written.
            needExit = true;
            while (true)
            {
                if (trLog == null || trLog.ThreadState == ThreadState.Unstarted || trLog.ThreadState == ThreadState.Stopped)
                    break;
                else
                    Thread.Sleep(50);
            }
        }
        #endregion

        #region 对外函数
        #region 数据录入
        /// <summary>
        /// 异步日志数据写文件
        /// </summary>
        /// <param name="pContent">需要保存的日志内容</param>
        /// <param name="pIsForceOutput">如果设定为true，则日志信息在日志文件和控制台都会输出</param>
        /// <param name="pFilePrefixName">日志文件名前缀，默认采用入口程序集名</param>
        public static void WriteData(string pContent, Boolean pIsForceOutput = false, String pFilePrefixName = null)
        {
            // With no prefix given, the entry assembly name is used, or "Unknown" when that name
            // cannot be read.
            var lPrefixName = pFilePrefixName;
            if (string.IsNullOrEmpty(lPrefixName))
            {
                var lAssemblyName = Assembly.GetEntryAssembly()?.GetName().Name;
                lPrefixName = string.IsNullOrEmpty(lAssemblyName) ? "Unknown" : lAssemblyName;
            }
            // The target is LogFolder plus the prefix, the current day as yyyyMMdd and ".log", so
            // each prefix gets one file per day; the content is preceded by DateTime.Now and a
            // tab.
            WriteFile($"{DateTime.Now}\t{pContent}", pIsForceOutput, $"{LogFolder}{Path.DirectorySeparatorChar}{lPrefixName}{DateTime.Now:yyyyMMdd}.log");
        }

        /// <summary>
        /// 异步日志数据写文件
        /// </summary>
        /// <param name="pContent">需要保存的日志内容</param>
        /// <param name="pIsForceOutput">如果设定为true，则日志信息在日志文件和控制台都会输出</param>
        /// <param name="pFileFullName">日志文件名，为空则以产请求的程序名为默认文件名</param>
        public static void WriteFile(string pContent, Boolean pIsForceOutput = false, String pFileFullName = null)
        {
            // Null content is dropped without starting the writer; an empty string is still queued
            // and becomes an empty line.
            if (pContent is object)
            {
                init();
                var lOutputFileName = pFileFullName;
                // Without a file name, all output goes to a single undated file named after the
                // entry assembly, or Unknown.log.
                if (string.IsNullOrEmpty(lOutputFileName))
                {
                    var lAssemblyName = Assembly.GetEntryAssembly()?.GetName().Name;
                    lOutputFileName = $"{LogFolder}{Path.DirectorySeparatorChar}{(string.IsNullOrEmpty(lAssemblyName) ? "Unknown.log" : lAssemblyName + ".log")}";
                }
                // Console output happens at once on the calling thread, before the file write
                // happens on the writer thread.
                if (pIsForceOutput)
                    Console.WriteLine(pContent);
                // ConcurrentQueue does not need this lock for Enqueue itself. It pairs with the
                // lock in writeLog, so no entry can be added between that method's snapshot copy
                // and the clear that follows it; without it such an entry would be lost.
                lock (LogContents)
                {
                    LogContents.Enqueue(new LogFileInfo { FileName = lOutputFileName, LogContent = pContent });
                }
            }
        }

        /// <summary>
        /// 异步覆盖文件
        /// </summary>
        /// <param name="pFileFullName">文件全名</param>
        /// <param name="pContent">需要保存的日志内容</param>
        /// <param name="pIsForceOutput">如果设定为true，则日志信息在日志文件和控制台都会输出</param>
        public static void ReplaceFile(String pFileFullName, string pContent, Boolean pIsForceOutput = false)
        {
            if (pContent is object)
            {
                init();
                if (pIsForceOutput)
                    Console.WriteLine(pContent);
                lock (LogContents)
                {
                    // IsAppend false makes the writer overwrite the file with exactly this
                    // content, with no trailing line break. Since batches are written in queue
                    // order, a later append to the same file lands after the replaced content.
                    LogContents.Enqueue(new LogFileInfo { FileName = pFileFullName, LogContent = pContent, IsAppend = false });
                }
            }
        }

        private static void writeLog()
        {
            while (true)
            {
                try
                {
                    if (needExit) { return; }
                    List<LogFileInfo> lLogFileInfos = null;
                    lock (LogContents)
                    {
                        if (LogContents.Any())
                        {
                            lLogFileInfos = new List<LogFileInfo>();
                            // Copy then clear under one lock, so file I/O happens outside the lock
                            // and callers only wait for the copy.
                            lLogFileInfos.AddRange(LogContents);
                            clearLogContents();
                        }
                    }
                    if (lLogFileInfos == null || !lLogFileInfos.Any())
                    {
                        // When the queue is empty the thread polls every 100 ms.
                        Thread.Sleep(100);
                        continue;
                    }
                    foreach (var i in lLogFileInfos)
                    {
                        try
                        {
                            // Entries with no file name, or whose path has no directory part, are
                            // skipped without any message.
                            if (string.IsNullOrEmpty(i.FileName))
                            {
                                continue;
                            }
                            var lFile = new FileInfo(i.FileName);
                            if (string.IsNullOrEmpty(lFile.DirectoryName))
                            {
                                continue;
                            }
                            // Creates the folder chain if it is missing; this does nothing when it
                            // already exists.
                            Directory.CreateDirectory(lFile.DirectoryName);
                            // Appended entries get "\r\n" added, so each WriteFile call becomes
                            // one line.
                            if (i.IsAppend)
                                File.AppendAllText(i.FileName, i.LogContent + "\r\n");
                            else
                                File.WriteAllText(i.FileName, i.LogContent);
                        }
                        catch (Exception ex)
                        {
                            // A failure on one entry is reported to the console, and the rest of
                            // the batch still gets written.
                            Console.WriteLine($"日志文件{i.FileName}保存失败{ex}");
                        }
                    }
                    lLogFileInfos.Clear();
                }
                catch
                {
                }
            }
        }
        #endregion

        #region 日志定时器
        /// <summary>
        /// 初始化定时器
        /// </summary>
        /// <param name="pLogfileFolders"></param>
        /// <param name="pLogFileValidDay"></param>
        public static void InitTimer(IEnumerable<String> pLogfileFolders, int pLogFileValidDay)
        {
            // 60 * 60 * 1000 = 3,600,000 ms, so the first cleanup runs one hour after this call,
            // not at once.
            timerWaitWatchLog = new System.Timers.Timer { Interval = 60 * 60 * 1000 };//1小时循环一次
            // Elapsed runs on a thread-pool thread; any exception from the cleanup is swallowed so
            // the timer keeps firing.
            timerWaitWatchLog.Elapsed += (sender, e) =>
            {
                try
                {
                    ClearOverdueLog(pLogfileFolders, pLogFileValidDay);
                }
                catch
                { }
            };
            timerWaitWatchLog.Start();
        }

        /// <summary>
        /// 清除过时日志
        /// </summary>
        /// <param name="pLogfileFolders"></param>
        /// <param name="pLogFileValidDay"></param>
        public static void ClearOverdueLog(IEnumerable<String> pLogfileFolders, int pLogFileValidDay)
        {
            foreach (var i in pLogfileFolders)
            {
                try
                {
                    // Each folder name is joined directly to Runtime.AppRootPath with no separator
                    // added, so names are relative to the application root.
                    var lLogFolder = new DirectoryInfo(Runtime.AppRootPath + i);
                    if (!lLogFolder.Exists)
                    {
                        continue;
                    }
                    // Only top-level files are examined. For example, with pLogFileValidDay 7 a
                    // file last written 7.5 days ago matches (7.5 >= 7), and a value of 0 matches
                    // every file whose write time is not in the future.
                    var lOverDueLogFilesList = lLogFolder.GetFiles().Where(o => (DateTime.Now - o.LastWriteTime).TotalDays >= pLogFileValidDay)?.ToList();
                    if (lOverDueLogFilesList == null || !lOverDueLogFilesList.Any())
                    {
                        continue;
                    }
                    // Each delete has its own try, so a locked or read-only file does not stop the
                    // others in the folder from being removed.
                    for (var j = lOverDueLogFilesList.Count - 1; j >= 0; j--)
                    {
                        try
                        {
                            lOverDueLogFilesList[j].Delete();
                        }
                        catch
                        { }
                    }
                }
                catch
                { }
            }
        }
        #endregion

        #region 实体类
        /// <summary>
        /// 日志内容
        /// </summary>
        public class LogFileInfo
        {
            /// <summary> 
            /// 文件名，建议用绝对路径
            /// </summary>
            public String FileName { get; set; }
            /// <summary>
            /// 文件内容
            /// </summary>
            public String LogContent { get; set; }
            /// <summary>
            /// 是否是追加方式
            /// </summary>
            public Boolean IsAppend { get; set; } = true;

        }
        #endregion
        #endregion
    }
}

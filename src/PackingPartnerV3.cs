/*
 * Small helpers for backslash-terminated paths, folder listing, a log file beside the assembly,
 * and a sleep-then-check deadline timer. StartLogging must run before WriteError, because the log
 * path is unset until then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using IOPath = System.IO.Path;
using IO = System.IO;

namespace GarteFen.PackingPartnerV3;

static class ExtensionMod
{
  public static string PathEnd(string Path)
  {
    // An empty path stays empty instead of becoming "\".
    return Path == "" || Path.EndsWith(@"\") ? Path : Path + @"\";
  }
}

static class FileMod
{
  public static readonly string AppFolder = IOPath.GetDirectoryName(typeof(FileMod).Assembly.Location);

  public static IEnumerable<string> GetFolderNames(string Folder)
  {
    return IO.Directory.GetDirectories(Folder).Select(IOPath.GetFileName);
  }
}

static class LoggingMod
{
  static string LogFile;

  public static void StartLogging(string Name)
  {
    LogFile = $@"{FileMod.AppFolder}\{Name}.log";
  }

  public static void WriteCatch(Exception e)
  {
    WriteError(e.ToString());
  }

  public static void WriteError(string Text)
  {
    // Each call opens the file, appends one timestamped line and closes it.
    IO.File.AppendAllText(LogFile, $"{DateTime.Now} {Text}{Environment.NewLine}");
  }
}

class WaitingCls
{
  DateTime End;

  public double TimeOut
  {
    set { End = DateTime.Now.AddSeconds(value); }
  }

  /// <summary>
  /// Sleeps first, then reports whether the TimeOut deadline is still ahead, so after TimeOut = 5,
  /// repeated Pause(2) calls return true, true, false. Without TimeOut, End is DateTime.MinValue
  /// and this returns false.
  /// </summary>
  public bool Pause(decimal Seconds)
  {
    Thread.Sleep((int)(Seconds * 1000));
    return DateTime.Now < End;
  }
}

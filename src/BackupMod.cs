/*
 * Backs up the application folder into the folder given as the first argument, along with each
 * subfolder not on a skip list. Each file is overwritten in the backup when the source is newer.
 * Most .records files also get a timestamped snapshot when the backup copy falls in another
 * day-and-hour slot. Each copy first waits until the source can be opened for reading.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using IOPath = System.IO.Path;
using IO = System.IO;
using Microsoft.VisualBasic;

using static GarteFen.PackingPartnerV3.ExtensionMod;
using static GarteFen.PackingPartnerV3.FileMod;
using static GarteFen.PackingPartnerV3.LoggingMod;

using VB = GarteFen.PackingPartnerV3;

namespace GarteFen.Backup;

partial class BackupMod
{
  static string Folder;
  static VB.WaitingCls Wait = new VB.WaitingCls();

  static void BackupFolder(string Src, string Dest)
  {
    Dest = PathEnd(Dest);
    // The listing is taken once, before any copy, so every lookup compares against the backup as
    // it stood at the start.
    var DesFiles = IO.Directory.CreateDirectory(Dest).GetFiles();

    foreach (var f in new IO.DirectoryInfo(Src).GetFiles())
    {
      var DesFile = FirstFile(DesFiles, f.Name);
      if (f.Extension == ".records" && !Excluded(f.Name) && (DesFile == null || Hour(f.LastWriteTime) != Hour(DesFile.LastWriteTime)))
      {
        CopyRecords(f, Dest);
      }
      // Runs after the snapshot check because it may overwrite DesFile and change the write time
      // that check relies on.
      CopyBackup(f, DesFile, Dest);
    }
  }

  static void BackupFolders()
  {
    if (!string.IsNullOrEmpty(Folder))
    {
      BackupFolder(AppFolder, Folder);

      foreach (var f in GetFolderNames(AppFolder) )
      {
        // The split yields an empty string plus six names, and subfolders matching any of them are
        // skipped.
        if (!"_carrier_cache_fonts_print_sync_temp".Split('_').Contains(f))
        {
          BackupFolder($@"{AppFolder}\{f}", Folder + f);
        }
      }

      IO.Directory.SetLastWriteTime(Folder, DateAndTime.Now);
    }
  }

  static void CopyRecords(IO.FileInfo File, string Dest)
  {
    if (WaitLocked(File))
    {
      // Prefixing the current FileTime gives each snapshot a new name.
      File.CopyTo($@"{Dest}{DateAndTime.Now.ToFileTime()}_{File.Name}");
    }
  }

  static void CopyBackup(IO.FileInfo SrcFile, IO.FileInfo DesFile, string Dest)
  {
    if (DesFile == null || DateTime.Compare(SrcFile.LastWriteTime, DesFile.LastWriteTime) > 0)
    {
      if (WaitLocked(SrcFile))
      {
        SrcFile.CopyTo(Dest + SrcFile.Name, true);
      }
    }
  }

  static bool Excluded(string File)
  {
    return File.Equals("archive.records");
  }

  static IO.FileInfo FirstFile(IO.FileInfo[] Files, string Name)
  {
    try
    {
      // First throws when no file matches, and the catch turns that into null.
      return Files.First(f => f.Name == Name);
    }
    catch (Exception)
    {
      return null;
    }
  }

  static string Hour(DateTime fDate)
  {
    // Only day of month and hour count: 3 March 14:20 and 3 April 14:05 both give "3 14".
    return fDate.Day + " " + fDate.Hour;
  }

  [STAThread]
  static void Main(string[] Args)
  {
    StartLogging("PP Log");

    try
    {
      // With no argument this throws, and WriteCatch logs it.
      Folder = PathEnd(Args[0]);
      BackupFolders();
    }
    catch (Exception e)
    {
      WriteCatch(e);
    }
  }

  static bool WaitLocked(IO.FileInfo File)
  {
    Wait.TimeOut = 10;
    while (true)
    {
      try
      {
        using (File.OpenRead())
        {
          return true;
        }
      }
      catch (Exception)
      {
        // Do nothing
      }
      // Retries after each pause until Pause returns false, then logs the path and skips the file.
      if(!Wait.Pause(.2M)) break;
    }
    WriteError(File.FullName);
    return false;
  }
}

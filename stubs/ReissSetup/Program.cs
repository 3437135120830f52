// Stand-in for the Reiss (UI) installer that the Reiss service serves: it records the app as installed
// at the path the plug-in checks and exits 0.
using System;
using System.IO;

const string path = @"C:\Reiss Kiosk\Reiss Kiosk.exe";
var directory = Path.GetDirectoryName(path);
if (!string.IsNullOrEmpty(directory))
{
    Directory.CreateDirectory(directory);
}

File.WriteAllText(path, "");
Console.WriteLine($"Reiss (UI) installed: {Path.GetFullPath(path)}");

/*
 * Checks for a running Revit process, bringing its window to the front, and if one is found writes
 * the part after a colon in each argument to the shared updateURL.ubim file; otherwise it shows a
 * message and writes nothing.
 */
using System;
using System.Diagnostics;
using System.IO;

using System.Security.Cryptography;
using System.Windows.Forms;

namespace IxviRio.UpdateBIM.UrlManager
{
  class Program
  {
    // PUBLIC es C:\Users\Public en Windows; sin ella (Mono), la carpeta temporal, como Conexiones.FamilyFolder del add-in.
    public static readonly string path = Path.Combine(Environment.GetEnvironmentVariable("PUBLIC") ?? Path.GetTempPath(), "UpdateBIM", "Family Folder", "updateURL.ubim");
    [System.Runtime.InteropServices.DllImport("User32.dll")]
    static extern bool SetForegroundWindow(IntPtr hWnd);
    static void Main(string[] args)
    {
      if (revitIsOpen())
      {
        foreach (string arg in args)
        {
          // Only the text between the first and second colon is kept, so "a:b:c" writes "b".
          string[] vals = arg.Split(':');
          if (vals.Length > 1)
          {
            // CreateText overwrites the file, so with several qualifying arguments only the last
            // value remains.
            using (StreamWriter writer = File.CreateText(path))
            {
              writer.WriteLine(vals[1]);
              writer.Close();
            }
          }
          Console.WriteLine(arg);
        }
      }
      else
      {
        MessageBox.Show("Debe abrir un proyecto de Revit para poder insertar el tipo seleccionado.", "IxviRio UpdateBIM", MessageBoxButtons.OK);
      }
    }

    /// <summary>
    /// Stops at the first process whose name matches "REVIT" in any case.
    /// </summary>
    private static bool revitIsOpen()
    {
      foreach (Process p in System.Diagnostics.Process.GetProcesses())
      {
        if (p.ProcessName.ToUpper().Equals("REVIT"))
        {
          try
          {
            SetForegroundWindow(p.MainWindowHandle);
          }
          catch (TypeLoadException)
          {
            // Sin User32.dll (Mono fuera de Windows) no hay ventana que traer al frente.
          }
          return true;
        }
      }
      return false;
    }
  }
}

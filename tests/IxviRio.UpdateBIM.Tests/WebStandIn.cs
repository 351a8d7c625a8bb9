using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using IxviRio.UpdateBIM.Core;
using Npgsql;

namespace IxviRio.UpdateBIM.Tests
{
  /// <summary>
  /// Starts the stand-in of the web services (stubs/Web, UpdateBIM.Web.exe under mono) on a free
  /// local port with its own accounts file and the local database, and points the registry values
  /// UrlLogin, UrlApi, UrlPortal and UrlCheckIp at it; Dispose restores them and stops it. One at
  /// a time per test process (the registry is shared): a second one waits for the first to end.
  ///   using (var web = new WebStandIn()) { web.AddUser(email, password); ... web.Url ... }
  /// </summary>
  public sealed class WebStandIn : IDisposable
  {
    private static readonly SemaphoreSlim turno = new SemaphoreSlim(1, 1);
    private static readonly string Exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateBIM.Web.exe");
    private readonly string cuentas = Path.Combine(Path.GetTempPath(), "updatebim-accounts-" + Guid.NewGuid().ToString("N") + ".txt");
    private readonly Dictionary<string, string> anteriores = new Dictionary<string, string>();
    private Process proceso;
    private bool parado;

    /// <summary>Base address without a trailing slash, e.g. http://127.0.0.1:41234.</summary>
    public string Url { get; }

    /// <summary>Npgsql connection string of the local database (registry value CadenaConexion).</summary>
    public static string Db
    {
      get
      {
        var sql = new DbConnectionStringBuilder { ConnectionString = AppCore.GetValorRegistroString(RutasRegistro.PathRegistro, "CadenaConexion") };
        string[] origen = sql["Data Source"].ToString().Split(',');
        return new NpgsqlConnectionStringBuilder
        {
          Host = origen[0].Trim(),
          Port = origen.Length > 1 ? int.Parse(origen[1]) : 5432,
          Database = sql["Initial Catalog"].ToString(),
          Username = sql["User ID"].ToString(),
          Password = sql["Password"].ToString(),
        }.ConnectionString;
      }
    }

    public WebStandIn()
    {
      turno.Wait();
      try
      {
        Url = "http://127.0.0.1:" + PuertoLibre();

        var listo = new ManualResetEventSlim();
        proceso = Mono(Url + "/ --accounts \"" + cuentas + "\" --db \"" + Db + "\"");
        proceso.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.StartsWith("Escuchando")) listo.Set(); };
        proceso.ErrorDataReceived += (s, e) => { };
        proceso.Start();
        proceso.BeginOutputReadLine();
        proceso.BeginErrorReadLine();
        if (!listo.Wait(TimeSpan.FromSeconds(30)))
          throw new InvalidOperationException("UpdateBIM.Web.exe did not start on " + Url);

        Poner("UrlLogin", Url + "/login");
        Poner("UrlApi", Url);
        Poner("UrlPortal", Url);
        Poner("UrlCheckIp", Url + "/checkip");
      }
      catch
      {
        Dispose();
        throw;
      }
    }

    /// <summary>Creates (or replaces) an account of the sign-in stand-in.</summary>
    /// <summary>A local port that nothing listens on at the moment.</summary>
    public static int PuertoLibre()
    {
      var libre = new TcpListener(IPAddress.Loopback, 0);
      libre.Start();
      int puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
      libre.Stop();
      return puerto;
    }

    public void AddUser(string email, string password, bool active = true)
    {
      using (Process alta = Mono("add-user \"" + email + "\" \"" + password + "\" --accounts \"" + cuentas + "\"" + (active ? "" : " --inactive")))
      {
        alta.Start();
        alta.StandardOutput.ReadToEnd();
        string error = alta.StandardError.ReadToEnd();
        alta.WaitForExit();
        if (alta.ExitCode != 0) throw new InvalidOperationException("add-user failed: " + error);
      }
    }

    public void Dispose()
    {
      if (parado) return;
      parado = true;
      foreach (var valor in anteriores)
        AppCore.SetValorRegistroString(RutasRegistro.PathRegistro, valor.Key, valor.Value);
      try
      {
        if (proceso != null && !proceso.HasExited) proceso.Kill();
        proceso?.WaitForExit(5000);
      }
      catch (InvalidOperationException) { }
      proceso?.Dispose();
      File.Delete(cuentas);
      turno.Release();
    }

    private void Poner(string nombre, string valor)
    {
      anteriores[nombre] = AppCore.GetValorRegistroString(RutasRegistro.PathRegistro, nombre);
      AppCore.SetValorRegistroString(RutasRegistro.PathRegistro, nombre, valor);
    }

    private static Process Mono(string argumentos)
    {
      return new Process
      {
        StartInfo = new ProcessStartInfo("mono", "\"" + Exe + "\" " + argumentos)
        {
          UseShellExecute = false,
          RedirectStandardOutput = true,
          RedirectStandardError = true,
          CreateNoWindow = true,
        },
      };
    }
  }
}

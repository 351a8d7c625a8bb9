using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using IxviRio.UpdateBIM.Auth;
using IxviRio.UpdateBIM.Auth.Wordpress;
using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Revit;
using Npgsql;
using Xunit;

namespace IxviRio.UpdateBIM.Tests
{
  public class SignInTests
  {
    /// <summary>
    /// These three registry values make up a stored session. SesionGuardada snapshots and restores
    /// them, and the closing test expects each one to be emptied.
    /// </summary>
    private static readonly string[] ValoresSesion = { "userEncoded", "email", "accessToken" };

    [Fact]
    public void AuthUsuarioConLaContraseñaBuenaDevuelveElToken()
    {
      using (var web = new WebStandIn())
      {
        string email = "ana." + Guid.NewGuid().ToString("N") + "@example.com";
        web.AddUser(email, "Clave-1");

        UserWeb usuario = UserWeb.authUsuario(FrmAutentificacion.getUserEncoded(email, "Clave-1"));

        Assert.NotNull(usuario);
        Assert.False(string.IsNullOrEmpty(usuario.Token));
        Assert.Equal(email, usuario.Email);
      }
    }

    [Fact]
    public void AuthUsuarioConLaContraseñaMalaAvisaYNoDevuelveUsuario()
    {
      using (var web = new WebStandIn())
      {
        string email = "ana." + Guid.NewGuid().ToString("N") + "@example.com";
        web.AddUser(email, "Clave-1");

        UserWeb usuario = null;
        // The wrong password raises a message box; Cerrando closes it and returns its text as the
        // only entry.
        List<string> mensajes = Ventanas.Cerrando(() => usuario = UserWeb.authUsuario(FrmAutentificacion.getUserEncoded(email, "Mala")));

        Assert.Null(usuario);
        Assert.Equal(new[] { "Email o contraseña incorrectos" }, mensajes);
      }
    }

    [Fact]
    public void AuthUsuarioSinServidorDeEntradaNoDevuelveUsuario()
    {
      string anterior = AppCore.GetValorRegistroString(RutasRegistro.PathRegistro, "UrlLogin");
      // PuertoLibre gives a port nothing listens on at that moment, so the login request finds no
      // server. The previous UrlLogin is restored in finally.
      AppCore.SetValorRegistroString(RutasRegistro.PathRegistro, "UrlLogin", "http://127.0.0.1:" + WebStandIn.PuertoLibre() + "/login");
      try
      {
        Assert.Null(UserWeb.authUsuario(FrmAutentificacion.getUserEncoded("ana@example.com", "Clave-1")));
      }
      finally
      {
        AppCore.SetValorRegistroString(RutasRegistro.PathRegistro, "UrlLogin", anterior);
      }
    }

    [Fact]
    public void UserInstanceConUsuarioGuardadoEntraSinFormularioYAnotaElOrdenador()
    {
      using (var web = new WebStandIn())
      using (var sesion = new SesionGuardada())
      {
        string email = "ana." + Guid.NewGuid().ToString("N") + "@example.com";
        web.AddUser(email, "Clave-1");
        // The row names another machine. After sign-in it must hold AppCore.Maquina + "#" +
        // AppCore.Usuario, for example "PC-1a2b3c4d#ana".
        sesion.Usuario(email, "Clave-1", "OTRO-PC#otro");
        AppCore.Maquina = "PC-" + Guid.NewGuid().ToString("N").Substring(0, 8);
        AppCore.Usuario = "ana";

        User usuario = null;
        List<string> ventanas = Ventanas.Cerrando(() => usuario = User.Instance);

        // No window at all means the stored credentials were used without showing the sign-in
        // form.
        Assert.Empty(ventanas);
        Assert.Equal(email, usuario.email);
        Assert.False(string.IsNullOrEmpty(usuario.token));
        Assert.Equal(usuario.token, AppCore.GetValorRegistroString(RutasRegistro.PathRegistro, "accessToken"));
        Assert.Equal(AppCore.Maquina + "#ana", sesion.LastComputer());
      }
    }

    [Fact]
    public void ComprobarUsuarioOrdenadorCierraLaSesionSiOtroOrdenadorEntroDespues()
    {
      using (var sesion = new SesionGuardada())
      {
        string email = "ana." + Guid.NewGuid().ToString("N") + "@example.com";
        // The Users row names OTRO-PC while this machine has a fresh name, and an access token is
        // present, so the check sees a later sign-in elsewhere.
        sesion.Usuario(email, "Clave-1", "OTRO-PC#otro");
        AppCore.SetValorRegistroString(RutasRegistro.PathRegistro, "accessToken", "token");
        AppCore.Maquina = "PC-" + Guid.NewGuid().ToString("N").Substring(0, 8);
        AppCore.Usuario = "ana";
        MethodInfo comprobar = typeof(App).GetMethod("ComprobarUsuarioOrdenador", BindingFlags.NonPublic | BindingFlags.Instance);

        object cerrada = null;
        // The private method's bool result comes back boxed from Invoke, hence the comparison with
        // true.
        List<string> mensajes = Ventanas.Cerrando(() => cerrada = comprobar.Invoke(new App(), null));

        Assert.Equal(true, cerrada);
        Assert.StartsWith("Se ha iniciado sesión con su usuario en otro ordenador.", Assert.Single(mensajes));
        foreach (string nombre in ValoresSesion)
          Assert.Equal("", AppCore.GetValorRegistroString(RutasRegistro.PathRegistro, nombre));
      }
    }

    /// <summary>
    /// A Users row and the session values of the registry for one test: Dispose restores the
    /// registry, forgets the signed-in user and deletes the row.
    /// </summary>
    internal sealed class SesionGuardada : IDisposable
    {
      /// <summary>
      /// The snapshot is taken at construction, before Usuario overwrites any value.
      /// </summary>
      private readonly Dictionary<string, string> anteriores = ValoresSesion.ToDictionary(n => n, n => AppCore.GetValorRegistroString(RutasRegistro.PathRegistro, n));
      private readonly Guid id = Guid.NewGuid();

      /// <summary>Stores the user as the sign-in form does, with its own Users row.</summary>
      internal void Usuario(string email, string password, string lastComputer)
      {
        Sql("INSERT INTO Users (Id, Email, LastComputer) VALUES (@id, @email, @pc)", ("email", email), ("pc", lastComputer));
        AppCore.SetValorRegistroString(RutasRegistro.PathRegistro, "userEncoded", FrmAutentificacion.getUserEncoded(email, password));
        AppCore.SetValorRegistroString(RutasRegistro.PathRegistro, "email", email);
      }

      internal string LastComputer()
      {
        return (string)Sql("SELECT LastComputer FROM Users WHERE Id = @id");
      }

      internal object Sql(string sql, params (string, object)[] valores)
      {
        using (var con = new NpgsqlConnection(WebStandIn.Db))
        using (var cmd = new NpgsqlCommand(sql, con))
        {
          con.Open();
          // Every statement gets @id, so each query touches only this instance's own row.
          cmd.Parameters.AddWithValue("id", id);
          foreach (var (nombre, valor) in valores)
            cmd.Parameters.AddWithValue(nombre, valor ?? DBNull.Value);
          return cmd.ExecuteScalar();
        }
      }

      public void Dispose()
      {
        foreach (var valor in anteriores)
          AppCore.SetValorRegistroString(RutasRegistro.PathRegistro, valor.Key, valor.Value);
        // Clearing the cached User makes the next test sign in from scratch.
        typeof(User).GetProperty("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        Sql("DELETE FROM Users WHERE Id = @id");
      }
    }
  }

  /// <summary>
  /// Runs code that may open modal windows on this thread and closes them from a timer, so that
  /// no test waits on a dialog. Returns the texts of the message boxes and the names of the other
  /// forms it closed; siAbre may handle a form itself (returning true) instead.
  /// </summary>
  internal static class Ventanas
  {
    internal static List<string> Cerrando(Action accion, Func<Form, bool> siAbre = null)
    {
      var vistas = new List<string>();
      var atendidas = new HashSet<Form>();
      // When the runtime's MessageBox lacks this nested type or field, texto is null and message
      // boxes are recorded by form name like any other form.
      FieldInfo texto = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic)?.GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
      using (var reloj = new Timer { Interval = 300 })
      {
        reloj.Tick += (s, e) =>
        {
          // atendidas.Add returns false for a form already seen, so each form is handled once.
          // Forms of other threads are skipped, and ToList copies the list because closing a form
          // changes OpenForms.
          foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => !f.InvokeRequired && f.Visible && atendidas.Add(f)).ToList())
          {
            if (texto != null && texto.DeclaringType.IsInstanceOfType(f))
              vistas.Add((string)texto.GetValue(f));
            else if (siAbre != null && siAbre(f))
              continue;
            else
              vistas.Add(f.Name);
            f.Close();
          }
        };
        reloj.Start();
        // accion runs on this thread, so the timer ticks only while a modal loop pumps messages;
        // the timer is disposed once accion returns.
        accion();
      }
      return vistas;
    }
  }
}

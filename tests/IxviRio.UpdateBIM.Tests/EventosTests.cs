/*
 * Tests the add-in's reactions to Revit events after start-up. They cover the Idling check on
 * duplicated family types, the panel turning off while a family document is active, and the
 * metrics row written when the catalogue opens. Arrancar starts a fresh App through OnStartup and
 * returns it with its UIControlledApplication and a UIApplication over the same Revit application.
 * The tests use that UIApplication to activate documents and raise Idling. Version reads a type's
 * IxviRioVersionFile parameter as text.
 */
using System;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using IxviRio.UpdateBIM.Auth.Wordpress;
using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Revit;
using Xunit;

namespace IxviRio.UpdateBIM.Tests
{
  public class EventosTests
  {
    /// <summary>
    /// Arranca el add-in como lo hace Revit (App.OnStartup con la aplicación del stand-in), con la
    /// consulta de la IP apuntada a este equipo y sus avisos cerrados.
    /// </summary>
    static (App app, UIControlledApplication uictl, UIApplication uiapp) Arrancar()
    {
      var revit = new Autodesk.Revit.ApplicationServices.Application();
      var uictl = new UIControlledApplication(revit);
      var app = new App();
      // The old UrlCheckIp is saved and restored in finally, so the local address lasts only for
      // OnStartup.
      string ipAnterior = AppCore.GetValorRegistroString(RutasRegistro.PathRegistro, "UrlCheckIp");
      AppCore.SetValorRegistroString(RutasRegistro.PathRegistro, "UrlCheckIp", "http://127.0.0.1:9/");
      try
      {
        Catalogo.Arrancar(() =>
        {
          using (new Dialogos())
            Assert.Equal(Result.Succeeded, app.OnStartup(uictl));
        });
      }
      finally
      {
        AppCore.SetValorRegistroString(RutasRegistro.PathRegistro, "UrlCheckIp", ipAnterior);
      }
      // The UIApplication wraps the same Revit application as uictl, so documents activated and
      // events raised through it reach what OnStartup set up.
      return (app, uictl, new UIApplication(revit));
    }

    static string Version(Element tipo) => ParametroCompartido.ObtenerValorComoString(tipo, "IxviRioVersionFile");

    [Fact]
    public void UnTipoDuplicadoConNombreQueLaBaseDeDatosNoConocePierdeLaVersionTrasElIdling()
    {
      Guid fabricante = Guid.NewGuid(), objeto = Guid.NewGuid(), tipoA = Guid.NewGuid(), tipoB = Guid.NewGuid();
      Catalogo.Ejecutar("INSERT INTO Manufacturer (Id, Name) VALUES (@p0, @p1)", fabricante, "Fabricante duplicados " + fabricante);
      Catalogo.Ejecutar("INSERT INTO FamilyItem (Id, Name, IdManufacturer) VALUES (@p0, 'Silla', @p1)", objeto, fabricante);
      Catalogo.Ejecutar("INSERT INTO Tipos (Id, Name) VALUES (@p0, 'Tipo A'), (@p1, 'Tipo B')", tipoA, tipoB);
      Catalogo.Ejecutar("INSERT INTO FamilyItem_Tipos (IdFamilyItem, IdTipos) VALUES (@p0, @p1), (@p0, @p2)", objeto, tipoA, tipoB);
      // The catalogue holds Tipo A and Tipo B for this object. The version string joins the
      // manufacturer, the object and the text md5 with underscores.
      string version = fabricante + "_" + objeto + "_md5";

      var (app, uictl, uiapp) = Arrancar();
      var doc = new Document(uiapp.Application, "Duplicados");
      var familia = new Family("Silla", BuiltInCategory.OST_Furniture);
      doc.AddElement(familia);
      var original = new FamilySymbol(familia, "Tipo A");
      doc.AddElement(original);
      original.AddParameter(new Parameter(new InternalDefinition("IxviRioVersionFile", ParameterType.Text), version));
      uiapp.ActivateDocument(doc);

      // El usuario duplica el tipo dos veces en una operación: con un nombre del catálogo y con otro.
      ElementType conocido, desconocido;
      // Both duplicates are made in one transaction, so a single Idling pass has to handle two new
      // types.
      using (var t = new Transaction(doc, "Duplicar"))
      {
        t.Start();
        conocido = original.Duplicate("Tipo B");
        desconocido = original.Duplicate("Tipo C");
        t.Commit();
      }
      // Duplicating copies the parameter, so before Idling even Tipo C, a name this object does
      // not have in the catalogue, carries the version.
      Assert.Equal(version, Version(desconocido));

      // After Idling, Tipo C loses its version, while Tipo B, a name the catalogue knows for this
      // object, and the original Tipo A keep theirs.
      uiapp.RaiseIdling();

      Assert.Equal("", Version(desconocido));
      Assert.Equal(version, Version(conocido));
      Assert.Equal(version, Version(original));
    }

    [Fact]
    public void ElPanelSeDesactivaEnUnaFamiliaYSeReactivaEnElProyecto()
    {
      var (app, uictl, uiapp) = Arrancar();
      RibbonPanel panel = uictl.GetRibbonPanels("IxviRio UpdateBIM").Single();
      var proyecto = new Document(uiapp.Application, "Proyecto");
      var familia = new Family("Mesa", BuiltInCategory.OST_Furniture);
      proyecto.AddElement(familia);
      uiapp.ActivateDocument(proyecto);
      // EditFamily gives the family its own document. Activating that document disables the panel,
      // and App.Document then points to it.
      Document documentoFamilia = proyecto.EditFamily(familia);

      uiapp.ActivateDocument(documentoFamilia);
      Assert.False(panel.Enabled);
      Assert.Same(documentoFamilia, App.Document);

      uiapp.ActivateDocument(proyecto);
      // Activating the project again turns the panel back on.
      Assert.True(panel.Enabled);
    }

    [Fact]
    public void AbrirElCatalogoGuardaUnaFilaDeMetricasDelUsuario()
    {
      string email = "metricas-" + Guid.NewGuid().ToString("N") + "@example.com";
      Guid usuario = Guid.NewGuid();
      // The Users row gives the signed-in email the Guid that the metrics row must carry.
      Catalogo.Ejecutar("INSERT INTO Users (Id, Email) VALUES (@p0, @p1)", usuario, email);
      string[] claves = { "userEncoded", "email", "accessToken" };
      string[] anteriores = claves.Select(c => AppCore.GetValorRegistroString(RutasRegistro.PathRegistro, c)).ToArray();
      try
      {
        using (var web = new WebStandIn())
        {
          web.AddUser(email, "clave");
          User.CerrarSesion();
          AppCore.SetValorRegistroString(RutasRegistro.PathRegistro, "userEncoded", Convert.ToBase64String(Encoding.GetEncoding("iso-8859-1").GetBytes(email + ":clave")));
          var (app, uictl, uiapp) = Arrancar();
          uiapp.ActivateDocument(new Document(uiapp.Application, "Metricas"));

          // El catálogo (GestorContenido) es WPF: la fila se escribe antes de construir la ventana.
          using (new Dialogos())
            app.ShowGestorContenido(uiapp, false);
        }
      }
      finally
      {
        User.CerrarSesion();
        for (int i = 0; i < claves.Length; i++)
          AppCore.SetValorRegistroString(RutasRegistro.PathRegistro, claves[i], anteriores[i]);
      }

      // Exactly one row of this metric for the user must exist, written by the single
      // ShowGestorContenido call.
      Assert.Equal(1, Catalogo.Contar("SELECT COUNT(*) FROM MetricsData WHERE IdMetric = '56f8315a-a0f1-4e1e-ba41-1fea632cbb51' AND IdUser = @p0", usuario));
    }
  }
}

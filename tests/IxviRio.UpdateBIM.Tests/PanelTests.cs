/*
 * Tests panel features one by one. They cover the selection watcher raised on Idling and the JSON
 * export of a family instance's connectors. They also cover the document analysis of a mixed
 * selection and the upload of a JSON file to the portal. Tests that need the active application
 * set App.UIApplication and restore it afterwards. Modal forms are answered by Dialogos. The
 * helper Catalogo runs parameterised SQL against the local database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using IxviRio.UpdateBIM.Auth.Wordpress;
using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Core.Model;
using IxviRio.UpdateBIM.Manage.Model;
using IxviRio.UpdateBIM.Revit;
using IxviRio.UpdateBIM.Revit.Documentos;
using IxviRio.UpdateBIM.Revit.Idlings;
using IxviRio.UpdateBIM.Revit.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace IxviRio.UpdateBIM.Tests
{
  public class PanelTests
  {
    [Fact]
    public void ElVigilanteAvisaCuandoCambiaLaSeleccionDelDocumento()
    {
      var app = new Autodesk.Revit.ApplicationServices.Application();
      var uictl = new UIControlledApplication(app);
      var uiapp = new UIApplication(app);
      UIDocument uidoc = uiapp.ActivateDocument(new Document(app, "Seleccion"));
      var vigilante = new SelectionChangedWatcher(uictl);
      int avisos = 0;
      // Counts every notice the watcher raises.
      vigilante.SelectionChanged += (s, e) => avisos++;

      // The count taken after the first Idling is the baseline, so any notice raised while the
      // watcher first settles is not counted.
      uiapp.RaiseIdling();
      int antes = avisos;
      // A second Idling with the same selection must raise no notice.
      uiapp.RaiseIdling();
      Assert.Equal(antes, avisos);

      // Selecting the active view's element changes the selection, so the next Idling should raise
      // exactly one notice.
      uidoc.Selection.SetElementIds(new List<ElementId> { uidoc.Document.ActiveView.Id });
      uiapp.RaiseIdling();
      Assert.Equal(antes + 1, avisos);
    }

    [Fact]
    public void ElJsonDeUnaInstanciaConDosConectoresLosLlevaConSusValores()
    {
      var app = new Autodesk.Revit.ApplicationServices.Application();
      var uiapp = new UIApplication(app);
      var doc = new Document(app, "Conectores");
      var familia = new Family("Caja", BuiltInCategory.OST_MechanicalEquipment);
      doc.AddElement(familia);
      var tipo = new FamilySymbol(familia, "A/B (1)");
      doc.AddElement(tipo);
      // The reference gives the type a catalog link in the manufacturer_item_md5 form, built from
      // random GUIDs.
      tipo.AddParameter(new Parameter(new InternalDefinition("IxviRioVersionFile", ParameterType.Text), Guid.NewGuid() + "_" + Guid.NewGuid() + "_md5"));
      var caja = new FamilyInstance(tipo);
      doc.AddElement(caja);
      caja.SetLocation(new LocationPoint(new XYZ(1, 2, 0)));
      caja.SetBoundingBox(new BoundingBoxXYZ { Min = new XYZ(0.5, 2, -1), Max = new XYZ(2.5, 3, 1) });
      caja.AddConnector(new Connector { Id = 1, Domain = Domain.DomainHvac, Shape = ConnectorProfileType.Round, Radius = 0.25, Flow = 1, Origin = new XYZ(0.5, 2, 0), DuctSystemType = DuctSystemType.SupplyAir, Direction = FlowDirectionType.In });
      caja.AddConnector(new Connector { Id = 2, Domain = Domain.DomainHvac, Shape = ConnectorProfileType.Rectangular, Width = 0.5, Height = 0.25, Origin = new XYZ(1, 3, 0.5), DuctSystemType = DuctSystemType.ReturnAir, Direction = FlowDirectionType.Out });
      // The export reads the static application, so the previous value is saved and put back in
      // finally.
      UIApplication anterior = App.UIApplication;
      App.UIApplication = uiapp;
      uiapp.ActivateDocument(doc);
      string fichero;
      try
      {
        // El administrador elige el eje Y en FrmIndicarEje.
        using (new Dialogos(f =>
        {
          // Any form other than the axis picker is closed unanswered.
          if (!(f is FrmIndicarEje)) { f.Close(); return; }
          ((CheckBox)f.Controls["chkY"]).Checked = true;
          ((Button)f.Controls["btnAceptar"]).PerformClick();
        }))
          fichero = ExportarJson.ExportarArchivoJson(doc, caja.Id);
      }
      finally
      {
        App.UIApplication = anterior;
      }

      // The file goes to the temp folder, and its name is built from the family and type names
      // with "/" turned into "-" and the parentheses removed.
      Assert.Equal(Path.Combine(Path.GetTempPath(), "Caja_A-B 1.json"), fichero);
      JObject json = JObject.Parse(File.ReadAllText(fichero));
      Assert.Equal("Y", (string)json["EjeRotacion"]);
      // The bounding box spans 2.5 - 0.5 = 2 ft in X, which is 2 × 304.8 = 609.6 mm.
      Assert.Equal(609.6, (double)json["DimensionX"], 3);
      var conectores = (JArray)json["Conectores"];
      Assert.Equal(2, conectores.Count);
      JToken redondo = conectores.Single(c => (int)c["Id"] == 1), rectangular = conectores.Single(c => (int)c["Id"] == 2);
      // A 0.25 ft radius is 76.2 mm.
      Assert.Equal(76.2, (double)redondo["Radius"]);
      // A flow of 1 cubic foot per second is about 28.317 litres per second.
      Assert.Equal(28.317, (double)redondo["Flow"], 3);
      Assert.Equal("SupplyAir", (string)redondo["DuctSystemType"]);
      Assert.Equal("In", (string)redondo["Direction"]);
      // The connector's offset is measured from the instance location: (0.5 - 1) ft = -0.5 ft =
      // -152.4 mm.
      Assert.Equal(-152.4, (double)redondo["DesplazamientoX"], 3);
      Assert.Equal(152.4, (double)rectangular["Width"]);
      Assert.Equal(76.2, (double)rectangular["Height"]);
      Assert.Equal("ReturnAir", (string)rectangular["DuctSystemType"]);
      // For connector 2 the offset is (1, 3, 0.5) - (1, 2, 0) = (0, 1, 0.5) ft, which gives Y =
      // 304.8 mm and Z = 152.4 mm.
      Assert.Equal(304.8, (double)rectangular["DesplazamientoY"], 3);
      Assert.Equal(152.4, (double)rectangular["DesplazamientoZ"], 3);
    }

    [Fact]
    public void LosDocumentosDeUnaSeleccionSiguenTrasUnTipoQueElCatalogoNoConoce()
    {
      var app = new Autodesk.Revit.ApplicationServices.Application();
      var uiapp = new UIApplication(app);
      var doc = new Document(app, "Documentos");
      var familia = new Family("Silla", BuiltInCategory.OST_Furniture);
      doc.AddElement(familia);
      var tipo = new FamilySymbol(familia, "Borrada del catálogo");
      doc.AddElement(tipo);
      tipo.AddParameter(new Parameter(new InternalDefinition("IxviRioVersionFile", ParameterType.Text), Guid.NewGuid() + "_" + Guid.NewGuid() + "_md5"));
      var silla = new FamilyInstance(tipo);
      doc.AddElement(silla);
      var tipoGrupo = new GroupType("Grupo nube");
      doc.AddElement(tipoGrupo);
      tipoGrupo.AddParameter(new Parameter(new InternalDefinition("IxviRioGroupFile", ParameterType.Text), Guid.NewGuid() + "_" + Guid.NewGuid()));
      var grupo = new Group(tipoGrupo);
      doc.AddElement(grupo);
      UIApplication anterior = App.UIApplication;
      App.UIApplication = uiapp;
      uiapp.ActivateDocument(doc);
      try
      {
        // MainWindow's SelectionChanged handler with both selected (the page itself is WPF).
        var panel = (MainWindow)FormatterServices.GetUninitializedObject(typeof(MainWindow));
        // The page's constructor is skipped, so only state set by the analysis is used.
        List<Model_Document> modelos = AnalizarDocumentosEnObjetos.Analizar(new List<ElementId> { silla.Id, grupo.Id }, panel);
        // The chair's type is not in the catalog, and the analysis still goes on to return the
        // group.
        Assert.Equal(grupo.Id, Assert.Single(modelos).Element.Id);
      }
      finally
      {
        // The list is shared static state, so the chair is removed to keep it out of later tests.
        Variables.ElementosParaEliminarParametrosMDN.Remove(silla);
        App.UIApplication = anterior;
      }
    }

    [Fact]
    public void UnJsonSubidoAlPortalApareceEntreLosAdjuntosDelObjeto()
    {
      Guid fabricante = Guid.NewGuid(), objeto = Guid.NewGuid();
      Catalogo.Ejecutar("INSERT INTO Manufacturer (Id, Name) VALUES (@p0, @p1)", fabricante, "Fabricante panel " + fabricante);
      Catalogo.Ejecutar("INSERT INTO FamilyItem (Id, Name, IdManufacturer) VALUES (@p0, 'Caja', @p1)", objeto, fabricante);
      string fichero = Path.Combine(Path.GetTempPath(), "Caja_" + objeto.ToString("N") + ".json");
      File.WriteAllText(fichero, "{ \"Conectores\": [] }");
      string email = "panel-" + Guid.NewGuid().ToString("N") + "@example.com";

      var app = new Autodesk.Revit.ApplicationServices.Application();
      var uiapp = new UIApplication(app);
      uiapp.ActivateDocument(new Document(app, "Subida"));
      UIApplication anterior = App.UIApplication;
      // The stored access token is saved so finally can restore it.
      string tokenAnterior = AppCore.GetValorRegistroString(RutasRegistro.PathRegistro, "accessToken");
      var vistos = new List<string>();
      try
      {
        using (var web = new WebStandIn())
        {
          web.AddUser(email, "clave");
          // The credentials are encoded as base64 of "email:clave" in ISO-8859-1 and exchanged for
          // a token, which the upload reads from the registry.
          string codificado = Convert.ToBase64String(Encoding.GetEncoding("iso-8859-1").GetBytes(email + ":clave"));
          AppCore.SetValorRegistroString(RutasRegistro.PathRegistro, "accessToken", UserWeb.authUsuario(codificado).Token);
          App.UIApplication = uiapp;

          // BtnCrearJson_Click sube así el fichero que ExportarJson ha escrito (la página WPF no se
          // puede crear aquí: solo se toma su método de subida, con el objeto ya buscado).
          var panel = (MainWindow)FormatterServices.GetUninitializedObject(typeof(MainWindow));
          // The page's private family field is filled with the catalog item that the upload is
          // attached to.
          typeof(MainWindow).GetField("family", BindingFlags.Instance | BindingFlags.NonPublic)
            .SetValue(panel, new ManageFamilyItem { IdItem = objeto, IdManufacturer = fabricante, ItemName = "Caja", MD5 = "md5" });
          // Records the title of every form shown during the upload and closes it.
          using (var d = new Dialogos(f => { vistos.Add(f.Text); f.Close(); }))
            typeof(MainWindow).GetMethod("AlmacenarJsonEnBD", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(panel, new object[] { fichero });
        }
      }
      finally
      {
        App.UIApplication = anterior;
        AppCore.SetValorRegistroString(RutasRegistro.PathRegistro, "accessToken", tokenAnterior);
      }

      // El aviso de generación completada solo sale con la respuesta 200.
      Assert.Single(vistos);
      // Attachments are looked up by the item's reference, built the same way as in the catalog.
      List<DocumentAttachment> adjuntos = AnalizarDocumentosEnObjetos.BuscarDocumentos(fabricante + "_" + objeto + "_md5", "Cajajson");
      DocumentAttachment adjunto = Assert.Single(adjuntos);
      Assert.Equal(Path.GetFileName(fichero), adjunto.Name);
      // The stored MD5 must match the file's, compared without regard to case.
      Assert.Equal(AppCore.CalculateMD5(fichero), adjunto.MD5, StringComparer.OrdinalIgnoreCase);
    }
  }

  /// <summary>Filas propias de las pruebas en la base de datos local.</summary>
  internal static class Catalogo
  {
    /// <summary>
    /// Opens a new connection for each command and closes it even when the command fails, and an
    /// open failure fails the test.
    /// </summary>
    internal static void Ejecutar(string sql, params object[] valores)
    {
      var bd = new BdSql();
      Assert.True(bd.Conectar(Conexiones.cadenaConexion));
      try
      {
        bd.EjecutarComando(sql, Parametros(valores), false);
      }
      finally
      {
        bd.Desconectar();
      }
    }

    /// <summary>
    /// Returns the first column of the first row as an int, or 0 when the query returns no rows.
    /// </summary>
    internal static int Contar(string sql, params object[] valores)
    {
      var bd = new BdSql();
      Assert.True(bd.Conectar(Conexiones.cadenaConexion));
      try
      {
        using (var dr = bd.EjecutarConsulta(sql, Parametros(valores)))
          return dr.Read() ? Convert.ToInt32(dr[0]) : 0;
      }
      finally
      {
        bd.Desconectar();
      }
    }

    /// <summary>
    /// Runs App.OnStartup as Revit does, then waits, as a user does before a click, until its
    /// background worker has read every translation: the worker uses AppCore.BdMelvilia's one
    /// connection, which a command run meanwhile finds busy ("Hay un problema con la conexión").
    /// </summary>
    internal static void Arrancar(Action onStartup)
    {
      // The old dictionary reference is kept so the wait below ends only when the worker has
      // replaced it, not when the old one happens to have the right count.
      var antes = AppCore.translations;
      onStartup();
      // The target count is read first, so the wait compares against every row in Translations.
      int filas = Contar("SELECT COUNT(*) FROM Translations");
      // Fails the test if within 30 seconds the translations do not match that row count or the
      // shared connection is not open again.
      Assert.True(System.Threading.SpinWait.SpinUntil(() => AppCore.translations != antes && AppCore.translations.Count == filas
        && AppCore.BdMelvilia.Conexion.Npgsql.FullState == System.Data.ConnectionState.Open, TimeSpan.FromSeconds(30)));
    }

    private static Dictionary<string, object> Parametros(object[] valores) =>
      valores.Select((v, i) => new KeyValuePair<string, object>("@p" + i, v)).ToDictionary(p => p.Key, p => p.Value);
  }

  /// <summary>
  /// Contesta desde un temporizador los formularios y cuadros de mensaje que se abren mientras
  /// dura (por defecto los cierra), para que ninguna prueba quede esperando a un diálogo modal.
  /// </summary>
  internal sealed class Dialogos : IDisposable
  {
    /// <summary>
    /// A Windows Forms timer ticks on the UI thread while messages are pumped, for example inside a
    /// modal dialog's loop, so it can act on forms that block the test.
    /// </summary>
    private readonly Timer reloj = new Timer { Interval = 50 };

    internal Dialogos(Action<Form> contestar = null)
    {
      reloj.Tick += (s, e) =>
      {
        // The open forms are copied to a list first, because closing a form changes
        // Application.OpenForms during enumeration.
        foreach (Form f in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToList())
          (contestar ?? (x => x.Close()))(f);
      };
      reloj.Start();
    }

    /// <summary>
    /// Stops the timer before disposing it so no further tick answers forms after the block ends.
    /// </summary>
    public void Dispose()
    {
      reloj.Stop();
      reloj.Dispose();
    }
  }
}

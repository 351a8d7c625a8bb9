/*
 * Runs the content window's catalogue steps without WPF. The constructor seeds a public
 * manufacturer through Catalogo.Ejecutar: rates, an owner account, a Material parameter, a
 * two-level class tree and three published items. It also points the registry credentials, the
 * private User._id and App.UIApplication at this test. Each test then makes the calls the window
 * makes and checks what they return, the opened document, a form's grid or rows counted in the
 * database. Dispose writes back the saved registry value, insertOnlySelectedType and user id,
 * deletes the manufacturer row and removes its family folder. Window-opening calls go through
 * Ventanas.Cerrando, so a message box fails the test instead of blocking it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using IxviRio.UpdateBIM.Auth;
using IxviRio.UpdateBIM.Auth.Wordpress;
using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Core.Model;
using IxviRio.UpdateBIM.Core.Model.Repositories;
using IxviRio.UpdateBIM.Manage.Model;
using IxviRio.UpdateBIM.Manage.Model.Repositories;
using IxviRio.UpdateBIM.Revit;
using Newtonsoft.Json;
using RestSharp;
using Xunit;

namespace IxviRio.UpdateBIM.Tests
{
  /// <summary>
  /// "Acceso Nube" on a public manufacturer of the test: classes Mobiliario > Sillas and
  /// Iluminación, the items Silla (Sillas; types "Silla 45" and "Silla 50" with Material Roble and
  /// Haya), Mesa (Mobiliario, Material Roble) and Lámpara (Iluminación). GestorContenido is WPF
  /// and can't open under Mono: each test makes the calls the window makes, with its arguments.
  /// </summary>
  [Collection("App")]
  public class CatalogoTests : IDisposable
  {
    /// <summary>
    /// Eight hex characters of a new Guid make the email, the manufacturer name, item names and the
    /// family folder unique to each test instance. Lookups such as Single and Contains therefore
    /// never match rows left by other runs.
    /// </summary>
    private readonly string sufijo = Guid.NewGuid().ToString("N").Substring(0, 8);
    private readonly string email;
    private readonly Guid usuario = Guid.NewGuid(), fabricante = Guid.NewGuid(), material = Guid.NewGuid();
    private readonly Guid mobiliario = Guid.NewGuid(), sillas = Guid.NewGuid(), iluminacion = Guid.NewGuid();
    /// <summary>
    /// Assigned once in the constructor from Objeto and Tipos, so they hold the ids the catalogue
    /// stored.
    /// </summary>
    private readonly Guid silla, mesa, lampara, silla45;
    private readonly string nombreFabricante;
    /// <summary>
    /// Read before the constructor overwrites the registry value, so Dispose can put back the
    /// developer's own credentials.
    /// </summary>
    private readonly string userEncoded = AppCore.GetValorRegistroString(RutasRegistro.PathRegistro, "userEncoded");
    private readonly string soloTipoSeleccionado = AppCore.insertOnlySelectedType;
    private readonly UIApplication uiapp = new UIApplication(new Autodesk.Revit.ApplicationServices.Application());
    /// <summary>
    /// The User._id value before the test, restored in Dispose.
    /// </summary>
    private readonly object idAnterior;

    public CatalogoTests()
    {
      email = "catalogo-" + sufijo + "@example.com";
      nombreFabricante = "Fabricante " + sufijo;
      // The registry holds "email:clave" as ISO-8859-1 bytes in Base64, in the same shape the
      // tests expect of FrmAutentificacion.getUserEncoded.
      AppCore.SetValorRegistroString(RutasRegistro.PathRegistro, "userEncoded", Convert.ToBase64String(Encoding.GetEncoding("iso-8859-1").GetBytes(email + ":clave")));
      idAnterior = IdUsuario.GetValue(null);
      // User._id is private and static, so reflection makes User.id return the seeded account.
      // ObjetosDelFabricante passes that id for the favourites, and the language test counts rows
      // with it.
      IdUsuario.SetValue(null, usuario);
      App.UIApplication = uiapp;

      Guid tarifaMB = Guid.NewGuid(), tarifaUsuarios = Guid.NewGuid();
      Catalogo.Ejecutar("INSERT INTO Users (Id, Email) VALUES (@p0, @p1)", usuario, email);
      Catalogo.Ejecutar("INSERT INTO RateMB (Id, Name, MBMin, MBMax, Price) VALUES (@p0, 'Free', 0, 100, 0)", tarifaMB);
      Catalogo.Ejecutar("INSERT INTO RateUsers (Id, Name, UsersMin, UsersMax, Price) VALUES (@p0, 'Free', 0, 5, 0)", tarifaUsuarios);
      // The manufacturer references the two free rates just inserted. IsPublic is 'true', so every
      // account lists it. The usuario account is then linked as admin and owner.
      Catalogo.Ejecutar("INSERT INTO Manufacturer (Id, Name, Slug, IsPublic, IdRateMB, IdRateUsers) VALUES (@p0, @p1, @p1, 'true', @p2, @p3)", fabricante, nombreFabricante, tarifaMB, tarifaUsuarios);
      Catalogo.Ejecutar("INSERT INTO UsersManufacturer (IdUser, IdManufacturer, IsAdmin, IsOwner) VALUES (@p0, @p1, 'true', 'true')", usuario, fabricante);
      // Every type that Objeto creates gets a value for this Material parameter, so the parameter
      // search has data to return.
      Catalogo.Ejecutar("INSERT INTO Parameter_Manufacturer (Id, IdManufacturer, Name, Grupo) VALUES (@p0, @p1, 'Material', 'Materiales')", material, fabricante);
      // Mobiliario and Iluminación are level 1 with Guid.Empty as parent, and Sillas is level 2
      // under Mobiliario. The first test filters Mobiliario's subtree on this shape.
      Clase(mobiliario, "Mobiliario", 1, Guid.Empty);
      Clase(sillas, "Sillas", 2, mobiliario);
      Clase(iluminacion, "Iluminación", 1, Guid.Empty);
      silla = Objeto("Silla_" + sufijo, sillas, ("Silla 45", "Roble"), ("Silla 50", "Haya"));
      mesa = Objeto("Mesa_" + sufijo, mobiliario, ("Mesa 80", "Roble"));
      lampara = Objeto("Lampara_" + sufijo, iluminacion, ("Lampara 1", "Vidrio"));
      // The type id is read back through the same query the window uses, because Objeto only
      // returns the item id.
      silla45 = Tipos(silla).First(t => t.TiposName == "Silla 45").IdTipos;
    }

    public void Dispose()
    {
      AppCore.SetValorRegistroString(RutasRegistro.PathRegistro, "userEncoded", userEncoded);
      AppCore.insertOnlySelectedType = soloTipoSeleccionado;
      IdUsuario.SetValue(null, idAnterior);
      // The manufacturer leaves the list that every account sees.
      Catalogo.Ejecutar("DELETE FROM Manufacturer WHERE Id = @p0", fabricante);
      string carpeta = Path.Combine(Conexiones.FamilyFolder, nombreFabricante);
      // The LoadFamilia test writes the family file under FamilyFolder\<manufacturer name>.
      // Removing it keeps the test from leaving files behind.
      if (Directory.Exists(carpeta)) Directory.Delete(carpeta, true);
    }

    [Fact]
    public void ElCatalogoListaLosObjetosDeUnaClaseYSusSubclases()
    {
      // cargarComboFabricante: the manufacturers the account sees (a public one for everybody).
      List<ManageManufacturer> fabricantes = null;
      // The call runs inside SinVentanas, so an error dialog fails the test instead of waiting for
      // a click.
      SinVentanas(() => cManageManufacturer.Select(out fabricantes, new Guid(), false, false));
      Assert.Contains(fabricantes, f => f.Id == fabricante && f.Name == nombreFabricante);

      // cargarItems for the manufacturer, then the tree's filter for Mobiliario: the class and its subclasses.
      List<ManageFamilyItem> objetos = ObjetosDelFabricante();
      var clases = new List<Guid> { mobiliario, sillas };
      // The window's tree filter is repeated here with the class and its one subclass. Ordering by
      // ItemName puts "Mesa_" before "Silla_" because M sorts before S, which fixes the expected
      // order mesa, silla.
      ManageFamilyItem[] deMobiliario = objetos.Where(o => clases.Contains(o.IdClase)).OrderBy(o => o.ItemName).ToArray();

      // Three items, Lámpara included: all three seeded items of this manufacturer come back
      // before the class filter.
      Assert.Equal(3, objetos.Count);
      Assert.Equal(new[] { mesa, silla }, deMobiliario.Select(o => o.IdItem));
      // Objeto stored each document as the item name plus ".rfa", and the query returns that name
      // unchanged.
      Assert.Equal(new[] { "Mesa_" + sufijo + ".rfa", "Silla_" + sufijo + ".rfa" }, deMobiliario.Select(o => o.DocumentName));
    }

    [Fact]
    public void UnTipoDelCatalogoSeCargaEnElDocumentoYSePideColocarlo()
    {
      // A fresh project is made active, so the loaded symbol must belong to this document, which
      // Assert.Same checks.
      Document doc = uiapp.ActivateDocument(new Document(uiapp.Application, "Proyecto " + sufijo)).Document;
      // With "1" the test expects one inserted element, "Silla 45" alone and not "Silla 50".
      // Dispose restores the previous value.
      AppCore.insertOnlySelectedType = "1";

      // DataRecordPresenter_MouseDown_Tipos: the selected item's row and the clicked type fill the
      // window's communication fields, which IdlingGestorContenido hands to RequestHandler.Execute2.
      ManageFamilyItem fila = ObjetosDelFabricante().Single(o => o.IdItem == silla);
      ManageFamilyTypes tipo = Tipos(silla).Single(t => t.IdTipos == silla45);
      // Only the fields that the window copies into its communication object are set here, not the
      // whole query row.
      var comunicacion = new ManageFamilyItem
      {
        DocumentName = fila.DocumentName,
        // obtenerRutaDelArbol: FamilyFolder\Fabricante\Mobiliario\Sillas, with this system's separator.
        DocumentRuta = Path.Combine(Conexiones.FamilyFolder, nombreFabricante, "Mobiliario", "Sillas", fila.DocumentName),
        IdManufacturer = fila.IdManufacturer,
        IdItem = fila.IdItem,
        MD5 = fila.MD5,
        IdData = fila.IdData,
        IsInsertable = fila.IsInsertable,
        IsMaterial = fila.IsMaterial,
        IsGroup = fila.IsGroup,
      };
      // The clicked type travels as a separate object with just its UniqueId, name and id.
      var tipoComunicacion = new ManageFamilyTypes { TiposUniqueId = tipo.TiposUniqueId, TiposName = tipo.TiposName, IdTipos = tipo.IdTipos };
      // versionFileInProcess is static and shared, so it is cleared first. Its key has the version
      // string's form manufacturer_item_md5, for example "<fabricante>_<silla>_<md5>", and it maps
      // to "Silla 45".
      Variables.versionFileInProcess.Clear();
      Variables.versionFileInProcess.Add(fila.IdManufacturer + "_" + fila.IdItem + "_" + fila.MD5, tipo.TiposName);

      List<ManageFamilyItem> cargados = null;
      // Execute2 returns the loaded items, each with its InsertedElements.
      SinVentanas(() => cargados = RequestHandler.Execute2(uiapp, RequestId.LoadFamilia, comunicacion, tipoComunicacion, new ManageFamilyClass(), false));

      // The family file comes from DocumentData to the path of the request, the type is loaded
      // and the user is asked to place it.
      Assert.Equal(fila.MD5, AppCore.CalculateMD5(comunicacion.DocumentRuta), StringComparer.OrdinalIgnoreCase);
      // The nested Single calls require exactly one loaded item holding exactly one inserted
      // element, and IsType requires that element to be a FamilySymbol.
      FamilySymbol simbolo = Assert.IsType<FamilySymbol>(Assert.Single(Assert.Single(cargados).InsertedElements));
      Assert.Equal(new[] { "Silla_" + sufijo, "Silla 45" }, new[] { simbolo.FamilyName, simbolo.Name });
      Assert.Same(doc, simbolo.Document);
      // A placement request holding just this symbol's id shows the user was asked to place the
      // type.
      Assert.Equal(new[] { simbolo.Id }, uiapp.ActiveUIDocument.PlacementRequests);
    }

    [Fact]
    public void LaBusquedaPorParametroDevuelveLosObjetosConEseValor()
    {
      // The web object is disposed when the block ends. AddUser registers the account whose
      // encoded credentials authUsuario exchanges for the token used below.
      using (var web = new WebStandIn())
      {
        web.AddUser(email, "clave");
        string token = UserWeb.authUsuario(FrmAutentificacion.getUserEncoded(email, "clave")).Token;

        // ParametroBusqueda.bucarValores: the values of Material in the class Mobiliario (and Sillas).
        var valores = new RestRequest("parameters/list_parameters_values");
        valores.AddQueryParameter("id_parameter", material.ToString());
        valores.AddQueryParameter("accessToken", token);
        valores.AddQueryParameter("id_manufacturer", fabricante.ToString());
        valores.AddQueryParameter("type", "1");
        valores.AddQueryParameter("id_class", mobiliario.ToString());
        // The base address is whatever Conexiones.Direccion gives for the key "UrlApi". Only the
        // relative path comes from the request.
        IRestResponse respuesta = new RestClient(Conexiones.Direccion("UrlApi", "https://updatebim.example")).Execute(valores);
        Assert.Equal(HttpStatusCode.OK, respuesta.StatusCode);
        // Silla 45 is Roble, Silla 50 is Haya and Mesa 80 is Roble, while Lámpara's Vidrio sits
        // outside Mobiliario. Roble is seeded twice but expected once, so the values must come
        // back distinct. The list is sorted because the response order is not asserted.
        Assert.Equal(new[] { "Haya", "Roble" }, JsonConvert.DeserializeObject<List<string>>(respuesta.Content).OrderBy(v => v));

        // GestorContenido.BuscarFamiliasParametros with the value chosen on the card: Roble.
        var parametros = new Parameters
        {
          accessToken = token,
          id_manufacturer = fabricante,
          parameters = new List<ParameterValues> { new ParameterValues { parametro = new ParameterManufacturer { Id = material }, valores = new List<string> { "Roble" } } },
        };
        // The search is a POST with the Parameters object serialised as JSON, sent to the
        // "UrlPortal" address rather than "UrlApi".
        var busqueda = new RestRequest("parameters/list_familyitem", Method.POST);
        busqueda.AddJsonBody(parametros);
        respuesta = new RestClient(Conexiones.Direccion("UrlPortal", "https://portal.example")).Execute(busqueda);
        Assert.Equal(HttpStatusCode.OK, respuesta.StatusCode);
        // Roble is on Silla 45 and Mesa 80, so both items match even though Silla's other type is
        // Haya. Both sides are sorted as Guids so the order doesn't matter.
        Assert.Equal(new[] { silla, mesa }.OrderBy(g => g), JsonConvert.DeserializeObject<List<string>>(respuesta.Content).Select(Guid.Parse).OrderBy(g => g));
      }
    }

    [Fact]
    public void LaListaDeFabricantesDaLosPrivadosSoloAUnaCuentaDePago()
    {
      Guid privado = Guid.NewGuid();
      // INSERT ... SELECT copies the test manufacturer's rate ids into a private manufacturer
      // whose payment-account expiry is 30 days ahead.
      Catalogo.Ejecutar("INSERT INTO Manufacturer (Id, Name, Slug, IsPublic, IdRateMB, IdRateUsers, FechaVencimientoCuentadePago) SELECT @p0, @p1, @p1, 'false', IdRateMB, IdRateUsers, @p2 FROM Manufacturer WHERE Id = @p3",
        privado, "Privado " + sufijo, DateTime.Now.AddDays(30), fabricante);
      // The account is an ordinary member of the private manufacturer, neither admin nor owner.
      Catalogo.Ejecutar("INSERT INTO UsersManufacturer (IdUser, IdManufacturer, IsAdmin, IsOwner) VALUES (@p0, @p1, 'false', 'false')", usuario, privado);
      // esAutorizado is a private static cache. It is nulled before each pass so the second
      // listing sees the payment account added in between. The saved value goes back in finally.
      FieldInfo autorizado = typeof(App).GetField("esAutorizado", BindingFlags.NonPublic | BindingFlags.Static);
      object anterior = autorizado.GetValue(null);
      try
      {
        // cargarComboFabricante, as the account without a payment account, then with one.
        foreach (bool dePago in new[] { false, true })
        {
          // Only the second pass gives the user a payment-account id. The first pass runs with
          // none.
          if (dePago) Catalogo.Ejecutar("UPDATE Users SET IdCuentadePago = @p0 WHERE Id = @p1", Guid.NewGuid(), usuario);
          autorizado.SetValue(null, null);
          List<ManageManufacturer> fabricantes = null;
          SinVentanas(() => cManageManufacturer.Select(out fabricantes, new Guid(), false, false));

          Assert.Contains(fabricantes, f => f.Id == fabricante);
          // The public manufacturer is listed in both passes. The private one must be absent
          // without a payment account and present with one.
          Assert.Equal(dePago, fabricantes.Any(f => f.Id == privado));
        }
      }
      finally
      {
        autorizado.SetValue(null, anterior);
        // The finally block also resets App._idUser and deletes the private manufacturer, so a
        // failing assertion leaves neither behind.
        App._idUser = Guid.Empty;
        Catalogo.Ejecutar("DELETE FROM Manufacturer WHERE Id = @p0", privado);
      }
    }

    [Fact]
    public void ElIdiomaElegidoEnFrmCambioIdiomaSeGuardaYElCatalogoPasaAEseIdioma()
    {
      Guid espanol = Guid.NewGuid(), ingles = Guid.NewGuid();
      // Both languages are created by the test and linked to the manufacturer with Español as
      // primary. Only Silla's Name gets an English translation.
      Catalogo.Ejecutar("INSERT INTO Languages (Id, Name, ISO) VALUES (@p0, 'Español', 'es-ES'), (@p1, 'English', 'en-GB')", espanol, ingles);
      Catalogo.Ejecutar("INSERT INTO Manufacturer_Language (Id_Manufacturer, Id_Language, IsPrimary) VALUES (@p0, @p1, 'true'), (@p0, @p2, 'false')", fabricante, espanol, ingles);
      Catalogo.Ejecutar("INSERT INTO Translations_Content (Origin_Table, Origin_Field, Origin_Id, Id_Language, Value) VALUES ('FamilyItem', 'Name', @p0, @p1, @p2)", silla, ingles, "Chair_" + sufijo);

      // btnNuevo_Click: the language before, the dialog, the one chosen (English, then Aceptar).
      Guid antes = cLanguage.getIdioma(fabricante);
      string[] idiomas = null;
      System.Windows.Forms.DialogResult resultado = System.Windows.Forms.DialogResult.None;
      Language elegido = null;
      // The dialog is disposed at the end of the using block, after languageSelected has been
      // read.
      using (var dialogo = new FrmCambioIdioma(fabricante, uiapp))
      {
        // The callback handles only this dialog. It reads the listed names, makes the English row
        // active and clicks Aceptar, and returns true so the dialog counts as expected. Any other
        // window ends up in otras.
        List<string> otras = Ventanas.Cerrando(() => resultado = dialogo.ShowDialog(), f =>
        {
          if (f != dialogo) return false;
          var grid = (Infragistics.Win.UltraWinGrid.UltraGrid)f.Controls.Find("grdIdiomas", true)[0];
          idiomas = grid.Rows.Select(r => r.Cells["Name"].Value.ToString()).ToArray();
          // The row is found by its Id cell. Single fails if the English row is missing or listed
          // twice.
          grid.ActiveRow = grid.Rows.Single(r => (Guid)r.Cells["Id"].Value == ingles);
          ((System.Windows.Forms.Button)f.Controls.Find("btnAceptar", true)[0]).PerformClick();
          return true;
        });
        elegido = dialogo.languageSelected;
        Assert.Empty(otras);
      }

      Assert.Equal(espanol, antes);
      // Descending order puts "Español" before "English" because 's' sorts after 'n', so the
      // dialog's own order doesn't matter.
      Assert.Equal(new[] { "Español", "English" }, idiomas.OrderByDescending(n => n));
      Assert.Equal(System.Windows.Forms.DialogResult.OK, resultado);
      Assert.Equal(ingles, elegido.Id);
      // One saved row ties this user and manufacturer to English.
      Assert.Equal(1, Catalogo.Contar("SELECT COUNT(*) FROM UsersManufacturer_Language WHERE IdUser = @p0 AND IdManufacturer = @p1 AND IdLanguage = @p2", usuario, fabricante, ingles));
      // recargarDatos: the items are read again, now in English.
      Assert.Equal(ingles, cLanguage.getIdioma(fabricante));
      // Reading the items again now gives Silla's translated name, "Chair_<sufijo>", instead of
      // "Silla_<sufijo>".
      Assert.Equal("Chair_" + sufijo, ObjetosDelFabricante().Single(o => o.IdItem == silla).ItemName);
    }

    [Fact]
    public void LosGruposDelProyectoSeSubenComoObjetosDeGrupoDeLaClase()
    {
      // A project with a chair of the catalogue grouped as "Comedor".
      string grupo = "Comedor_" + sufijo, carpeta = Path.Combine(Path.GetTempPath(), "grupos-" + sufijo);
      ManageFamilyItem fila = ObjetosDelFabricante().Single(o => o.IdItem == silla);
      Directory.CreateDirectory(carpeta);
      File.WriteAllLines(Path.Combine(carpeta, "Grupos.rvt"), new[]
      {
        "PROJECT Grupos", "LEVEL Nivel 1|0",
        "BINDING IxviRioVersionFile|Type|Text|9ebe2bd5-2f60-433b-9057-70fea4100f24|PG_DATA|OST_Furniture",
        "FAMILY Silla_" + sufijo + "|OST_Furniture", "TYPE Silla 45",
        "SYMBOL Silla_" + sufijo + "|Silla 45", "VALUE IxviRioVersionFile|Text|" + fabricante + "_" + silla + "_" + fila.MD5,
        "INSTANCE Silla_" + sufijo + "|Silla 45|Nivel 1",
      });
      // The symbol's version value is built from the catalogue row's MD5, so the chair carries
      // Silla's current version.
      Document doc = uiapp.OpenAndActivateDocument(Path.Combine(carpeta, "Grupos.rvt")).Document;
      using (var t = new Transaction(doc, "Grupo"))
      {
        t.Start();
        // Every family instance of the project, here the single chair, goes into one new group
        // whose type is renamed inside a committed transaction.
        doc.Create.NewGroup(doc.Elements.OfType<FamilyInstance>().Select(i => i.Id).ToList()).GroupType.Name = grupo;
        t.Commit();
      }
      // The folder is removed as soon as the document is open. The rest of the test works on the
      // opened document.
      Directory.Delete(carpeta, true);

      // btnNuevoGroup_Click with the class Mobiliario active: FrmGrupos lists the group; "Process Selected".
      var clase = new ManageFamilyClass { Id = mobiliario, Name = "Mobiliario", IdManufacturer = fabricante, RutaArbol = "\\Mobiliario", IdNivel = 1 };
      string[] listados = null;
      List<string> otras = Ventanas.Cerrando(() =>
      {
        using (var frmGrupos = new Revit.Groups.FrmGrupos(uiapp, "Mobiliario", string.Empty, fabricante.ToString(), clase, new ManageManufacturer { Id = fabricante, Name = nombreFabricante }))
          frmGrupos.ShowDialog();
      }, f =>
      {
        // Only FrmGrupos is handled here. Any other window is closed and returned in otras.
        if (!(f is Revit.Groups.FrmGrupos)) return false;
        var grid = (Infragistics.Win.UltraWinGrid.UltraGrid)f.Controls.Find("grdGrupos", true)[0];
        listados = grid.Rows.Select(r => r.Cells["NameGroup"].Value.ToString()).ToArray();
        // The first row is both made active and selected before "Process Selected" is clicked, and
        // it is the only group the grid should list.
        grid.ActiveRow = grid.Rows[0];
        grid.Rows[0].Selected = true;
        ((System.Windows.Forms.Button)f.Controls.Find("btnProcesar", true)[0]).PerformClick();
        return true;
      });

      Assert.Empty(otras);
      Assert.Equal(new[] { grupo }, listados);
      // A group item of the class, unpublished, whose document for this Revit version waits for its file.
      Assert.Equal(1, Catalogo.Contar("SELECT COUNT(*) FROM FamilyItem INNER JOIN FamilyClass_FamilyItem ON FamilyClass_FamilyItem.IdFamilyItem = FamilyItem.Id " +
        "INNER JOIN FamilyItem_Document_Version ON FamilyItem_Document_Version.IdFamilyItem = FamilyItem.Id INNER JOIN Document ON Document.Id = FamilyItem_Document_Version.IdDocument " +
        "WHERE FamilyItem.Name = @p0 AND FamilyItem.IdManufacturer = @p1 AND FamilyItem.IsGroup = 'true' AND FamilyItem.IsPublished = 'false' AND FamilyClass_FamilyItem.IdFamilyClass = @p2 " +
        "AND FamilyItem_Document_Version.VersionRevit = '2021' AND FamilyItem_Document_Version.Estado = 1 AND Document.Name = @p3 AND Document.MD5 = 'ARCHIVOPLANTILLA'", grupo, fabricante, mobiliario, grupo + ".RVT"));
    }

    /// <summary>Runs accion, closing any window it opens (an error message would wait forever), and asserts none opened.</summary>
    private static void SinVentanas(Action accion)
    {
      // Ventanas.Cerrando closes whatever the action opens and returns those windows, and the list
      // must be empty.
      Assert.Empty(Ventanas.Cerrando(accion));
    }

    /// <summary>
    /// The private static User._id is looked up again on each access. The constructor, Dispose and
    /// other tests use it to swap the signed-in user.
    /// </summary>
    private static PropertyInfo IdUsuario => typeof(User).GetProperty("_id", BindingFlags.NonPublic | BindingFlags.Static);

    [Fact]
    public void LosTiposDeUnTxtSeListanAunqueCadaUnoTengaSusPropiosParametros()
    {
      // FrmInfoFamiliaTxt, as InsertarTipo opens it for an item with a .txt: "Mesa 80" carries only
      // Ancho and "Mesa 90" only Alto.
      Guid objeto = Guid.NewGuid(), ancho = Guid.NewGuid(), alto = Guid.NewGuid();
      // The item has Usetxt set but no class link and no document, which is enough for the txt
      // form opened below.
      Catalogo.Ejecutar("INSERT INTO FamilyItem (Id, Name, IdManufacturer, Usetxt) VALUES (@p0, 'Mesa txt', @p1, true)", objeto, fabricante);
      Catalogo.Ejecutar("INSERT INTO Parameter_Manufacturer (Id, Name, IdManufacturer) VALUES (@p0, 'Ancho', @p2), (@p1, 'Alto', @p2)", ancho, alto, fabricante);
      // Each type gets one parameter with Usetxt set and the value '80': "Mesa 80" gets Ancho and
      // "Mesa 90" gets Alto. This gives the two rows different parameter columns.
      foreach (var (nombre, parametro) in new[] { ("Mesa 80", ancho), ("Mesa 90", alto) })
      {
        Guid tipo = Guid.NewGuid();
        Catalogo.Ejecutar("INSERT INTO Tipos (Id, Name) VALUES (@p0, @p1)", tipo, nombre);
        Catalogo.Ejecutar("INSERT INTO FamilyItem_Tipos (IdFamilyItem, IdTipos) VALUES (@p0, @p1)", objeto, tipo);
        Catalogo.Ejecutar("INSERT INTO Parameter_Tipos (IdTipo, IdParameter_Manufacturer, Valor, Usetxt) VALUES (@p0, @p1, '80', true)", tipo, parametro);
      }

      FrmInfoFamiliaTxt formulario = null;
      // The form is built inside Cerrando, so any message its constructor shows is closed and
      // collected in avisos instead of blocking.
      List<string> avisos = Ventanas.Cerrando(() => formulario = new FrmInfoFamiliaTxt(new ManageFamilyItem { IdItem = objeto, ItemName = "Mesa txt" }, new List<string>()));
      using (formulario)
      {
        Assert.Empty(avisos);
        // grdTiposTxt is a private field, reached by reflection, and its DataSource is the
        // DataTable of the listed types.
        var tabla = (System.Data.DataTable)((Infragistics.Win.UltraWinGrid.UltraGrid)typeof(FrmInfoFamiliaTxt)
          .GetField("grdTiposTxt", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(formulario)).DataSource;
        // Both type names must appear as rows even though neither carries the other's parameter.
        // They are sorted to ignore the table's order.
        Assert.Equal(new[] { "Mesa 80", "Mesa 90" }, tabla.Rows.Cast<System.Data.DataRow>().Select(r => (string)r["Name"]).OrderBy(n => n));
      }
    }

    /// <summary>cargarItems: the published items of the manufacturer, with the user's favourites.</summary>
    private List<ManageFamilyItem> ObjetosDelFabricante()
    {
      List<ManageFamilyItem> objetos = null;
      SinVentanas(() =>
      {
        // User.id is the seeded account, set through IdUsuario in the constructor, so the
        // favourites are read for that account.
        List<Guid> favoritos = cManageFamilyItem.GetFavouriteItemId(fabricante, User.id);
        // The item id is Guid.Empty and the tag list is empty, as cargarItems passes them for a
        // whole-manufacturer listing.
        cManageFamilyItem.Select(out objetos, Guid.Empty, fabricante, false, false, favoritos, Guid.Empty, new List<ManageTag>());
      });
      return objetos;
    }

    /// <summary>grdArchivos_SelectedItemsChanged: the types of the selected item.</summary>
    private List<ManageFamilyTypes> Tipos(Guid objeto)
    {
      cManageFamilyItem.SelectTipos(out List<ManageFamilyTypes> tipos, objeto, fabricante);
      return tipos;
    }

    /// <summary>
    /// Inserts the class with its level and parent, Guid.Empty for a top level, and links it to the
    /// test manufacturer so the manufacturer's class tree includes it.
    /// </summary>
    private void Clase(Guid id, string nombre, int nivel, Guid padre)
    {
      Catalogo.Ejecutar("INSERT INTO FamilyClass (Id, Name, IdNivel, IdSubNivel) VALUES (@p0, @p1, @p2, @p3)", id, nombre, nivel, padre);
      Catalogo.Ejecutar("INSERT INTO Manufacturer_FamilyClass (idManufacturer, idFamilyClass) VALUES (@p0, @p1)", fabricante, id);
    }

    /// <summary>A published item of the class whose .rfa (stand-in format) has the given types, each with its Material.</summary>
    private Guid Objeto(string nombre, Guid clase, params (string Tipo, string Material)[] tipos)
    {
      Guid objeto = Guid.NewGuid(), documento = Guid.NewGuid(), datos = Guid.NewGuid();
      // The file has one header line, the Material parameter and one TYPE line per tuple. For Mesa
      // that is "FAMILY Mesa_<sufijo>|OST_Furniture\nPARAM Material|Text|Type\nTYPE Mesa
      // 80|Material=Roble\n".
      byte[] contenido = Encoding.UTF8.GetBytes("FAMILY " + nombre + "|OST_Furniture\nPARAM Material|Text|Type\n" + string.Concat(tipos.Select(t => "TYPE " + t.Tipo + "|Material=" + t.Material + "\n")));
      string md5;
      // The MD5 is stored as lower-case hex without dashes. The LoadFamilia test compares it
      // case-insensitively with AppCore.CalculateMD5 of the file written to disk.
      using (var h = System.Security.Cryptography.MD5.Create()) md5 = BitConverter.ToString(h.ComputeHash(contenido)).Replace("-", "").ToLowerInvariant();
      Catalogo.Ejecutar("INSERT INTO DocumentData (Id, Data) VALUES (@p0, @p1)", datos, contenido);
      // The document is named after the item plus ".rfa", for Revit 2021, and marked insertable.
      Catalogo.Ejecutar("INSERT INTO Document (Id, Name, MD5, IdData, VersionRevit, IsInsertable) VALUES (@p0, @p1, @p2, @p3, '2021', 'true')", documento, nombre + ".rfa", md5, datos);
      Catalogo.Ejecutar("INSERT INTO FamilyItem (Id, Name, IdManufacturer, Obsoleto, IsPublished) VALUES (@p0, @p1, @p2, 'false', 'true')", objeto, nombre, fabricante);
      Catalogo.Ejecutar("INSERT INTO FamilyClass_FamilyItem (IdFamilyClass, IdFamilyItem) VALUES (@p0, @p1)", clase, objeto);
      Catalogo.Ejecutar("INSERT INTO FamilyItem_Document (IdFamilyItem, IdDocument, FechaAlta) VALUES (@p0, @p1, GETDATE())", objeto, documento);
      // A version row for 2021 with Estado 1 is added next to the plain document link.
      Catalogo.Ejecutar("INSERT INTO FamilyItem_Document_Version (IdFamilyItem, IdDocument, VersionRevit, FechaAlta, Estado) VALUES (@p0, @p1, '2021', GETDATE(), 1)", objeto, documento);
      foreach (var (nombreTipo, valor) in tipos)
      {
        Guid tipo = Guid.NewGuid();
        // @p1 fills both Name and OriginalName, and each type gets a fresh Guid string as
        // UniqueId.
        Catalogo.Ejecutar("INSERT INTO Tipos (Id, Name, UniqueId, OriginalName) VALUES (@p0, @p1, @p2, @p1)", tipo, nombreTipo, Guid.NewGuid().ToString());
        Catalogo.Ejecutar("INSERT INTO FamilyItem_Tipos (IdFamilyItem, IdTipos) VALUES (@p0, @p1)", objeto, tipo);
        // Each type's Material value is stored against the manufacturer's Material parameter. The
        // search test reads these values.
        Catalogo.Ejecutar("INSERT INTO Parameter_Tipos (IdTipo, IdParameter_Manufacturer, Valor) VALUES (@p0, @p1, @p2)", tipo, material, valor);
      }
      return objeto;
    }
  }
}

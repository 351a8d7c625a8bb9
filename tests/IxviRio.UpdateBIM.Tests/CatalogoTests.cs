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
using IxviRio.UpdateBIM.Revit.ContentManager;
using Newtonsoft.Json;
using RestSharp;
using Xunit;

namespace IxviRio.UpdateBIM.Tests
{
  /// <summary>
  /// "Acceso Nube" (J4-J7) on a public manufacturer of the test: classes Mobiliario > Sillas and
  /// Iluminación, the items Silla (Sillas; types "Silla 45" and "Silla 50" with Material Roble and
  /// Haya), Mesa (Mobiliario, Material Roble) and Lámpara (Iluminación). GestorContenido is WPF
  /// and can't open under Mono: each test makes the calls the window makes, with its arguments.
  /// </summary>
  [Collection("App")]
  public class CatalogoTests : IDisposable
  {
    private readonly string sufijo = Guid.NewGuid().ToString("N").Substring(0, 8);
    private readonly string email;
    private readonly Guid usuario = Guid.NewGuid(), fabricante = Guid.NewGuid(), material = Guid.NewGuid();
    private readonly Guid mobiliario = Guid.NewGuid(), sillas = Guid.NewGuid(), iluminacion = Guid.NewGuid();
    private readonly Guid silla, mesa, lampara, silla45;
    private readonly string nombreFabricante;
    private readonly string[] valoresRegistro = { "userEncoded", "InserOnlySelectedType" };
    private readonly Dictionary<string, string> anteriores = new Dictionary<string, string>();
    private readonly UIApplication uiapp = new UIApplication(new Autodesk.Revit.ApplicationServices.Application());
    private readonly object idAnterior;

    public CatalogoTests()
    {
      email = "catalogo-" + sufijo + "@example.com";
      nombreFabricante = "Fabricante " + sufijo;
      foreach (string valor in valoresRegistro)
        anteriores[valor] = AppCore.GetValorRegistroString(RutasRegistro.PathRegistro, valor);
      AppCore.SetValorRegistroString(RutasRegistro.PathRegistro, "userEncoded", Convert.ToBase64String(Encoding.GetEncoding("iso-8859-1").GetBytes(email + ":clave")));
      idAnterior = IdUsuario.GetValue(null);
      IdUsuario.SetValue(null, usuario);
      App.UIApplication = uiapp;

      Guid tarifaMB = Guid.NewGuid(), tarifaUsuarios = Guid.NewGuid();
      Catalogo.Ejecutar("INSERT INTO Users (Id, Email) VALUES (@p0, @p1)", usuario, email);
      Catalogo.Ejecutar("INSERT INTO RateMB (Id, Name, MBMin, MBMax, Price) VALUES (@p0, 'Free', 0, 100, 0)", tarifaMB);
      Catalogo.Ejecutar("INSERT INTO RateUsers (Id, Name, UsersMin, UsersMax, Price) VALUES (@p0, 'Free', 0, 5, 0)", tarifaUsuarios);
      Catalogo.Ejecutar("INSERT INTO Manufacturer (Id, Name, IsPublic, IdRateMB, IdRateUsers) VALUES (@p0, @p1, 'true', @p2, @p3)", fabricante, nombreFabricante, tarifaMB, tarifaUsuarios);
      Catalogo.Ejecutar("INSERT INTO UsersManufacturer (IdUser, IdManufacturer, IsAdmin, IsOwner) VALUES (@p0, @p1, 'true', 'true')", usuario, fabricante);
      Catalogo.Ejecutar("INSERT INTO Parameter_Manufacturer (Id, IdManufacturer, Name, Grupo) VALUES (@p0, @p1, 'Material', 'Materiales')", material, fabricante);
      Clase(mobiliario, "Mobiliario", 1, Guid.Empty);
      Clase(sillas, "Sillas", 2, mobiliario);
      Clase(iluminacion, "Iluminación", 1, Guid.Empty);
      silla = Objeto("Silla_" + sufijo, sillas, ("Silla 45", "Roble"), ("Silla 50", "Haya"));
      mesa = Objeto("Mesa_" + sufijo, mobiliario, ("Mesa 80", "Roble"));
      lampara = Objeto("Lampara_" + sufijo, iluminacion, ("Lampara 1", "Vidrio"));
      silla45 = Tipos(silla).First(t => t.TiposName == "Silla 45").IdTipos;
    }

    public void Dispose()
    {
      foreach (var valor in anteriores)
        AppCore.SetValorRegistroString(RutasRegistro.PathRegistro, valor.Key, valor.Value);
      IdUsuario.SetValue(null, idAnterior);
      string carpeta = Path.Combine(Conexiones.FamilyFolder, nombreFabricante);
      if (Directory.Exists(carpeta)) Directory.Delete(carpeta, true);
    }

    [Fact]
    public void ElCatalogoListaLosObjetosDeUnaClaseYSusSubclases()
    {
      // cargarComboFabricante: the manufacturers the account sees (a public one for everybody).
      Assert.True(cManageManufacturer.Select(out List<ManageManufacturer> fabricantes, new Guid(), false, false));
      Assert.Contains(fabricantes, f => f.Id == fabricante && f.Name == nombreFabricante);

      // cargarItems for the manufacturer, then the tree's filter for Mobiliario: the class and its subclasses.
      List<ManageFamilyItem> objetos = ObjetosDelFabricante();
      var clases = new List<Guid> { mobiliario, sillas };
      ManageFamilyItem[] deMobiliario = objetos.Where(o => clases.Contains(o.IdClase)).OrderBy(o => o.ItemName).ToArray();

      Assert.Equal(3, objetos.Count);
      Assert.Equal(new[] { mesa, silla }, deMobiliario.Select(o => o.IdItem));
      Assert.Equal(new[] { "Mesa_" + sufijo + ".rfa", "Silla_" + sufijo + ".rfa" }, deMobiliario.Select(o => o.DocumentName));
    }

    [Fact]
    public void UnTipoDelCatalogoSeInsertaEnElDocumentoConSuVersion()
    {
      Document doc = uiapp.ActivateDocument(new Document(uiapp.Application, "Proyecto " + sufijo)).Document;
      AppCore.insertOnlySelectedType = "1";

      // DataRecordPresenter_MouseDown_Tipos: the selected item's row and the clicked type fill the
      // window's communication fields, which IdlingHandler2 hands to RequestHandler.Execute2.
      ManageFamilyItem fila = ObjetosDelFabricante().Single(o => o.IdItem == silla);
      ManageFamilyTypes tipo = Tipos(silla).Single(t => t.IdTipos == silla45);
      var comunicacion = new ManageFamilyItem
      {
        DocumentName = fila.DocumentName,
        DocumentRuta = Conexiones.FamilyFolder + "\\" + nombreFabricante + "\\Mobiliario\\Sillas\\" + fila.DocumentName,
        IdManufacturer = fila.IdManufacturer,
        IdItem = fila.IdItem,
        MD5 = fila.MD5,
        IdData = fila.IdData,
        IsInsertable = fila.IsInsertable,
        IsMaterial = fila.IsMaterial,
        IsGroup = fila.IsGroup,
      };
      var tipoComunicacion = new ManageFamilyTypes { TiposUniqueId = tipo.TiposUniqueId, TiposName = tipo.TiposName, IdTipos = tipo.IdTipos };
      Variables.versionFileInProcess.Clear();
      Variables.versionFileInProcess.Add(fila.IdManufacturer + "_" + fila.IdItem + "_" + fila.MD5, tipo.TiposName);

      List<ManageFamilyItem> cargados = RequestHandler.Execute2(uiapp, RequestId.LoadFamilia, comunicacion, tipoComunicacion, new ManageFamilyClass(), false);

      FamilySymbol simbolo = Assert.IsType<FamilySymbol>(Assert.Single(Assert.Single(cargados).InsertedElements));
      Assert.Equal(new[] { "Silla_" + sufijo, "Silla 45" }, new[] { simbolo.FamilyName, simbolo.Name });
      Assert.Equal(fila.IdManufacturer + "_" + fila.IdItem + "_" + fila.MD5, ParametroCompartido.ObtenerValorComoString(simbolo, "IxviRioVersionFile"));
      Assert.Contains(doc.Elements.OfType<FamilySymbol>(), s => s.Id == simbolo.Id);
    }

    [Fact]
    public void LaBusquedaPorParametroDevuelveLosObjetosConEseValor()
    {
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
        IRestResponse respuesta = new RestClient(Conexiones.Direccion("UrlApi", "https://updatebim.example")).Execute(valores);
        Assert.Equal(HttpStatusCode.OK, respuesta.StatusCode);
        Assert.Equal(new[] { "Haya", "Roble" }, JsonConvert.DeserializeObject<List<string>>(respuesta.Content).OrderBy(v => v));

        // GestorContenido.BuscarFamiliasParametros with the value chosen on the card: Roble.
        var parametros = new Parameters
        {
          accessToken = token,
          id_manufacturer = fabricante,
          parameters = new List<ParameterValues> { new ParameterValues { parametro = new ParameterManufacturer { Id = material }, valores = new List<string> { "Roble" } } },
        };
        var busqueda = new RestRequest("parameters/list_familyitem", Method.POST);
        busqueda.AddJsonBody(parametros);
        respuesta = new RestClient(Conexiones.Direccion("UrlPortal", "https://portal.example")).Execute(busqueda);
        Assert.Equal(HttpStatusCode.OK, respuesta.StatusCode);
        Assert.Equal(new[] { silla, mesa }.OrderBy(g => g), JsonConvert.DeserializeObject<List<string>>(respuesta.Content).Select(Guid.Parse).OrderBy(g => g));
      }
    }

    private static PropertyInfo IdUsuario => typeof(User).GetProperty("_id", BindingFlags.NonPublic | BindingFlags.Static);

    /// <summary>cargarItems: the published items of the manufacturer, with the user's favourites.</summary>
    private List<ManageFamilyItem> ObjetosDelFabricante()
    {
      List<Guid> favoritos = cManageFamilyItem.GetFavouriteItemId(fabricante, User.id);
      cManageFamilyItem.Select(out List<ManageFamilyItem> objetos, Guid.Empty, fabricante, false, false, favoritos, Guid.Empty, new List<ManageTag>());
      return objetos;
    }

    /// <summary>grdArchivos_SelectedItemsChanged: the types of the selected item.</summary>
    private List<ManageFamilyTypes> Tipos(Guid objeto)
    {
      cManageFamilyItem.SelectTipos(out List<ManageFamilyTypes> tipos, objeto, fabricante);
      return tipos;
    }

    private void Clase(Guid id, string nombre, int nivel, Guid padre)
    {
      Catalogo.Ejecutar("INSERT INTO FamilyClass (Id, Name, IdNivel, IdSubNivel) VALUES (@p0, @p1, @p2, @p3)", id, nombre, nivel, padre);
      Catalogo.Ejecutar("INSERT INTO Manufacturer_FamilyClass (idManufacturer, idFamilyClass) VALUES (@p0, @p1)", fabricante, id);
    }

    /// <summary>A published item of the class whose .rfa (stand-in format) has the given types, each with its Material.</summary>
    private Guid Objeto(string nombre, Guid clase, params (string Tipo, string Material)[] tipos)
    {
      Guid objeto = Guid.NewGuid(), documento = Guid.NewGuid(), datos = Guid.NewGuid();
      byte[] contenido = Encoding.UTF8.GetBytes("FAMILY " + nombre + "|OST_Furniture\nPARAM Material|Text|Type\n" + string.Concat(tipos.Select(t => "TYPE " + t.Tipo + "|Material=" + t.Material + "\n")));
      string md5;
      using (var h = System.Security.Cryptography.MD5.Create()) md5 = BitConverter.ToString(h.ComputeHash(contenido)).Replace("-", "").ToLowerInvariant();
      Catalogo.Ejecutar("INSERT INTO DocumentData (Id, Data) VALUES (@p0, @p1)", datos, contenido);
      Catalogo.Ejecutar("INSERT INTO Document (Id, Name, MD5, IdData, VersionRevit, IsInsertable) VALUES (@p0, @p1, @p2, @p3, '2021', 'true')", documento, nombre + ".rfa", md5, datos);
      Catalogo.Ejecutar("INSERT INTO FamilyItem (Id, Name, IdManufacturer, Obsoleto, IsPublished) VALUES (@p0, @p1, @p2, 'false', 'true')", objeto, nombre, fabricante);
      Catalogo.Ejecutar("INSERT INTO FamilyClass_FamilyItem (IdFamilyClass, IdFamilyItem) VALUES (@p0, @p1)", clase, objeto);
      Catalogo.Ejecutar("INSERT INTO FamilyItem_Document (IdFamilyItem, IdDocument, FechaAlta) VALUES (@p0, @p1, GETDATE())", objeto, documento);
      Catalogo.Ejecutar("INSERT INTO FamilyItem_Document_Version (IdFamilyItem, IdDocument, VersionRevit, FechaAlta, Estado) VALUES (@p0, @p1, '2021', GETDATE(), 1)", objeto, documento);
      foreach (var (nombreTipo, valor) in tipos)
      {
        Guid tipo = Guid.NewGuid();
        Catalogo.Ejecutar("INSERT INTO Tipos (Id, Name, UniqueId, OriginalName) VALUES (@p0, @p1, @p2, @p1)", tipo, nombreTipo, Guid.NewGuid().ToString());
        Catalogo.Ejecutar("INSERT INTO FamilyItem_Tipos (IdFamilyItem, IdTipos) VALUES (@p0, @p1)", objeto, tipo);
        Catalogo.Ejecutar("INSERT INTO Parameter_Tipos (IdTipo, IdParameter_Manufacturer, Valor) VALUES (@p0, @p1, @p2)", tipo, material, valor);
      }
      return objeto;
    }
  }
}

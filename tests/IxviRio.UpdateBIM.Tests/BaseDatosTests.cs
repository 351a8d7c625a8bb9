/*
 * Exercises the add-in's database layer against the live catalogue. The tests create a user and
 * read it back by email, store a user's language per manufacturer, read published catalogue
 * objects, insert a class tree, and nest transactions on one BdSql connection. Every test builds
 * its rows under fresh Guids, so it neither depends on nor collides with existing data.
 * ObjetosCatalogo writes a complete published object for this class and for EnlaceWebTests.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Autodesk.Revit.UI;
using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Core.Model.Repositories;
using IxviRio.UpdateBIM.Manage.Model;
using IxviRio.UpdateBIM.Manage.Model.Repositories;
using IxviRio.UpdateBIM.Revit;
using Xunit;

namespace IxviRio.UpdateBIM.Tests
{
  /// <summary>
  /// Joining the "Revit sin paralelo" collection keeps these tests from running alongside the other
  /// collections, which start the add-in.
  /// </summary>
  [Collection("Revit sin paralelo")]
  public class BaseDatosTests
  {
    [Fact]
    public void UnUsuarioNuevoDevuelveSuIdYSeLeePorSuEmail()
    {
      // A fresh Guid in the address makes the email unused, so the lookup by email can only match
      // the user created here.
      string email = "nuevo-" + Guid.NewGuid().ToString("N") + "@example.com";

      Guid id = cManageUsers.NewUserWithEmail(email);

      Assert.NotEqual(Guid.Empty, id);
      Assert.Equal(id, cManageUsers.GetIdUserByEmail(email));
    }

    [Fact]
    public void ElIdiomaDelUsuarioParaUnFabricanteSeInsertaYLuegoSeActualiza()
    {
      string email = "idioma-" + Guid.NewGuid().ToString("N") + "@example.com";
      Guid usuario = cManageUsers.NewUserWithEmail(email), fabricante = Guid.NewGuid(), ingles = Guid.NewGuid(), italiano = Guid.NewGuid();
      string anterior = AppCore.GetValorRegistroString(RutasRegistro.PathRegistro, "userEncoded");
      try
      {
        // userEncoded holds the Base64 of "email:password" in ISO-8859-1, so the language call is
        // attributed to the user just created; finally puts back the previous value.
        AppCore.SetValorRegistroString(RutasRegistro.PathRegistro, "userEncoded", Convert.ToBase64String(Encoding.GetEncoding("iso-8859-1").GetBytes(email + ":clave")));

        Assert.True(cManageManufacturer.SetLanguagesManufacturerUserDefault(fabricante, ingles));
        // A second call for the same manufacturer must replace the first language, so the query
        // afterwards expects exactly one row, the Italiano one.
        Assert.True(cManageManufacturer.SetLanguagesManufacturerUserDefault(fabricante, italiano));
      }
      finally
      {
        AppCore.SetValorRegistroString(RutasRegistro.PathRegistro, "userEncoded", anterior);
      }

      DataTable filas = Conexiones.ConsultaSql("SELECT IdLanguage FROM UsersManufacturer_Language WHERE IdUser = '" + usuario + "' AND IdManufacturer = '" + fabricante + "'");
      Assert.Equal(new[] { italiano }, filas.Rows.Cast<DataRow>().Select(r => (Guid)r[0]));
    }

    [Fact]
    public void ElCatalogoLeeLosObjetosPublicadosDeUnFabricante()
    {
      Guid fabricante = Guid.NewGuid(), clase = Guid.NewGuid(), silla = Guid.NewGuid(), mesa = Guid.NewGuid();
      ObjetosCatalogo.Nuevo(fabricante, clase, silla, "Silla", "FAMILY Silla|OST_Furniture\n");
      ObjetosCatalogo.Nuevo(fabricante, clase, mesa, "Mesa", "FAMILY Mesa|OST_Furniture\n");
      // Clearing IsPublished on the second object leaves only the first one to be returned.
      Catalogo.Ejecutar("UPDATE FamilyItem SET IsPublished = 'false' WHERE Id = @p0", mesa);
      App.UIApplication = new UIApplication(new Autodesk.Revit.ApplicationServices.Application());

      // The call returns true on success and fills the out list. It reads by manufacturer, with
      // Guid.Empty in the first and last filters and an empty Guid list.
      Assert.True(cManageFamilyItem.Select(out List<ManageFamilyItem> objetos, Guid.Empty, fabricante, false, false, new List<Guid>(), Guid.Empty));

      ManageFamilyItem leido = Assert.Single(objetos);
      // These values come from ObjetosCatalogo.Nuevo: the document name is the object name plus
      // ".rfa", and the version is the fixed '2021'.
      Assert.Equal(new object[] { silla, clase, "Silla", "Silla.rfa", "2021" }, new object[] { leido.IdItem, leido.IdClase, leido.ItemName, leido.DocumentName, leido.VersionRevit });
    }

    [Fact]
    public void LasClasesInsertadasDesdeElArbolSeLeenConSuNivelYSuPadre()
    {
      Guid fabricante = Guid.NewGuid();
      // A root class has level 1 and Guid.Empty as parent; its child has level 2 and the root's Id
      // as parent.
      Guid raiz = cManageFamilyClass.Insertar(new ManageFamilyClass { Name = "Carpintería", IdNivel = 1, IdSubNivel = Guid.Empty, IdManufacturer = fabricante }, false);
      Guid hija = cManageFamilyClass.Insertar(new ManageFamilyClass { Name = "Puertas", IdNivel = 2, IdSubNivel = raiz, IdManufacturer = fabricante }, false);

      Assert.True(cManageFamilyClass.Select(out List<ManageFamilyClass> clases, fabricante, true));

      // Root comes before child, as Select returns them for this manufacturer.
      Assert.Equal(new[] { (raiz, 1, Guid.Empty), (hija, 2, raiz) }, clases.Select(c => (c.Id, c.IdNivel, c.IdSubNivel)));
    }

    [Fact]
    public void UnaTransaccionAnidadaDeshaceSoloLoSuyoYLaExteriorGuardaElResto()
    {
      Guid fabricante = Guid.NewGuid(), otro = Guid.NewGuid();
      var bd = new BdSql();
      Assert.True(bd.Conectar(Conexiones.cadenaConexion));
      try
      {
        // The two BeginTrans calls nest. Rollback undoes only the inner "Anidada" insert, and
        // Commit saves the outer one, so afterwards the query finds only the first Guid.
        bd.BeginTrans();
        bd.EjecutarComando("INSERT INTO Manufacturer (Id, Name) VALUES (@Id, 'Exterior')", new Dictionary<string, object> { { "@Id", fabricante } }, false);
        bd.BeginTrans();
        bd.EjecutarComando("INSERT INTO Manufacturer (Id, Name) VALUES (@Id, 'Anidada')", new Dictionary<string, object> { { "@Id", otro } }, false);
        bd.Rollback();
        bd.Commit();
      }
      finally
      {
        // Desconectar runs in finally, so the connection is closed even if a step throws.
        bd.Desconectar();
      }

      DataTable filas = Conexiones.ConsultaSql("SELECT Id FROM Manufacturer WHERE Id IN ('" + fabricante + "', '" + otro + "')");
      Assert.Equal(new[] { fabricante }, filas.Rows.Cast<DataRow>().Select(r => (Guid)r[0]));
    }
  }

  /// <summary>Objetos propios de las pruebas en el catálogo: publicado, con su documento de Revit 2021 en DocumentData.</summary>
  internal static class ObjetosCatalogo
  {
    /// <summary>
    /// Writes every row a published object needs. The manufacturer and class are inserted only if
    /// their Id is new, so several objects can share them. Then come the item marked published, its
    /// class link, contenido as bytes in DocumentData, a version-2021 Document named after the
    /// object plus ".rfa", and the item-document and version links.
    /// </summary>
    internal static void Nuevo(Guid fabricante, Guid clase, Guid objeto, string nombre, string contenido)
    {
      Guid datos = Guid.NewGuid(), documento = Guid.NewGuid();
      Catalogo.Ejecutar("INSERT INTO Manufacturer (Id, Name) SELECT @p0, @p1 WHERE NOT EXISTS (SELECT 1 FROM Manufacturer WHERE Id = @p0)", fabricante, "Fabricante " + fabricante);
      Catalogo.Ejecutar("INSERT INTO FamilyClass (Id, Name, IdNivel) SELECT @p0, 'Clase', 1 WHERE NOT EXISTS (SELECT 1 FROM FamilyClass WHERE Id = @p0)", clase);
      Catalogo.Ejecutar("INSERT INTO FamilyItem (Id, Name, IdManufacturer, IsPublished) VALUES (@p0, @p1, @p2, 'true')", objeto, nombre, fabricante);
      Catalogo.Ejecutar("INSERT INTO FamilyClass_FamilyItem (IdFamilyClass, IdFamilyItem) VALUES (@p0, @p1)", clase, objeto);
      Catalogo.Ejecutar("INSERT INTO DocumentData (Id, Data) VALUES (@p0, @p1)", datos, Encoding.UTF8.GetBytes(contenido));
      Catalogo.Ejecutar("INSERT INTO Document (Id, Name, MD5, IdData, VersionRevit) VALUES (@p0, @p1, 'md5', @p2, '2021')", documento, nombre + ".rfa", datos);
      Catalogo.Ejecutar("INSERT INTO FamilyItem_Document (IdFamilyItem, IdDocument) VALUES (@p0, @p1)", objeto, documento);
      Catalogo.Ejecutar("INSERT INTO FamilyItem_Document_Version (IdFamilyItem, IdDocument, VersionRevit, FechaAlta, Estado) VALUES (@p0, @p1, '2021', GETDATE(), 1)", objeto, documento);
    }
  }
}

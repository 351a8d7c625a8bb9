/*
 * Defines the non-parallel test collection and an end-to-end test of the web link. The test
 * creates a catalogue object with two types, signs the user in through the registry, starts the
 * add-in and activates a new project. It then writes a request naming a type Id to the add-in's
 * file, waits up to 30 seconds for the file to be removed, and checks that the family type is now
 * in the document. The registry keys and session are restored, and the downloaded manufacturer
 * folder is deleted.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using IxviRio.UpdateBIM.Auth.Wordpress;
using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Revit;
using Xunit;

namespace IxviRio.UpdateBIM.Tests
{
  /// <summary>
  /// El stand-in ejecuta los eventos externos con la última sesión de Revit creada: estas pruebas
  /// corren solas, después de las demás.
  /// </summary>
  [CollectionDefinition("Revit sin paralelo", DisableParallelization = true)]
  public class RevitSinParalelo { }

  [Collection("Revit sin paralelo")]
  public class EnlaceWebTests
  {
    [Fact]
    public void UnEnlaceWebCargaSuTipoEnElDocumentoYBorraElFichero()
    {
      Guid fabricante = Guid.NewGuid(), objeto = Guid.NewGuid(), tipo = Guid.NewGuid();
      string familia = "Web" + objeto.ToString("N").Substring(0, 8), email = "enlace-" + objeto.ToString("N") + "@example.com";
      // The document text declares the family and both types. Only Tipo B gets a Tipos row, under
      // the Guid the request names.
      ObjetosCatalogo.Nuevo(fabricante, Guid.NewGuid(), objeto, familia, "FAMILY " + familia + "|OST_Furniture\nTYPE Tipo A\nTYPE Tipo B\n");
      Catalogo.Ejecutar("INSERT INTO Tipos (Id, Name, UniqueId, OriginalName) VALUES (@p0, 'Tipo B', @p1, 'Tipo B')", tipo, Guid.NewGuid().ToString());
      Catalogo.Ejecutar("INSERT INTO FamilyItem_Tipos (IdFamilyItem, IdTipos) VALUES (@p0, @p1)", objeto, tipo);
      // A Users row with the same email lets the insertion be recorded under this user.
      Catalogo.Ejecutar("INSERT INTO Users (Id, Email) VALUES (@p0, @p1)", Guid.NewGuid(), email);
      string[] claves = { "userEncoded", "email", "accessToken", "UrlCheckIp" };
      string[] anteriores = claves.Select(c => AppCore.GetValorRegistroString(RutasRegistro.PathRegistro, c)).ToArray();
      try
      {
        using (var web = new WebStandIn())
        {
          // El usuario tiene la sesión iniciada (la inserción la anota a su nombre).
          web.AddUser(email, "clave");
          // Any earlier session is ended first, so the sign-in comes from the userEncoded value
          // written next.
          User.CerrarSesion();
          AppCore.SetValorRegistroString(RutasRegistro.PathRegistro, "userEncoded", Convert.ToBase64String(Encoding.GetEncoding("iso-8859-1").GetBytes(email + ":clave")));
          // UrlCheckIp points at port 9 of this machine, so the IP check run at start-up never
          // reaches an outside service.
          AppCore.SetValorRegistroString(RutasRegistro.PathRegistro, "UrlCheckIp", "http://127.0.0.1:9/");

          // Revit arranca el add-in y abre un proyecto.
          var revit = new Autodesk.Revit.ApplicationServices.Application();
          Catalogo.Arrancar(() =>
          {
            using (new Dialogos())
              Assert.Equal(Result.Succeeded, new App().OnStartup(new UIControlledApplication(revit)));
          });
          Document doc = revit.NewProjectDocument(UnitSystem.Metric);
          new UIApplication(revit).ActivateDocument(doc);

          // El manejador de enlaces (002) escribe para "updatebim:insert/<tipo>" lo que sigue a los dos puntos.
          string fichero = Path.Combine(Environment.GetEnvironmentVariable("PUBLIC") ?? Path.GetTempPath(), "UpdateBIM", "Family Folder", "updateURL.ubim");
          using (StreamWriter escritor = File.CreateText(fichero))
            escritor.WriteLine("insert/" + tipo);
          // The add-in deletes the file once it has handled it. Polling every 100 ms until the
          // file is gone, for at most 30 seconds, therefore waits for the load.
          var reloj = Stopwatch.StartNew();
          while (File.Exists(fichero) && reloj.Elapsed.TotalSeconds < 30) Thread.Sleep(100);

          Assert.False(File.Exists(fichero));
          Assert.Contains(doc.Elements.OfType<FamilySymbol>(), s => s.Family.Name == familia && s.Name == "Tipo B");
        }
      }
      finally
      {
        User.CerrarSesion();
        for (int i = 0; i < claves.Length; i++)
          AppCore.SetValorRegistroString(RutasRegistro.PathRegistro, claves[i], anteriores[i]);
        // The downloaded family lands under FamilyFolder, in a folder named after the manufacturer
        // Guid, which is removed so runs don't accumulate.
        string carpeta = Path.Combine(Conexiones.FamilyFolder, fabricante.ToString());
        if (Directory.Exists(carpeta)) Directory.Delete(carpeta, true);
      }
    }
  }
}

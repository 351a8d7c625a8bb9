/*
 * Runs two Revit entry points the way the host runs them and checks what they leave behind. The
 * about command is built by reflection from the assembly of Command and executed with session
 * command data, while a WinForms timer finds the window it opens, reads it and closes it. The
 * duplicate-type cleanup request runs against a project written as text lines into a temporary
 * folder. Both tests sit in the "App" xUnit collection, so they never run in parallel with other
 * tests of that collection.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using IxviRio.UpdateBIM.Core;
using IxviRio.UpdateBIM.Revit;
using Xunit;

namespace IxviRio.UpdateBIM.Tests
{
  /// <summary>
  /// The base of the ribbon commands (Command) and the handler of the windows' requests
  /// (RequestHandler), each run as Revit runs them.
  /// </summary>
  [Collection("App")]
  public class ComandosTests
  {
    [Fact]
    public void ElComandoAboutLlegaASuAccionYAbreFrmAyuda()
    {
      // As Revit runs a button: the class named by the button, with the command data of the session.
      var comando = (IExternalCommand)Activator.CreateInstance(typeof(Command).Assembly.GetType("IxviRio.UpdateBIM.Revit.CmdAyuda"), true);
      string version = null;
      // Execute blocks inside the modal dialog, whose message loop lets this timer tick every 200
      // ms. The first visible form is read and closed, which hands control back to Execute. An
      // unexpected form puts its type name in version, so the assertion shows what opened instead.
      var reloj = new System.Windows.Forms.Timer { Interval = 200 };
      reloj.Tick += (s, e) =>
      {
        var form = System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().FirstOrDefault(f => f.Visible);
        if (form == null) return;
        reloj.Stop();
        version = form is FrmAyuda ? form.Controls["lblVersion"].Text : form.GetType().Name;
        form.Close();
      };
      reloj.Start();
      string mensaje = null;
      Result resultado = comando.Execute(new ExternalCommandData(new UIApplication(new Application())), ref mensaje, new ElementSet());
      reloj.Dispose();

      Assert.Equal(Result.Succeeded, resultado);
      // The version label must end with a space followed by AppCore.VERSION.
      Assert.EndsWith(" " + AppCore.VERSION, version);
    }

    [Fact]
    public void LimpiarParametrosTyposDuplicadosQuitaLaVersionDelTipoCopiado()
    {
      string carpeta = Path.Combine(Path.GetTempPath(), "comandos-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(carpeta);
      try
      {
        string proyecto = Path.Combine(carpeta, "Copias.rvt");
        // Two types of Mesa carry the same version value a_b_c, and the only instance uses Copia.
        File.WriteAllLines(proyecto, new[]
        {
          "BINDING IxviRioVersionFile|Type|Text|9ebe2bd5-2f60-433b-9057-70fea4100f24|PG_DATA|OST_Furniture",
          "FAMILY Mesa|OST_Furniture", "TYPE Original", "TYPE Copia",
          "SYMBOL Mesa|Original", "VALUE IxviRioVersionFile|Text|a_b_c",
          "SYMBOL Mesa|Copia", "VALUE IxviRioVersionFile|Text|a_b_c",
          "INSTANCE Mesa|Copia",
        });
        var uiapp = new UIApplication(new Application());
        Document doc = uiapp.OpenAndActivateDocument(proyecto).Document;
        // The analysis queues an instance whose type the catalogue doesn't know.
        FamilyInstance copia = new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Single();
        Variables.ElementosParaEliminarParametros.Add(copia);

        RequestHandler.Execute(uiapp, RequestId.LimpiarParametrosTyposDuplicados, null, null, null);

        FamilySymbol[] tipos = new FilteredElementCollector(doc).OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>().OrderBy(s => s.Name).ToArray();
        // Ordered by name, "Copia" comes before "Original". So tipos[0] is the copied type whose
        // value must be cleared, and tipos[1] keeps a_b_c.
        Assert.True(string.IsNullOrEmpty(ParametroCompartido.ObtenerValorComoString(tipos[0], "IxviRioVersionFile")));
        Assert.Equal("a_b_c", ParametroCompartido.ObtenerValorComoString(tipos[1], "IxviRioVersionFile"));
        // The handled instance must also leave the queue.
        Assert.DoesNotContain(copia, Variables.ElementosParaEliminarParametros);
      }
      finally
      {
        // The recursive delete runs even when an assertion fails.
        Directory.Delete(carpeta, true);
      }
    }
  }
}

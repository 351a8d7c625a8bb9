// Stands in for WPF (PresentationCore) under Mono, which has none: the clipboard, handed on to
// the one of WinForms, which Mono has.
namespace System.Windows
{
  public static class Clipboard
  {
    public static void SetText(string text) { Forms.Clipboard.SetText(text); }
  }
}

// Stands in for Infragistics' WPF controls (InfragisticsWPF assemblies): the XML namespaces
// by which the add-in's .xaml files name them.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://infragistics.com/DataPresenter", "Infragistics.Windows.DataPresenter")]
[assembly: XmlnsDefinition("http://infragistics.com/Editors", "Infragistics.Windows.Editors")]
[assembly: XmlnsDefinition("http://infragistics.com/Windows", "Infragistics.Windows.Controls")]
[assembly: XmlnsDefinition("http://schemas.infragistics.com/xaml", "Infragistics.Controls.Editors")]
[assembly: XmlnsDefinition("http://schemas.infragistics.com/xaml", "Infragistics.Controls.Menus")]

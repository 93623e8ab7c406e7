// Example: plays Revit's part for the add-in. It reads the manifest, creates the add-in's application class as Revit
// does, calls OnStartup on the stand-in host, prints the ribbon it built, then runs the command of the button named on
// the command line on a small stand-in document, and the external events that command queued.
//   mono examples/RevitHost/bin/Debug/net48/RevitHost.exe [ButtonName]
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

internal static class Program
{
    private static int Main(string[] args)
    {
        var folder = AppDomain.CurrentDomain.BaseDirectory;
        var addIn = XDocument.Load(Path.Combine(folder, "Concept.addin")).Descendants("AddIn").First();
        var assembly = Assembly.LoadFrom(Path.Combine(folder, (string)addIn.Element("Assembly")));
        var app = (IExternalApplication)assembly.CreateInstance((string)addIn.Element("FullClassName"), true);

        var host = new UIControlledApplication();
        Console.WriteLine($"OnStartup: {app.OnStartup(host)}");
        foreach (var tab in host.Tabs)
            foreach (var panel in host.GetRibbonPanels(tab))
            {
                Console.WriteLine($"{tab} / {panel.Name}");
                foreach (var item in panel.GetItems())
                {
                    Console.WriteLine($"  {item.Name}: {item.ItemText?.Trim()} {(item as PushButton)?.ClassName}");
                    if (item is PulldownButton pulldown)
                        foreach (var button in pulldown.GetItems()) Console.WriteLine($"    {button.Name}: {button.ItemText} -> {button.ClassName}");
                }
            }

        if (args.Length == 0) return 0;
        var pressed = host.Tabs.SelectMany(host.GetRibbonPanels).SelectMany(p => p.GetItems())
            .SelectMany(i => i is PulldownButton p ? p.GetItems().Cast<RibbonItem>() : new[] { i })
            .OfType<PushButton>().FirstOrDefault(b => b.Name == args[0]);
        if (pressed == null)
        {
            Console.WriteLine($"Нет кнопки {args[0]}");
            return 1;
        }

        // A small model: two levels, a 3D view, a masonry wall with a door in it.
        var doc = new Document("Пример");
        doc.Add(new Level { Name = "Этаж 01 (отм. +0,000)", Elevation = 0 });
        doc.Add(new Level { Name = "Этаж 02 (отм. +3,300)", Elevation = 3300 / 304.8 });
        doc.Add(new ViewFamilyType { Name = "3D", ViewFamily = ViewFamily.ThreeDimensional });
        doc.ActiveView = doc.Add(new View3D { Name = "{3D}" });
        var wallType = doc.Add(new WallType { Name = "Кладка 250" });
        var wall = doc.Add(new Wall { TypeId = wallType.Id }).SetBox(new XYZ(0, 0, 0), new XYZ(30, 1, 10));
        var door = doc.Add(new FamilySymbol(BuiltInCategory.OST_Doors) { Name = "900х2100", FamilyName = "Дверь" });
        doc.Add(new FamilyInstance(BuiltInCategory.OST_Doors) { TypeId = door.Id, Host = wall }).SetBox(new XYZ(5, 0, 0), new XYZ(8, 1, 7));

        var uiapp = new UIApplication(new Application()) { ActiveUIDocument = new UIDocument(doc) };
        uiapp.ActiveUIDocument.Application = uiapp;
        host.ActivateView(doc);
        var command = (IExternalCommand)assembly.CreateInstance(pressed.ClassName, true);
        var message = "";
        Console.WriteLine($"{pressed.ClassName}: {command.Execute(new ExternalCommandData(uiapp), ref message, new ElementSet())} {message}");
        Console.WriteLine($"Внешних событий выполнено: {ExternalEvent.RunPending(uiapp)}");
        return 0;
    }
}

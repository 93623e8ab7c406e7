/*
 * Plain data record holding a wall's thickness, height, material name, group name and type name as
 * settable properties.
 */
using Autodesk.Revit.DB;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Forms;

namespace Concept.MLTest
{
	public class WallClassCSV
	{
		public double Thickness { get; set; }
		public double Height { get; set; }
		public string MaterialName { get; set; }
		public string GroupName { get; set; }
		public string TypeName { get; set; }
	}
}

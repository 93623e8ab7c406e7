/*
 * Writes the ADSK_Количество quantity onto ducts, duct insulation and duct fittings, with one
 * static method per kind. The methods set values without opening a transaction, so the caller must
 * have one running. When a parameter is missing, a method does not stop; it catches the
 * NullReferenceException from the null lookup result and records the element's type id. The
 * returned HashSet holds each such type once, so callers can merge results and report the families
 * to fix.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Lighting;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using OfficeOpenXml;
using System.Windows;
using Autodesk.Revit.UI.Selection;

namespace Concept
{
    //Задать количество для воздуховодов, изоляции и соединительных деталей воздуховодов
    [TransactionAttribute(TransactionMode.Manual)]
    internal static class SetADSK_Count
    {
        /// <summary>
        /// Writes length times coeff in metres. CURVE_ELEM_LENGTH in feet goes to millimetres via
        /// Features and is then multiplied by 0.001; for example, 2500 mm with coeff 1.1 gives
        /// 2.75. A duct lacking the length or ADSK_Количество parameter ends up in the returned
        /// set.
        /// </summary>
        public static HashSet<int> DuctsByCoeff(Document doc, List<Element> ducts, double coeff = 1)
        {
            View _view = doc.ActiveView;
            HashSet<int> idsWithoutParams = new HashSet<int>();

            BuiltInParameter overallSizeParam = BuiltInParameter.CURVE_ELEM_LENGTH;
            string param = "ADSK_Количество";

            foreach (Element duct in ducts)
            {
                try
                {
                    double oaAllSize = duct.get_Parameter(overallSizeParam).AsDouble();
                    double oaAllSizeMm = Features.ConvertFeetToMillimetres(oaAllSize);
                    double oaAllSizeCount = oaAllSizeMm * coeff * 0.001;
                    duct.LookupParameter(param).Set(oaAllSizeCount);
                }
                catch (NullReferenceException)
                {
                    // Records the type id, not the instance id, so many ducts of one type report
                    // only once.
                    idsWithoutParams.Add(duct.GetTypeId().IntegerValue);
                }
            }

            return idsWithoutParams;
        }

        /// <summary>
        /// On duct hosts, ADSK_Количество becomes the insulation surface area in square metres
        /// times coeff; for example, 1.5 m² with coeff 1.2 gives 1.8.
        /// </summary>
        public static HashSet<int> DuctsInsulationAsArea(Document doc, List<Element> ductsInsulation, double coeff = 1)
        {
            BuiltInParameter builtInParamSquare = BuiltInParameter.RBS_CURVE_SURFACE_AREA;
            string param = "ADSK_Количество";
            string hostCategory;
            string paramNoInsulation = "ELVORIA_Кол-во изоляции";
            HashSet<int> idsWithoutParams = new HashSet<int>();

            foreach (Element ductInsulation in ductsInsulation)
            {
                // Every element must be an InsulationLiningBase whose host exists in the document,
                // since the host's category picks the branch.
                ElementId ductId = (ductInsulation as InsulationLiningBase).HostElementId;
                Element el = doc.GetElement(ductId);
                // The host category is compared by its enum name, so insulation on ducts takes its
                // area, while other hosts take ELVORIA_Кол-во изоляции from the host.
                hostCategory = ((BuiltInCategory)el.Category.Id.IntegerValue).ToString();
                if (hostCategory == "OST_DuctCurves")
                {
                    double insulationSquare = ductInsulation.get_Parameter(builtInParamSquare).AsDouble();
                    double insulationSquareM2 = Features.ConvertFeetToMetersArea(insulationSquare);
                    double insulationCount = insulationSquareM2 * coeff;
                    try
                    {
                        ductInsulation.LookupParameter(param).Set(insulationCount);
                    }
                    catch (NullReferenceException)
                    {
                        idsWithoutParams.Add(ductInsulation.GetTypeId().IntegerValue);
                        continue;
                    }
                }
                else
                {
                    try
                    {
                        // Reads the host's ELVORIA_Кол-во изоляции as a raw double, so the result
                        // is in that parameter's internal units. A host without it is reported by
                        // the insulation's type id.
                        double noCountInsulation = el.LookupParameter(paramNoInsulation).AsDouble();
                        double insulationCount = noCountInsulation * coeff;
                        ductInsulation.LookupParameter(param).Set(insulationCount);
                    }
                    catch (NullReferenceException)
                    {
                        idsWithoutParams.Add(ductInsulation.GetTypeId().IntegerValue);
                        continue;
                    }
                }
            }

            return idsWithoutParams;
        }

        /// <summary>
        /// Gives every fitting a quantity of exactly 1, so fittings are counted by the piece.
        /// </summary>
        public static HashSet<int> DuctFittings(Document doc, List<Element> ductFittings)
        {
            View _view = doc.ActiveView;
            string param = "ADSK_Количество";
            HashSet<int> idsWithoutParams = new HashSet<int>();

            foreach (Element ductFitting in ductFittings)
            {
                try
                {
                    // This call alone never throws when the parameter is missing, since it returns
                    // null; that case is caught by the catch below, which reports the type.
                    ductFitting.LookupParameter(param);
                }
                catch (NullReferenceException)
                {
                    idsWithoutParams.Add(ductFitting.GetTypeId().IntegerValue);
                    continue;
                }

                try
                {
                    // A missing ADSK_Количество makes Set throw here, which adds the fitting's
                    // type id.
                    ductFitting.LookupParameter(param).Set(1.0);
                }
                catch (NullReferenceException)
                {
                    idsWithoutParams.Add(ductFitting.GetTypeId().IntegerValue);
                }
            }

            return idsWithoutParams;
        }
    }
}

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
        /// Returns the type ids of elements that lack the parameter; each type appears once,
        /// however many of its instances fail.
        /// </summary>
        public static HashSet<int> DuctsByCoeff(Document doc, List<Element> ducts, double coeff = 1)
        {
            Document _doc = doc;
            View _view = doc.ActiveView;
            List<Element> _ducts = ducts;
            HashSet<int> idsWithoutParams = new HashSet<int>();

            BuiltInParameter oAollSizeParam = BuiltInParameter.CURVE_ELEM_LENGTH;
            string param = "ADSK_Количество";
            double _coeff = coeff;

            foreach (Element duct in _ducts)
            {
                try
                {
                    double oaAllSize = duct.get_Parameter(oAollSizeParam).AsDouble();
                    double oaAllSizeMm = Features.ConvertFeetToMillimetres(oaAllSize);
                    // The length goes from feet to mm to metres and is then scaled; for example,
                    // 10 ft is 3048 mm, which gives 3.048 with coeff 1.
                    double oaAllSizeCount = oaAllSizeMm * _coeff * 0.001;
                    duct.LookupParameter(param).Set(oaAllSizeCount);
                }
                catch (NullReferenceException)
                {
                    // A NullReferenceException here means the count parameter is missing on the
                    // instance, so the type is reported instead of stopping the loop.
                    idsWithoutParams.Add(duct.GetTypeId().IntegerValue);
                }
            }

            return idsWithoutParams;
        }

        public static HashSet<int> DuctsInsulationAsArea(Document doc, List<Element> ductsInsulation, double coeff = 1)
        {
            Document _doc = doc;
            List<Element> _ductsInsulation = ductsInsulation;
            BuiltInParameter builtInParamSquare = BuiltInParameter.RBS_CURVE_SURFACE_AREA;
            string param = "ADSK_Количество";
            double _coeff = coeff;
            string isduct;
            string paramNoInsulation = "ELVORIA_Кол-во изоляции";
            HashSet<int> idsWithoutParams = new HashSet<int>();

            foreach (Element ductInsulation in _ductsInsulation)
            {
                ElementId ductId = (ductInsulation as InsulationLiningBase).HostElementId;
                Element el = doc.GetElement(ductId);
                // The host category is compared by its enum name, so insulation on ducts takes its
                // area, while other hosts take ELVORIA_Кол-во изоляции from the host.
                isduct = ((BuiltInCategory)el.Category.Id.IntegerValue).ToString();
                if (isduct == "OST_DuctCurves")
                {
                    double insulationSquare = ductInsulation.get_Parameter(builtInParamSquare).AsDouble();
                    // The value is converted to square metres despite the Mm in the variable name.
                    double insulationSquareMm = Features.ConvertFeetToMetersArea(insulationSquare);
                    double insulationCount = insulationSquareMm * _coeff;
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
                        double noCountInsulation = el.LookupParameter(paramNoInsulation).AsDouble();
                        double insulationCount = noCountInsulation * _coeff;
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

        public static HashSet<int> DuctFittings(Document doc, List<Element> ductFittings)
        {
            Document _doc = doc;
            View _view = doc.ActiveView;
            List<Element> _ductFittings = ductFittings;
            string param = "ADSK_Количество";
            HashSet<int> idsWithoutParams = new HashSet<int>();

            foreach (Element ductFitting in _ductFittings)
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
                    // A fitting always counts as one piece.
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

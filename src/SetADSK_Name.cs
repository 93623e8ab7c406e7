/*
 * Builds the ADSK_Наименование text of ducts, duct insulation and duct fittings from the
 * ADSK_Обозначение template on their type, filling placeholders with sizes, wall thickness and
 * angle. Each method edits the elements passed in without opening a transaction. Each also
 * collects into a HashSet the type ids of elements whose parameters are missing, for the caller to
 * report. Wall thickness is read from ADSK_Толщина стенки, so that parameter must be filled before
 * these methods run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
    //Задать наименование для воздуховодов, изоляции и соединительных деталей воздуховодов
    [TransactionAttribute(TransactionMode.Manual)]
    internal static class SetADSK_Name
    {
        /// <summary>
        /// Names only rectangular ducts; others are left untouched and not reported. The template's
        /// [w], [h] and [ADSK_t] are replaced; for example, width 500, height 300 and thickness 0.8
        /// turn "[w]x[h] t=[ADSK_t]" into "500x300 t=0.8".
        /// </summary>
        public static HashSet<int> DuctsByADSKDesignation(Document doc, List<Element> ducts)
        {
            View _view = doc.ActiveView;
            HashSet<int> idsWithoutParams = new HashSet<int>();
            double feetToMillimetre = 304.80370641306996;

            // Shape is compared by its enum name, and the cast expects every element in the list
            // to be a Duct.
            List<Element> ductsRect = ducts.Where(it => ((it as Duct).DuctType as MEPCurveType).Shape.ToString() == "Rectangular").ToList();
            foreach (Element duct in ductsRect)
            {
                try
                {
                    Parameter ductTypeDesignationADSK = (duct as Duct).DuctType.LookupParameter("ADSK_Обозначение");
                    Parameter ductInstNameADSK = duct.LookupParameter("ADSK_Наименование");
                    // The internal value is scaled by the local factor and then rounded to one
                    // decimal place for [ADSK_t].
                    double ductThick = duct.LookupParameter("ADSK_Толщина стенки").AsDouble() * feetToMillimetre;
                    double ductThickRounded = Math.Round(ductThick, 1);
                    string desStr = ductTypeDesignationADSK.AsString();
                    double heightMM = Features.ConvertFeetToMillimetres((duct as MEPCurve).Height);
                    double widthMM = Features.ConvertFeetToMillimetres((duct as MEPCurve).Width);
                    // ToString uses the current culture, so fractional sizes are written with that
                    // culture's decimal separator.
                    string resultStr = desStr.Replace("[w]", widthMM.ToString());
                    resultStr = resultStr.Replace("[h]", heightMM.ToString());
                    resultStr = resultStr.Replace("[ADSK_t]", ductThickRounded.ToString());
                    ductInstNameADSK.Set(resultStr);
                }
                catch (Exception)
                {
                    // Any failure, not only a missing parameter, lands here and reports the duct's
                    // type; the name is left unchanged because Set is the last step.
                    idsWithoutParams.Add(duct.GetTypeId().IntegerValue);
                    continue;
                }
            }

            return idsWithoutParams;
        }

        /// <summary>
        /// Copies the insulation type's ADSK_Обозначение verbatim into the instance's
        /// ADSK_Наименование, with no placeholders filled.
        /// </summary>
        public static HashSet<int> DuctsInsulationByADSKDesignation(Document doc, List<Element> ductsInsulation)
        {
            View _view = doc.ActiveView;
            HashSet<int> idsWithoutParams = new HashSet<int>();

            foreach (Element ductInsulation in ductsInsulation)
            {
                ElementId insulationTypeId = ductInsulation.GetTypeId();
                Element insulationElType = doc.GetElement(insulationTypeId);
                try
                {
                    Parameter ductInsulationTypeDesignationADSK = insulationElType.LookupParameter("ADSK_Обозначение");
                    Parameter ductInsulationInstNameADSK = ductInsulation.LookupParameter("ADSK_Наименование");
                    string desStr = ductInsulationTypeDesignationADSK.AsString();
                    ductInsulationInstNameADSK.Set(desStr);
                }
                catch (NullReferenceException)
                {
                    // Uses the type id fetched before the try, the same value the other methods
                    // get from GetTypeId.
                    idsWithoutParams.Add(insulationTypeId.IntegerValue);
                }
            }

            return idsWithoutParams;
        }

        /// <summary>
        /// A fitting needs ADSK_Толщина стенки and a family symbol; otherwise it is reported and
        /// its name is left untouched. A missing ELVORIA_Угол only produces the not-found angle
        /// text, and the designation template comes from the fitting's type.
        /// </summary>
        public static HashSet<int> DuctFittingsByADSKDesignation(Document doc, List<Element> ductFittings)
        {
            View _view = doc.ActiveView;
            BuiltInParameter builtInParamAngle = BuiltInParameter.RBS_DUCT_BEND_ANGLE;
            string paramAngle = "ELVORIA_Угол";
            string paramThickWall = "ADSK_Толщина стенки";
            string paramDesignation = "ADSK_Обозначение";
            string paramName = "ADSK_Наименование";
            string angleStr;
            string ductFittingDesStr;
            double feetPerMillimetre = 0.0032808;
            HashSet<int> idsWithoutParams = new HashSet<int>();

            foreach (Element ductFitting in ductFittings)
            {
                // A fitting with no bend angle parameter (a tee, a transition) gives null here; the
                // value is overwritten by ELVORIA_Угол on the next line.
                angleStr = ductFitting.get_Parameter(builtInParamAngle)?.AsString();
                try
                {
                    // AsValueString returns the angle formatted with its display units, not the
                    // raw number.
                    angleStr = ductFitting.LookupParameter(paramAngle).AsValueString();
                }
                catch (NullReferenceException)
                {
                    angleStr = "УГОЛ НЕ НАЙДЕН";
                }

                string thickRoundedStr;
                try
                {
                    // Divides the internal value by feet per millimetre and rounds to two places.
                    // VACCalculation writes 0.8 × 0.0032808 feet, which comes back as "0.8".
                    thickRoundedStr = Convert.ToString(Math.Round(ductFitting.LookupParameter(paramThickWall).AsDouble() / feetPerMillimetre, 2));
                    // A value that rounds to zero also renders as "0"; for example, 0.001 mm gets
                    // the zero-thickness text.
                    if (thickRoundedStr == "0")
                    {
                        thickRoundedStr = "ТОЛЩИНА СТЕНКИ НОЛЬ";
                    }
                }
                catch (NullReferenceException)
                {
                    idsWithoutParams.Add(ductFitting.GetTypeId().IntegerValue);
                    continue;
                }

                try
                {
                    ductFittingDesStr = (ductFitting as FamilyInstance).Symbol.LookupParameter(paramDesignation).AsString();
                    // The fallback text contains no placeholders, so the replacements below leave
                    // it as is and it becomes the name.
                    if (ductFittingDesStr == null || ductFittingDesStr == "")
                    {
                        ductFittingDesStr = "Не найдено ADSK_Обозначение + " + thickRoundedStr + " + " + angleStr;
                    }
                }
                catch (NullReferenceException)
                {
                    idsWithoutParams.Add(ductFitting.GetTypeId().IntegerValue);
                    continue;
                }

                string resultStr;
                // [razm] is filled from the bend angle parameter (removed when there is none), and
                // [ELVORIA_Угол] from the ELVORIA angle, or from the not-found text.
                ductFittingDesStr = ductFittingDesStr.Replace("[razm]", ductFitting.get_Parameter(builtInParamAngle)?.AsString());
                resultStr = ductFittingDesStr.Replace("[ELVORIA_Угол]", angleStr);
                resultStr = resultStr.Replace("[ADSK_t]", thickRoundedStr);

                try
                {
                    // A fitting missing ADSK_Наименование is reported only after all the text has
                    // been built.
                    ductFitting.LookupParameter(paramName).Set(resultStr);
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

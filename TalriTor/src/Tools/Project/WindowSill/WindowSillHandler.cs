/*
 * Rewrites the "Below" text of dimensions from the door or window each span measures.
 * HandleDimension walks each dimension's segments and pairs neighbouring references.
 * GetSegmentBelow builds a text only when both references of a pair lie on the same door or window
 * instance. It reads heights from built-in parameters, optionally replaced by a parameter name
 * chosen in settings. Errors are shown in a message box per segment and do not stop the loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

using TalriTor.Properties;
using TalriTor.Common;
using System.Windows.Forms;
using Autodesk.Revit.DB.Architecture;

namespace TalriTor.Tools.Project.WindowSill
{
  public class WindowSillHandler
  {

    /// <summary>
    /// A dimension with three references has two segments: segment 0 uses references 0 and 1,
    /// segment 1 uses references 1 and 2. Each Below is written only when its value differs.
    /// </summary>
    public void HandleDimension(ICollection<ElementId> ids, Document doc)
    {

      if (ids.Count > 0)
      {

        foreach (var id in ids)
        {
          var dim = doc.GetElement(id) as Dimension;

          if (dim.Segments.Size > 1)
          { // více segmentů
            int j = 0;
            foreach (var m in dim.Segments)
            {
              try
              {
                var ds = m as DimensionSegment;
                var first = dim.References[j];
                var second = dim.References[j + 1];
                string sValue = GetSegmentBelow(doc, first, second);

                if (ds.Below != sValue)
                  ds.Below = sValue;
              }
              catch (Exception ex)
              {
                MessageBox.Show(ex.Message);
              }
              j++;
            }
          }
          else
          { // jeden segment

            try
            {
              // A single-segment dimension with fewer than two references is skipped.
              if (dim.References.Size > 1)
              {
                Autodesk.Revit.DB.Reference first = dim.References[0];
                Autodesk.Revit.DB.Reference second = dim.References[1];
                string sValue = GetSegmentBelow(doc, first, second);

                if (dim.Below != sValue)
                  dim.Below = sValue;
              }
              else
                continue;

            }
            catch (Exception ex)
            {
              MessageBox.Show(ex.Message);
            }
          }
        }
      }

    }

    /// <summary>
    /// Returns "height (sill)" for a window, e.g. "1250 (900)", and the height alone for a door. It
    /// returns an empty string when the shared element is not a family instance, and null for other
    /// categories or when the references lie on different elements.
    /// </summary>
    private string GetSegmentBelow(Document doc, Reference firstRef, Reference secondRef)
    {
      // correct selection?
      if (firstRef.ElementId == secondRef.ElementId)
      {
        var element = doc.GetElement(firstRef.ElementId) as FamilyInstance;
        if (element != null)
        {
          var cat = element.Category.Id.IntegerValue;

          if (cat == (int)BuiltInCategory.OST_Windows)
          { // OST_Windows
            // Default height comes from the type's CASEWORK_HEIGHT. A configured parameter name
            // overrides it, looked up on the type first, then on the instance.
            double height = element.Symbol.get_Parameter(BuiltInParameter.CASEWORK_HEIGHT).AsDouble();
            var propName = Properties.Settings.Default.WinHeightParam;
            if (!string.IsNullOrEmpty(propName))
            {
              IList<Parameter> sym_params = element.Symbol.GetParameters(propName);
              if (sym_params.Count > 0)
              {
                height = sym_params.First().AsDouble();
              }
              else
              {
                IList<Parameter> inst_params = element.GetParameters(propName);
                if (inst_params.Count > 0)
                {
                  height = inst_params.First().AsDouble();
                }
              }
            }

            double sillHeight = element.get_Parameter(BuiltInParameter.INSTANCE_SILL_HEIGHT_PARAM).AsDouble();
            // Values pass through Utils.ConvertToMillimeters and are rounded to whole numbers.
            return string.Format("{0} ({1})", Math.Round(Utils.ConvertToMillimeters(height)), Math.Round(Utils.ConvertToMillimeters(sillHeight)));
          }
          else if (cat == (int)BuiltInCategory.OST_Doors)
          { // OST_Doors
            double height = element.Symbol.get_Parameter(BuiltInParameter.CASEWORK_HEIGHT).AsDouble();

            var propName = Properties.Settings.Default.DoorHeightParam;
            if (!string.IsNullOrEmpty(propName))
            {
              IList<Parameter> sym_params = element.Symbol.GetParameters(propName);
              if (sym_params.Count > 0)
              {
                height = sym_params.First().AsDouble();
              }
              else
              {
                IList<Parameter> inst_params = element.GetParameters(propName);
                if (inst_params.Count > 0)
                {
                  height = inst_params.First().AsDouble();
                }
              }
            }
            return Math.Round(Utils.ConvertToMillimeters(height)).ToString();
          }
        }
        else
        {
          return string.Empty;
        }
      }
      // Reached when the two references lie on different elements, or on a family instance that is
      // neither a window nor a door.
      return null;
    }
  }
}

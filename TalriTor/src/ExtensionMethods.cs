/*
 * Extension methods that read values from Revit elements and return them as strings or as numbers
 * passed through the Utils conversions. String reads go through GetParamValue, which decides
 * whether the value comes from the element itself or, for family instances, from their symbol, and
 * turns any failure into an empty string. Numeric reads take a built-in computed parameter, which
 * Revit reports in its internal units. The gross area and volume read deletes inserts inside a
 * transaction that is then rolled back. Length and thickness accept only certain host kinds and
 * throw a plain Exception for the others.
 */
using Autodesk.Revit.DB;
using TalriTor.Common;
using MelroBex.Handlers.Attribute;
using System;

namespace TalriTor
{
    public static class ExtensionMethods
    {
        public static string BT_GetManufacturer(this Element element)
        {
            return GetParamValue(element, BuiltInParameter.ALL_MODEL_MANUFACTURER);
        }
        public static string BT_GetDescription(this Element element)
        {
            return GetParamValue(element, BuiltInParameter.ALL_MODEL_DESCRIPTION);
        }

        public static string BT_GetFullDescription(this Element element)
        {
            return GetParamValue(element, BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS);
        }


        /// <summary>
        /// Any exception in the try ends in string.Empty, including a null element or a parameter
        /// the element does not have, so callers cannot tell a missing value from an empty one.
        /// </summary>
        private static string GetParamValue(Element element, BuiltInParameter param)
        {
            try
            {
                if (element.IsValidObject)
                {
                    if (element is WallType || element is FloorType || element is CeilingType || element is RoofType)
                    {
                        var type = element as ElementType;
                        return type.get_Parameter(param).AsString();
                    }
                    if (element is FamilyInstance && param != BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS)
                    {
                        // Family instances keep these values on their symbol, so the instance's
                        // own parameter is not used; only the instance comments are its own.
                        return (element as FamilyInstance).Symbol.get_Parameter(param).AsString();
                    }
                    
                    return element.get_Parameter(param).AsString();
                }
                // An element that is no longer valid throws here, so the catch below returns an
                // empty string as for any other failure.
                throw new Exception();
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public static double BT_NetArea(this HostObject hostObject)
        {
            var value = hostObject.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble();
            return Utils.ConvertToM2(value); 
        }

        public static double[] BT_GrossAreaVolume(this HostObject hostObject)
        {
            var doc = hostObject.Document;
            // All four insert flags are set. If the host has none, the computed values read next
            // are returned unchanged as the gross figures.
            var inserts = hostObject.FindInserts(true, true, true, true);
            var grossArea = hostObject.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble();
            var grossVolume = hostObject.get_Parameter(BuiltInParameter.HOST_VOLUME_COMPUTED).AsDouble();

            if (inserts.Count > 0)
            {
                // Regenerate is needed so the computed area and volume reflect the host without
                // its inserts. RollBack then restores the inserts, leaving the model as it was.
                // Starting this transaction fails if one is already open on the document.
                using (Transaction t = new Transaction(doc))
                {
                    t.Start("SOLVERIA - temp delete inserts");
                    doc.Delete(inserts);
                    doc.Regenerate();
                    grossArea = hostObject.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble();
                    grossVolume = hostObject.get_Parameter(BuiltInParameter.HOST_VOLUME_COMPUTED).AsDouble();

                    t.RollBack();
                }
            }
            // Index 0 holds the area and index 1 the volume.
            return new double[] { Utils.ConvertToM2(grossArea),Utils.ConvertToM3(grossVolume)}; 
        }

        public static double BT_Length(this HostObject hostObject)
        {
            // Only walls are handled; any other host throws, so callers must catch.
            if(hostObject is Wall)
            {
                var value = hostObject.get_Parameter(BuiltInParameter.CURVE_ELEM_LENGTH).AsDouble();
                return Utils.ConvertToMeters(value);
            }
            throw new Exception();
        }

        public static double BT_Height(this Wall wall)
        {
            var value = wall.get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM).AsDouble();
            return Utils.ConvertToMeters(value);
        }

        public static double BT_NetVolume(this HostObject hostObject)
        {
            var value = hostObject.get_Parameter(BuiltInParameter.HOST_VOLUME_COMPUTED).AsDouble();
            return Utils.ConvertToM3(value);
        }

        public static double BT_Perimeter(this HostObject hostObject)
        {
            var value = hostObject.get_Parameter(BuiltInParameter.HOST_PERIMETER_COMPUTED).AsDouble();
            return Utils.ConvertToMeters(value);
        }

        public static double BT_WidthInMeters(this CompoundStructureLayer layer)
        {
            return Utils.ConvertToMeters(layer.Width);
        }

        public static double BT_Thickness(this HostObject hostObject)
        {

            // Floors and roofs read a thickness parameter, while walls use their WallType width;
            // any other host throws.
            if (hostObject is Floor)
            {
                var value = hostObject.get_Parameter(BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM).AsDouble();
                return Utils.ConvertToMeters( value);
            }
            if (hostObject is Wall)
            {
                var value = (hostObject as Wall).WallType.Width;
                return Utils.ConvertToMeters(value);
            }
            if (hostObject is RoofBase)
            {
                var value = hostObject.get_Parameter(BuiltInParameter.ROOF_ATTR_THICKNESS_PARAM).AsDouble();
                return Utils.ConvertToMeters( value);
            }
            throw new Exception();
        }

        public static double BT_LevelHeight(this Level level)
        {
            var value = level.get_Parameter(BuiltInParameter.LEVEL_ELEV).AsDouble();
           return Utils.ConvertToMeters(value);
        }

        public static ElementId BT_ElementId(this MelroBex.Handlers.Element.ElementHandler.ElementInfo elementInfo)
        {
            // Convert.ToInt32 throws when Id cannot be turned into a 32-bit integer.
            return new ElementId(Convert.ToInt32(elementInfo.Id));

        }
        public static ElementId BT_ElementId(this AttributeHandler.AttributeInfo attributeInfo)
        {
            return new ElementId(Convert.ToInt32(attributeInfo.Id));
        }

        public static string BT_GetUserData(this Element element)
        {
            return "";
        }
        public static void BT_SetUserData(this Element element, string data)
        {
        }
    }
}

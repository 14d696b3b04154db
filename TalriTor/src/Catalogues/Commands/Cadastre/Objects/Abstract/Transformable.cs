/*
 * Parses an SVG-style transform attribute on top of the x/y position inherited from Placeable,
 * reading rotation, translation and scale with separate regular expressions. Each getter re-reads
 * the string on every call. Rotation defaults to 0, while translation and scale return null when
 * the attribute is empty or holds no matching term.
 */
using System;
using System.Xml.Serialization;
using TalriTor.Cadastre.Objects;

namespace TalriTor.Catalogues.Commands.Cadastre.Objects.Abstract
{
    public class Transformable : Placeable
    {
        [XmlAttribute("transform")]
        public string Transform { get; set; }

        //Rotation
        public double GetRotation()
        {
            // Stays 0 without a transform or rotate term, and also when parsing fails:
            // rotate(1.2.3) matches [0-9.]+ but Parse throws, and the catch swallows it.
            double rotation = 0;
            if (!String.IsNullOrEmpty(Transform))
            {
                // The angle may be signed, such as rotate(-30). Only the first number is read; any
                // rotation center is ignored. Degrees become radians, e.g. 90 → π/2.
                var regexRotate = System.Text.RegularExpressions.Regex.Match(Transform, @"rotate\(([-+]?[0-9.]+)");
                if (regexRotate.Success)
                {
                    try
                    {
                        // InvariantCulture keeps the dot as the decimal separator whatever the
                        // machine's locale.
                        double angle = double.Parse(regexRotate.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
                        rotation = Math.PI * angle / 180;
                    }
                    catch
                    {

                    }
                }
            }
            return rotation;
        }

        public Point GetTranslation()
        {
            // Null rather than a zero point when nothing matches; image placement substitutes an
            // empty Point.
            Point translation = null;
            if (!String.IsNullOrEmpty(Transform))
            {
                // The two numbers must be separated by whitespace alone, so translate(10,20) or
                // translate(10) do not match and give null; translate(12.5 -3) gives X 12.5 and Y
                // -3.
                var regexTranslate = System.Text.RegularExpressions.Regex.Match(Transform, @"translate\(\s*([-+]?[0-9]*\.?[0-9]+)\s+([-+]?[0-9]*\.?[0-9]+)\s*\)");
                if (regexTranslate.Success)
                {
                    try
                    {
                        translation = new Point();
                        translation.X = double.Parse(regexTranslate.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
                        translation.Y = double.Parse(regexTranslate.Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    catch
                    {

                    }
                }
            }
            return translation;
        }

        public Point GetScale()
        {
            Point scale = null;
            if (!String.IsNullOrEmpty(Transform))
            {
                // A single-value scale(2) does not match, so the result is null and the image
                // keeps a scale of 1.
                var regexScale = System.Text.RegularExpressions.Regex.Match(Transform, @"scale\(\s*([-+]?[0-9]*\.?[0-9]+)\s+([-+]?[0-9]*\.?[0-9]+)\s*\)");
                if (regexScale.Success)
                {
                    try
                    {
                        scale = new Point();
                        scale.X = double.Parse(regexScale.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
                        // Negative factors are kept as read; image placement takes the absolute
                        // value of the scaled width and height.
                        scale.Y = double.Parse(regexScale.Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    catch
                    {

                    }
                }
            }
            return scale;
        }
    }
}

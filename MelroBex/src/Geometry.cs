/*
 * Declares geometry types for JSON exchange: 2D and 3D points, a path as a list of 3D points, a
 * polygon with a normal, an outline path and hole paths, and a shape as a list of polygon faces.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace MelroBex
{
	public partial struct Point2D
		: IJsonSerializable, IJsonDeSerializable
	{
		/// <summary>
		/// Point2D is a struct, so assigning it copies both coordinates, unlike the class Point3D.
		/// </summary>
		public double X { get; set; }
		public double Y { get; set; }

		public JObject ToJson()
		{
			// Keys are lowercase, so readers of this JSON must use "x" and "y", not "X" and "Y".
			return new JObject {
				["x"] = X,
				["y"] = Y
			};
		}
	}

	public partial class Point3D
		: IJsonSerializable, IJsonDeSerializable
	{
		public double X { get; set; }
		public double Y { get; set; }
		public double Z { get; set; }

		public JObject ToJson()
		{
			return new JObject {
				["x"] = X,
				["y"] = Y,
				["z"] = Z
			};
		}
	}

	public partial class Path3D
		: List<Point3D>, IJsonSerializable, IJsonDeSerializable
	{
	}

	public partial class Polygon3D
		: IJsonSerializable, IJsonDeSerializable
	{
		public TPoint3D NormalVector { get; set; }
		public Path3D Outline { get; set; }
		public IList<Path3D> Holes { get; set; }
	}

	public partial class Shape3D
		: IJsonSerializable, IJsonDeSerializable
	{
		public IList<Polygon3D> Faces { get; set; }
	}
}

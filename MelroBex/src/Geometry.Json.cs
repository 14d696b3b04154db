using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace MelroBex
{
	/// <summary>
	/// The other half of the geometry types of Geometry.cs. Missing or null parts serialize as
	/// empty and read back as empty, since no handler fills geometry.
	/// </summary>
	public partial struct Point2D
	{
		public void FromJson(JObject source)
		{
			// A null source or a missing "x" or "y" reads as 0.
			X = (double?)source?["x"] ?? 0d;
			Y = (double?)source?["y"] ?? 0d;
		}
	}

	public partial class Point3D
	{
		public void FromJson(JObject source)
		{
			X = (double?)source?["x"] ?? 0d;
			Y = (double?)source?["y"] ?? 0d;
			Z = (double?)source?["z"] ?? 0d;
		}
	}

	public partial class Path3D
	{
		public JObject ToJson()
		{
			// A null point is written as JSON null; FromJson skips anything that is not an object,
			// so it drops out on reading back.
			return new JObject { ["points"] = new JArray(this.Select(p => p?.ToJson())) };
		}

		public void FromJson(JObject source)
		{
			// Cleared first, so reading replaces the points rather than appending to them.
			Clear();
			foreach (var p in source?["points"]?.OfType<JObject>() ?? Enumerable.Empty<JObject>())
			{
				var point = new Point3D();
				point.FromJson(p);
				Add(point);
			}
		}

		internal static Path3D Read(JToken source)
		{
			var path = new Path3D();
			// A token that is not an object (null, an array) gives an empty path.
			path.FromJson(source as JObject);
			return path;
		}
	}

	public partial class Polygon3D
	{
		public JObject ToJson()
		{
			return new JObject {
				["normal"] = new JObject { ["x"] = NormalVector.x, ["y"] = NormalVector.y, ["z"] = NormalVector.z },
				["outline"] = Outline?.ToJson() ?? new Path3D().ToJson(),
				["holes"] = new JArray((Holes ?? new List<Path3D>()).Select(h => h?.ToJson()))
			};
		}

		public void FromJson(JObject source)
		{
			JToken n = source?["normal"];
			NormalVector = new TPoint3D((double?)n?["x"] ?? 0d, (double?)n?["y"] ?? 0d, (double?)n?["z"] ?? 0d);
			Outline = Path3D.Read(source?["outline"]);
			// Every entry becomes a path, so a null or non-object hole reads as an empty path,
			// unlike faces, which drop it.
			Holes = (source?["holes"]?.Select(Path3D.Read) ?? Enumerable.Empty<Path3D>()).ToList();
		}
	}

	public partial class Shape3D
	{
		public JObject ToJson()
		{
			return new JObject { ["faces"] = new JArray((Faces ?? new List<Polygon3D>()).Select(f => f?.ToJson())) };
		}

		public void FromJson(JObject source)
		{
			Faces = (source?["faces"]?.OfType<JObject>() ?? Enumerable.Empty<JObject>()).Select(f =>
			{
				var face = new Polygon3D();
				face.FromJson(f);
				return face;
			}).ToList();
		}
	}
}

/*
 * Describes a wall for JSON export. Display attributes extend the structure attributes, placement
 * holds measures and begin/end coordinates, and quantities extend a layered-quantity base.
 * WallInfo creates only the parts whose ElementProperty flag is set and leaves the others null. It
 * exposes the parts through explicit IElementInfo members as well as through public fields.
 */
using System;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

using MelroBex.UserData;

namespace MelroBex.Handlers.Element {
	public class WallAttributes : ElementHandler.StructureAttributes {
		/// <summary>
		/// Backing field that is filled lazily; it stays null until the first read.
		/// </summary>
		private WallType wallType;

		public string ContourPen { get;set; }
		public string ContourPen3D { get; set; }
		public string ContourLineType { get; set; }

		public WallType WallType {
			// A null value, whether never set or assigned later, becomes WallType.Normal on the
			// next read.
			get { return wallType ?? (wallType = WallType.Normal); }
			set { wallType = value; }
		}

		public bool HasDoors { get; set; }
		public bool HasWindows { get; set; }

		public override JObject ToJson () {
			JObject aJson = base.ToJson ();

			// The JSON keys are singular even though the property names are plural.
			aJson ["has_door"] = HasDoors;
			aJson ["has_window"] = HasWindows;

			aJson ["wall_type"] = WallType.ToString ();

			// The base JSON holds no "contour" object, so it is made before the writes index into it.
			aJson ["contour"] = aJson ["contour"] ?? new JObject ();
			// The pen and 3D pen keys are written only when their strings are non-empty; otherwise
			// they are left out of "contour".
			if (!String.IsNullOrEmpty (ContourPen)) { aJson ["contour"] ["pen"] = ContourPen; }
			if (!String.IsNullOrEmpty (ContourPen3D)) { aJson ["contour"] ["pen_3d"] = ContourPen3D; }
			if (!String.IsNullOrEmpty (ContourPen)) { aJson ["contour"] ["line"] = ContourLineType; }

			return aJson;
		}
	}

	public class WallPlacement : IJsonSerializable {
		public double Height { get; set; }
		public double BottomOffset { get; set; }
		public double TopOffset { get; set; }

		public double Thickness { get; set; }
		public double ThicknessEnd { get; set; }

		public double Offset { get; set; }
		public double OffsetFromOutside { get; set; }

		public Point2D BeginCoordinate { get; set; }
		public Point2D EndCoordinate { get; set; }

		public double Angle { get; set; }
		public double SlantAlpha { get; set; }
		public double SlantBeta { get; set; }


		/// <summary>
		/// Begin and end thickness are grouped under "thickness", and the coordinates are
		/// serialized by Point2D itself.
		/// </summary>
		public JObject ToJson () {
			return new JObject () {
				["height"] = Height,
				["bottom_offset"] = BottomOffset,
				["top_offset"] = TopOffset,
				["thickness"] = new JObject () {
					["begin"] = Thickness,
					["end"] = ThicknessEnd
				},
				["offset"] = Offset,
				["offset_from_outside"] = OffsetFromOutside,
				["beg_coordinate"] = BeginCoordinate.ToJson (),
				["end_coordinate"] = EndCoordinate.ToJson (),
				["angle"] = Angle,
				["slant_alpha"] = SlantAlpha,
				["slant_beta"] = SlantBeta
			};
		}
	}

	public class WallQuantities : ElementHandler.LayeredQuantitiesBase {
		public double GrossVolume { get; set; }
		public double NetVolume { get; set; }
		public double Perimeter { get; set; }

		public double Area { get; set; }
		public double InteriorNetSurface { get; set; }
		public double ExteriorNetSurface { get; set; }
		public double InteriorGrossSurface { get; set; }
		public double ExteriorGrossSurface { get; set; }
		public double EdgeSurface { get; set; }
		public double MinHeight { get; set; }
		public double MaxHeight { get; set; }
		public double Length { get; set; }


		public override JObject ToJson () {
			// The base keys are written first, so any key set below with the same name replaces
			// the base value.
			JObject j = base.ToJson ();

			// Volumes, surfaces and heights are grouped into nested objects; perimeter, area and
			// length stay at the top level.
			j ["volume"] = new JObject () {
				["gross"] = GrossVolume,
				["net"] = NetVolume
			};

			j ["perimeter"] = Perimeter;
			j ["area"] = Area;
			j ["length"] = Length;

			j ["surface"] = new JObject () {
				["interior_net"] = InteriorNetSurface,
				["exterior_net"] = ExteriorNetSurface,
				["interior_gross"] = InteriorGrossSurface,
				["exterior_gross"] = ExteriorGrossSurface,
				["edge"] = EdgeSurface,
			};

			j ["height"] = new JObject () {
				["min"] = MinHeight,
				["max"] = MaxHeight
			};

			return j;
		}
	}

	public class WallInfo : ElementHandler.IElementInfo {
		public ElementHandler.ElementInfo baseInfo;
		public readonly WallAttributes attributes;
		public readonly WallPlacement placement;
		public readonly WallQuantities quantities;
		public readonly Shape3D geometry;
		public readonly SolveriaUserData userData;
		public readonly IfcProperties ifc;


		/// <summary>
		/// For example, EAttributes | EPlacement yields attributes and placement, while quantities,
		/// geometry, user data and ifc stay null.
		/// </summary>
		internal WallInfo (string id, ElementHandler.ElementProperty properties)
		{
			baseInfo.Id = id;
			baseInfo.ElementType = ElementType.Wall;

			if (properties.HasFlag (ElementHandler.ElementProperty.EAttributes)) {
				attributes = new WallAttributes ();
			}

			if (properties.HasFlag (ElementHandler.ElementProperty.EPlacement)) {
				placement = new WallPlacement ();
			}

			if (properties.HasFlag (ElementHandler.ElementProperty.EQuantities)) {
				quantities = new WallQuantities ();
			}

			if (properties.HasFlag (ElementHandler.ElementProperty.EGeometry)) {
				geometry = new Shape3D ();
			}

			if (properties.HasFlag (ElementHandler.ElementProperty.EUserData)) {
				userData = new SolveriaUserData ();
			}

			if (properties.HasFlag (ElementHandler.ElementProperty.EIfc)) {
				ifc = new IfcProperties ();
			}
		}

		/// <summary>
		/// The explicit implementations are reachable only through an IElementInfo reference.
		/// </summary>
		ElementHandler.ElementInfo ElementHandler.IElementInfo.GetBaseInfo ()
		{
			return baseInfo;
		}

		IJsonSerializable ElementHandler.IElementInfo.GetAttributes ()
		{
			return attributes;
		}

		IJsonSerializable ElementHandler.IElementInfo.GetPlacement ()
		{
			return placement;
		}

		Shape3D ElementHandler.IElementInfo.GetGeometry ()
		{
			return geometry;
		}

		IJsonSerializable ElementHandler.IElementInfo.GetQuantities ()
		{
			return quantities;
		}

		SolveriaUserData ElementHandler.IElementInfo.GetUserData ()
		{
			return userData;
		}

		public IfcProperties GetIfcProperties ()
		{
			return ifc;
		}

	}

}

/*
 * Numbers the attribute kinds, and defines the bit flags that choose which parts of an attribute
 * are built, how results are shaped and which are filtered out.
 */
using System;

namespace MelroBex.Handlers
{
	public enum AttributeType
	{
		Unknown = 0,
		Pen,					// 1
		Layer,					// 2
		Line,					// 3
		Fill,					// 4
		Sandwich,				// 5
		SurfaceMaterial,		// 6
		City,					// 7
		LayerCombination,		// 8
		ZoneCategory,			// 9
		Font,					// 10
		Profile,				// 11
		PenTable,				// 12
		DimensionPreference,	// 13
		BuildingMaterial,		// 14
		Texture,				// 15
		Story,					// 16
		Object,					// 17
        TypesCount              // 18 (not an actual type!)
    }

	[Flags]
	public enum AttributeProperty {
		EDetails = 1 << 0,
		EUserData = 1 << 1,

		/// <summary>
		/// These four names share bit 2, so they are equal values and HasFlag on any of them
		/// matches all four.
		/// </summary>
		EAdditionalDetails = 1 << 2,
		EDefinitions = 1 << 2,
		EPens = 1 << 2,
		ELayers = 1 << 2,

		/// <summary>
		/// Equals 1 | 2 | 4 = 7.
		/// </summary>
		EAllProperties = EDetails | EUserData | EAdditionalDetails,

		/// <summary>
		/// The shaping and filter flags start at bit 12, so they never overlap the part flags.
		/// </summary>
		EAsArray = 1 << 12,
		EFilterOutValid = 1 << 13,
		EFilterOutInvalid = 1 << 14,
		EFilterOutWithoutUserData = 1 << 15,
		EFilterOutWithUserData = 1 << 16
	}
}

/*
 * Records one liquid added to the food: its wet item type, a fixed RGBA colour looked up from that
 * type (opaque white for types not listed), and a mixed amount that Food raises while stirring.
 */
using OpenTK;

//----------------------------------------------------------------------------------------------------

namespace App1.Core
{
	public class LiquidItem
	{
		/// <summary>
		/// Kept in [0, 1] by Food's clamp; the swirl's alpha is 1 minus this value.
		/// </summary>
		public float mixed;

		public LiquidItem (WetItem.WetItemType wetItemType)
		{
			WetItemType = wetItemType;
		}

		//----------------------------------------------------------------------------------------------------

		public WetItem.WetItemType WetItemType { get; private set; }
		public Vector4 LiquidColor { get { return GetColourForWetItemType (WetItemType); } }

		public static Vector4 GetColourForWetItemType (WetItem.WetItemType wetItemType)
		{
			switch (wetItemType) {
			case WetItem.WetItemType.Milk:
				return new OpenTK.Vector4 (222f / 255f, 225f / 255f, 221f / 255f, 1f);

			case WetItem.WetItemType.Egg:
				return new OpenTK.Vector4 (249f / 255f, 208f / 255f, 16f / 255f, 1f);

			case WetItem.WetItemType.Water:
				return new OpenTK.Vector4 (103f / 255f, 225f / 255f, 241f / 255f, 1f);

			case WetItem.WetItemType.Butter:
				return new OpenTK.Vector4 (249f / 255f, 231f / 255f, 42f / 255f, 1f);

			case WetItem.WetItemType.Flour:
				return new OpenTK.Vector4 (239f / 255f, 234f / 255f, 224f / 255f, 1f);
			}
				
			return new OpenTK.Vector4 (1f, 1f, 1f, 1f);
		}
	}
}

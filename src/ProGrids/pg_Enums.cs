using UnityEngine;
using System;

namespace ProGrids
{
	public enum Axis { X, Y, Z, NegX, NegY, NegZ }

	public enum SnapUnit { Meter, Centimeter, Millimeter, Inch, Foot, Yard, Parsec }

	public static class pg_Enum
	{
		/// <summary>
		/// Zeroes the component of the given axis and keeps the other two. Negative axes mask the
		/// same as positive ones.
		/// </summary>
		public static Vector3 InverseAxisMask(Vector3 v, Axis axis)
		{
			switch(axis)
			{
				case Axis.X:
				case Axis.NegX:
					return Vector3.Scale(v, new Vector3(0f, 1f, 1f));

				case Axis.Y:
				case Axis.NegY:
					return Vector3.Scale(v, new Vector3(1f, 0f, 1f));

				case Axis.Z:
				case Axis.NegZ:
					return Vector3.Scale(v, new Vector3(1f, 1f, 0f));

				// Values outside the enum return v unchanged.
				default:
					return v;
			}			
		}

		/// <summary>
		/// Keeps only the given axis's component, e.g. (2, 3, 4) with Axis.Y gives (0, 3, 0).
		/// </summary>
		public static Vector3 AxisMask(Vector3 v, Axis axis)
		{
			switch(axis)
			{
				case Axis.X:
				case Axis.NegX:
					return Vector3.Scale(v, new Vector3(1f, 0f, 0f));

				case Axis.Y:
				case Axis.NegY:
					return Vector3.Scale(v, new Vector3(0f, 1f, 0f));

				case Axis.Z:
				case Axis.NegZ:
					return Vector3.Scale(v, new Vector3(0f, 0f, 1f));

				default:
					return v;
			}			
		}

		/**
		 * 1 unit is equal to 1 meter.  Currently the only unit of measurement that is accurate AFAIK.
		 * I cannot guarantee that all Unity components behave accurately to these values, however, I can
		 * guarantee that ProGrids does.
		 */
		public static float SnapUnitValue(SnapUnit su)
		{
			// The result is world units per snap unit. Multiplying a snap count by it gives a
			// distance in units.
			switch(su)
			{
				/**
				 * 1 unit is equal to 1 meter.
				 */
				case SnapUnit.Meter:
					return 1f;

				/**
				 * 0.01 unit is equal to 1cm (1 centimeter)
				 */
				case SnapUnit.Centimeter:
					return .01f;

				/**
				 * 0.001 unit is equal to 1mm (1 millimeter)
				 */
				case SnapUnit.Millimeter:
					return .001f;

				/**
				 * 0.0254 units is equal to 1" (1 inch)
				 */
				case SnapUnit.Inch:
					return .025399987f;

				/**
				 * 0.304800 units is equal to 1' (1 foot)
				 */
				case SnapUnit.Foot:
					return .3048f;

				/**
				 * 1 unit is equal to 1 meter. 0.914400 units is equal to 1yd (1 yard)
				 */
				case SnapUnit.Yard:
					return .9144f;

				/**
				 * 1 unit is equal to 1 meter.  1Mpc (1 megaparsec) is equal to 5 units.
				 */
				case SnapUnit.Parsec:
					return 5f;

				default:
					// Unknown values fall back to the meter factor.
					return 1f;
			}			
		}
	}	

	/// <summary>
	/// These are marker attributes with no data, applied at most once per class and inherited by
	/// subclasses.
	/// </summary>
	[AttributeUsageAttribute(AttributeTargets.Class, AllowMultiple=false, Inherited=true)]
	public class ProGridsNoSnapAttribute : System.Attribute
	{
		public ProGridsNoSnapAttribute() { }
	}

	[AttributeUsageAttribute(AttributeTargets.Class, AllowMultiple=false, Inherited=true)]
	public class ProGridsConditionalSnapAttribute : System.Attribute
	{
		public ProGridsConditionalSnapAttribute() { }
	}
}

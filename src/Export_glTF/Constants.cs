/*
 * Shared constants for the glTF export: the change of axes from Rhino's Z-up to glTF's Y-up, the
 * Rhino object types accepted for export, the base64 data-URI prefix for embedded buffers, short
 * runs of zero padding bytes and the glTF vertex attribute names. It also holds two small enums,
 * for colour channels and for the SubD export mode.
 */
using Rhino.DocObjects;

using Rhino.Geometry;

namespace Export_glTF
{
    public static class Constants
    {
        /// <summary>
        /// Rhino is Z-up and glTF Y-up: takes (x, y, z) to (x, z, -y).
        /// </summary>
        public static readonly Transform ZtoYUp = new Transform { M00 = 1, M12 = 1, M21 = -1, M33 = 1 };

        public static readonly ObjectType[] ValidObjectTypes =
        {
            ObjectType.Point, ObjectType.PointSet, ObjectType.Curve, ObjectType.Mesh,
            ObjectType.Brep, ObjectType.Extrusion, ObjectType.SubD, ObjectType.InstanceReference
        };

        public const string TextBufferHeader = "data:application/octet-stream;base64,";

		/// <summary>
		/// Entry n holds n zero bytes (n from 0 to 3), so any length can be brought up to the next
		/// multiple of four by picking one entry.
		/// </summary>
		public static readonly byte[][] Paddings = {
			new byte[]{}, new byte[]{0}, new byte[]{0,0}, new byte[]{0,0,0}
		};

        public const string PositionAttributeTag = "POSITION";
        public const string NormalAttributeTag = "NORMAL";
        public const string TexCoordAttributeTagStem = "TEXCOORD_";
        public const string TexCoord0AttributeTag = TexCoordAttributeTagStem + "0";
        public const string VertexColorAttributeTag = "COLOR_0";
    }

    enum RgbaChannel
    {
        Red,
        Green,
        Blue,
        Alpha
    }

    public enum SubDMode
    {
        ControlNet,
        Surface
    }
}

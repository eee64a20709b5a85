/*
 * Holds the settings for automatic coloring of namespaces and of the shapes inside them: on/off
 * switches, a starting hue and rotation factor, saturation and brightness values, and two brush
 * format strings. XmlSerializer writes the type as attributes of an autoColorOptions element. A
 * property grid shows it as an expandable object, and attributes give each property its group,
 * description and default. The constructor sets every property, so a new instance already holds
 * the defaults those attributes declare.
 */
#region Imports

using System.ComponentModel;
using System.Xml.Serialization;
using GalreTo.Model.Common.Design;

#endregion

namespace GalreTo.Modeler.Surface
{
	/// <summary>
	/// Defines auto color options.
	/// </summary>
	[TypeConverter(typeof(ExpandableObjectConverter))]
	[XmlType("autoColorOptions")]
	public class AutoColorOptions
	{
		/// <summary>
		/// Composite format string where {n:X2} writes argument n as two uppercase hex digits, so
		/// arguments 255, 128 and 0 at indices 0 to 2 produce FF8000 after the #. It references
		/// indices 0 to 5, so formatting it needs at least six arguments, and string.Format throws
		/// FormatException with fewer.
		/// </summary>
		internal const string DefaultRotatingBrushFormat = "LinearGradient(SC=#{0:X2}{1:X2}{2:X2}|EC=#{3:X2}{4:X2}{5:X2})";
		/// <summary>
		/// Same layout as the namespace format, but its end color reads indices 9 to 11, so at
		/// least twelve arguments are required even though 3 to 8 are never referenced.
		/// </summary>
		internal const string DefaultRotatingShapeBrushFormat = "LinearGradient(SC=#{0:X2}{1:X2}{2:X2}|EC=#{9:X2}{10:X2}{11:X2})";

		/// <summary>
		/// Creates a new <see cref="AutoColorOptions"/> instance.
		/// </summary>
		public AutoColorOptions()
		{
			// Each value set here must equal the DefaultValue attribute on its property.
			// XmlSerializer does not write a member whose value matches that attribute, so on
			// reading the object keeps the constructor value, and a mismatch would change the
			// setting on a round trip.
			RotatingHueFactor = 3.0f;
			RotatingBrushFormat = DefaultRotatingBrushFormat;
			FirstNamespaceHue = 0.7f;
			Saturation = 0.4f;
			Brightness = 0.7f;
			ShapeSaturation = 1.0f;
			ShapeBrightness = 0.7f;
			RotatingShapeBrushFormat = DefaultRotatingShapeBrushFormat;
			ColorNamespaces = true;
			ColorShapes = true;
		}

		/// <summary>
		/// Determines if namespaces must be auto colored
		/// </summary>
		[ModelLevel(ModelLevel.Application)]
		[Description("Determines if namespaces must be auto colored.")]
		[XmlAttribute("colorNamespaces")]
		[Category("Options")]
		[DefaultValue(true)]
		[DisplayName("Color Namespaces")]
		public bool ColorNamespaces
		{
			get;
			set;
		}

		/// <summary>
		/// Determines if shapes must be auto colored
		/// </summary>
		[DisplayName("Color Shapes")]
		[Description("Determines if shapes must be auto colored.")]
		[XmlAttribute("colorShapes")]
		[ModelLevel(ModelLevel.Application)]
		[Category("Shape Options")]
		[DefaultValue(true)]
		public bool ColorShapes
		{
			get;
			set;
		}

		/// <summary>
		/// Defines rotating brush format
		/// </summary>
		[ModelLevel(ModelLevel.Application)]
		[DisplayName("Shape Rotating Brush Format")]
		[Description("Defines the rotating brush format when computing colors of shapes in namespace.")]
		[DefaultValue(DefaultRotatingShapeBrushFormat)]
		[XmlAttribute("rotatingShapeBrushFormat")]
		[Category("Shape Options")]
		public string RotatingShapeBrushFormat
		{
			get;
			set;
		}

		/// <summary>
		/// Defines rotating brush format
		/// </summary>
		[DefaultValue(DefaultRotatingBrushFormat)]
		[Description("Defines the rotating brush format when computing namespaces colors.")]
		[DisplayName("Rotating Brush Format")]
		[XmlAttribute("rotatingBrushFormat")]
		[ModelLevel(ModelLevel.Application)]
		[Category("Options")]
		public string RotatingBrushFormat
		{
			get;
			set;
		}

		/// <summary>
		/// Defines rotating factor
		/// </summary>
		[XmlAttribute("rotatingHueFactor")]
		[Description("Defines the rotating factor when computing namespaces colors.")]
		[ModelLevel(ModelLevel.Application)]
		[Category("Options")]
		[DefaultValue(3.0f)]
		[DisplayName("Rotating Hue Factor")]
		public float RotatingHueFactor
		{
			get;
			set;
		}

		/// <summary>
		/// Defines first namespace starting hue
		/// </summary>
		[Category("Shape Options")]
		[Description("Defines first namespace starting hue.")]
		[XmlAttribute("firstNamespaceHue")]
		[ModelLevel(ModelLevel.Application)]
		[DefaultValue(0.7f)]
		[DisplayName("First Namespace Hue")]
		public float FirstNamespaceHue
		{
			get;
			set;
		}

		/// <summary>
		/// Defines saturation
		/// </summary>
		[Category("Options")]
		[Description("Defines saturation.")]
		[DisplayName("Saturation")]
		[XmlAttribute("saturation")]
		[ModelLevel(ModelLevel.Application)]
		[DefaultValue(0.4f)]
		public float Saturation
		{
			get;
			set;
		}
		
		/// <summary>
		/// Defines brightness
		/// </summary>
		[DefaultValue(0.7f)]
		[Description("Defines brightness.")]
		[ModelLevel(ModelLevel.Application)]
		[DisplayName("Brightness")]
		[XmlAttribute("brightness")]
		[Category("Options")]
		public float Brightness
		{
			get;
			set;
		}

		/// <summary>
		/// Defines shape saturation
		/// </summary>
		[XmlAttribute("shapeSaturation")]
		[DefaultValue(1.0f)]
		[DisplayName("Shape Saturation")]
		[Category("Shape Options")]
		[Description("Defines shape saturation.")]
		[ModelLevel(ModelLevel.Application)]
		public float ShapeSaturation
		{
			get;
			set;
		}

		/// <summary>
		/// Defines shape brightness
		/// </summary>
		[DefaultValue(0.7f)]
		[DisplayName("Shape Brightness")]
		[Description("Defines shape brightness.")]
		[XmlAttribute("shapeBrightness")]
		[ModelLevel(ModelLevel.Application)]
		[Category("Shape Options")]
		public float ShapeBrightness
		{
			get;
			set;
		}

		/// <summary>
		/// Lists only the namespace hue, rotation factor, namespace brush format, saturation and
		/// brightness; the two switches and the shape values are left out.
		/// </summary>
		public override string ToString()
		{
			return "FirstNamespaceHue:" + FirstNamespaceHue + ", RotatingHueFactor:" + RotatingHueFactor + ", RotatingBrushFormat:" + RotatingBrushFormat + ", Saturation:" + Saturation + ", Brightness:" + Brightness;
		}
	}
}

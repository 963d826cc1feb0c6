/*
 * Chooses tree icons and text colors for code-model items from their kind, access level and
 * whether they resolve. Icon indexes are the start of a block for each kind plus an offset from
 * the access level; colors come from ColorPalette, which dims non-public items by mixing the
 * window text color with the window background. An item that fails to resolve gets the error icon
 * or red.
 */
using System;
using System.Drawing;
using Reflector.CodeModel;

namespace Configuration2
{
internal sealed partial class VisibilityColorizer
{
internal sealed partial class ColorPalette
{
	/// <summary>
	/// Runs once, so the colors are the system colors of that moment and later theme changes are
	/// not picked up.
	/// </summary>
	static ColorPalette()
	{
		Color windowText = SystemColors.WindowText;
		Color window = SystemColors.Window;
		// Packs the channel means into ARGB order. With opaque black text on opaque white, A is
		// 255 and R, G and B are each 127, giving 0xFF7F7F7F; shifting 255 left by 24 sets the
		// sign bit, so the int is negative.
		blendedColor |= Blend(windowText.A, window.A) << 24;
		blendedColor |= Blend(windowText.R, window.R) << 16;
		blendedColor |= Blend(windowText.G, window.G) << 8;
		blendedColor |= Blend(windowText.B, window.B);
		textColor = windowText.ToArgb();
	}
	private static readonly int blendedColor;
	private static readonly int textColor;

	public ColorPalette()
	{
	}

	/// <summary>
	/// The mean of two channel values.
	/// </summary>
	private static int Blend(int first, int second)
	{
		// Integer division truncates: 0 and 255 give 127.
		return (first + second) / 2;
	}

	public static int GetPublicColor()
	{
		return textColor;
	}

	public static int GetPrivateColor()
	{
		return blendedColor;
	}

	public static int GetUnresolvedColor()
	{
		// Returns the ARGB value of Color.Red, computed on each call.
		return Color.Red.ToArgb();
	}
}

	/// <summary>
	/// The tree's icons come in blocks of seven, one per access level in the order of
	/// MethodVisibility; an item that can't be resolved shows the error icon.
	/// </summary>
	private const int ClassImage = 40;
	private const int InterfaceImage = 47;
	private const int StructImage = 54;
	private const int EnumImage = 61;
	private const int DelegateImage = 68;
	private const int FieldImage = 75;
	private const int MethodImage = 82;
	private const int ConstructorImage = 89;
	private const int PropertyImage = 96;
	private const int EventImage = 104;
	private const int ErrorImage = 166;

	/// <summary>
	/// Resolves the reference first, so a type whose declaration can't be found gets the error icon
	/// before its kind or access level is read.
	/// </summary>
	internal static int GetImageIndex(ITypeReference typeReference)
	{
		ITypeDeclaration type = typeReference.Resolve();
		if (type == null)
		{
			return ErrorImage;
		}
		int image = ClassImage;
		// The tests run in this order and the first match wins; a type that matches none keeps the
		// class icon.
		if (type.Interface)
		{
			image = InterfaceImage;
		}
		else if (MemberNameFormatter.IsEnumeration(type))
		{
			image = EnumImage;
		}
		else if (MemberNameFormatter.IsDelegate(type))
		{
			image = DelegateImage;
		}
		else if (MemberNameFormatter.IsValueType(type))
		{
			image = StructImage;
		}
		// Maps type access onto the matching MethodVisibility offset within the chosen block.
		switch (type.Visibility)
		{
			case TypeVisibility.NestedPrivate:
			return image + (int)MethodVisibility.Private;
			case TypeVisibility.NestedFamilyAndAssembly:
			return image + (int)MethodVisibility.FamilyAndAssembly;
			case TypeVisibility.Private:
			// A top-level non-public type shares the Assembly offset with nested assembly types.
			case TypeVisibility.NestedAssembly:
			return image + (int)MethodVisibility.Assembly;
			case TypeVisibility.NestedFamily:
			return image + (int)MethodVisibility.Family;
			case TypeVisibility.NestedFamilyOrAssembly:
			return image + (int)MethodVisibility.FamilyOrAssembly;
		}
		// Public, nested public and any value not listed above take the Public offset.
		return image + (int)MethodVisibility.Public;
	}

	internal static int GetImageIndex(IMemberReference memberReference)
	{
		IFieldReference fieldReference = memberReference as IFieldReference;
		if (fieldReference != null)
		{
			IFieldDeclaration field = fieldReference.Resolve();
			// The field block is offset by the field's own visibility value.
			return (field == null) ? ErrorImage : FieldImage + (int)field.Visibility;
		}
		IMethodReference methodReference = memberReference as IMethodReference;
		if (methodReference != null)
		{
			IMethodDeclaration method = methodReference.Resolve();
			if (method == null)
			{
				return ErrorImage;
			}
			// Instance and static constructors, named ".ctor" and ".cctor", use the constructor
			// block; every other method uses the method block.
			return ((method.Name == ".ctor") || (method.Name == ".cctor") ? ConstructorImage : MethodImage) + (int)method.Visibility;
		}
		if (memberReference is IPropertyReference)
		{
			return PropertyImage + (int)MemberNameFormatter.GetVisibility(memberReference);
		}
		// Any member that is not a field, method or property falls through to the event block.
		return EventImage + (int)MemberNameFormatter.GetVisibility(memberReference);
	}

	/// <summary>
	/// A resource table gets its own icon; any other resource the plain one.
	/// </summary>
	internal static int GetImageIndex(IResource resource)
	{
		// Compares the text from the last dot on with ordinal equality: "App.Strings.resources"
		// gives 160, "logo.png" gives 157, and a name with no dot or ending ".RESOURCES" also
		// gives 157.
		return (GetLastSegment(resource.Name) == ".resources") ? 160 : 157;
	}

	private VisibilityColorizer()
	{
	}

	/// <summary>
	/// Types visible only inside their assembly or their enclosing type are dimmed; types reachable
	/// from other assemblies, including through family access, use the text color.
	/// </summary>
	internal static int GetTypeVisibilityColor(ITypeReference typeReference)
	{
		ITypeDeclaration iTypeDeclaration;
		TypeVisibility typeVisibility;
		iTypeDeclaration = typeReference.Resolve();
		if (iTypeDeclaration == null)
		{
			return ColorPalette.GetUnresolvedColor();
		}
		typeVisibility = iTypeDeclaration.Visibility;
		switch (typeVisibility)
		{
			case TypeVisibility.Private:
			case TypeVisibility.NestedPrivate:
			case TypeVisibility.NestedAssembly:
			case TypeVisibility.NestedFamilyAndAssembly:
			return ColorPalette.GetPrivateColor();
			case TypeVisibility.Public:
			case TypeVisibility.NestedPublic:
			case TypeVisibility.NestedFamily:
			case TypeVisibility.NestedFamilyOrAssembly:
			return ColorPalette.GetPublicColor();
		}
		// Reached only by a visibility value not listed above.
		throw new NotSupportedException();
	}

	internal static int GetMemberVisibilityColor(IMemberReference memberReference)
	{
		IFieldReference iFieldReference;
		IFieldDeclaration iFieldDeclaration;
		IMethodReference iMethodReference;
		IArrayType iArrayType;
		IMethodDeclaration iMethodDeclaration;
		IPropertyReference iPropertyReference;
		IEventReference iEventReference;
		FieldVisibility fieldVisibility;
		MethodVisibility methodVisibility;
		iFieldReference = (memberReference as IFieldReference);
		if (iFieldReference != null)
		{
			iFieldDeclaration = iFieldReference.Resolve();
			if (iFieldDeclaration == null)
			{
				return ColorPalette.GetUnresolvedColor();
			}
			fieldVisibility = iFieldDeclaration.Visibility;
			switch (fieldVisibility)
			{
				case FieldVisibility.PrivateScope:
				case FieldVisibility.Private:
				case FieldVisibility.FamilyAndAssembly:
				case FieldVisibility.Assembly:
				return ColorPalette.GetPrivateColor();
				case FieldVisibility.Family:
				case FieldVisibility.FamilyOrAssembly:
				case FieldVisibility.Public:
				return ColorPalette.GetPublicColor();
			}
		}
		iMethodReference = (memberReference as IMethodReference);
		if (iMethodReference != null)
		{
			// A method declared on an array type takes its color from the array's element type.
			iArrayType = (iMethodReference.DeclaringType as IArrayType);
			if (iArrayType != null)
			{
				return GetTypeVisibilityColor(iArrayType.ElementType as ITypeReference);
			}
			iMethodDeclaration = iMethodReference.Resolve();
			if (iMethodDeclaration == null)
			{
				return ColorPalette.GetUnresolvedColor();
			}
			methodVisibility = iMethodDeclaration.Visibility;
			switch (methodVisibility)
			{
				case MethodVisibility.PrivateScope:
				case MethodVisibility.Private:
				case MethodVisibility.FamilyAndAssembly:
				case MethodVisibility.Assembly:
				return ColorPalette.GetPrivateColor();
				case MethodVisibility.Family:
				case MethodVisibility.FamilyOrAssembly:
				case MethodVisibility.Public:
				return ColorPalette.GetPublicColor();
			}
		}
		iPropertyReference = (memberReference as IPropertyReference);
		if (iPropertyReference != null)
		{
			// Properties and events are not resolved here, so they never get the unresolved color.
			methodVisibility = MemberNameFormatter.GetVisibility(iPropertyReference);
			switch (methodVisibility)
			{
				case MethodVisibility.PrivateScope:
				case MethodVisibility.Private:
				case MethodVisibility.FamilyAndAssembly:
				case MethodVisibility.Assembly:
				return ColorPalette.GetPrivateColor();
				case MethodVisibility.Family:
				case MethodVisibility.FamilyOrAssembly:
				case MethodVisibility.Public:
				return ColorPalette.GetPublicColor();
			}
		}
		iEventReference = (memberReference as IEventReference);
		if (iEventReference != null)
		{
			methodVisibility = MemberNameFormatter.GetVisibility(iEventReference);
			switch (methodVisibility)
			{
				case MethodVisibility.PrivateScope:
				case MethodVisibility.Private:
				case MethodVisibility.FamilyAndAssembly:
				case MethodVisibility.Assembly:
				return ColorPalette.GetPrivateColor();
				case MethodVisibility.Family:
				case MethodVisibility.FamilyOrAssembly:
				case MethodVisibility.Public:
				return ColorPalette.GetPublicColor();
			}
		}
		// Reached by any other kind of member or by a visibility value none of the switches list.
		throw new NotSupportedException();
	}

	/// <summary>
	/// Returns the text from the last dot on, dot included, or an empty string when there is no
	/// dot: "a.b.resources" gives ".resources".
	/// </summary>
	private static string GetLastSegment(string name)
	{
		string result;
		int num;
		result = string.Empty;
		num = name.LastIndexOf('.');
		if (num != -1)
		{
			result = name.Substring(num);
		}
		return result;
	}
}
}

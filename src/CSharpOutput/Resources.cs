namespace CSharpOutput
{
	/// <summary>
	/// Punctuation and messages of the C# expression writer.
	/// </summary>
	internal static class Resources
	{
		/// <summary>
		/// The operator strings carry their own surrounding spaces, so callers add none around
		/// them.
		/// </summary>
		public static string AssignmentOperator { get { return " = "; } }

		public static string ClosingAngleBracket { get { return ">"; } }

		public static string ClosingBrace { get { return "}"; } }

		public static string ClosingBracket { get { return "]"; } }

		public static string ClosingParenthesis { get { return ")"; } }

		/// <summary>
		/// Comma has no trailing space; ListSeparator is the one that joins list items.
		/// </summary>
		public static string Comma { get { return ","; } }

		public static string Expression { get { return "expression"; } }

		/// <summary>
		/// This holds the same text as Expression but is a separate entry, so changing one leaves
		/// the other as it is.
		/// </summary>
		public static string ExpressionParameterName { get { return "expression"; } }

		public static string ListSeparator { get { return ", "; } }

		public static string MemberAccessOperator { get { return "."; } }

		public static string NullCoalescingOperator { get { return " ?? "; } }

		public static string OpeningAngleBracket { get { return "<"; } }

		public static string OpeningBracket { get { return "["; } }

		/// <summary>
		/// Opens a late-bound operand, "((dynamic) x)"; one closing parenthesis ends it.
		/// </summary>
		public static string OpeningDynamicParenthesis { get { return "((dynamic) "; } }

		public static string OpeningParenthesis { get { return "("; } }

		public static string Space { get { return " "; } }

		public static string UnknownExpressionType { get { return "Unknown expression type."; } }
	}
}

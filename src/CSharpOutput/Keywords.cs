namespace CSharpOutput
{
	/// <summary>
	/// Keywords of the C# expression writer.
	/// </summary>
	internal static class Keywords
	{
		public static string As { get { return "as"; } }

		public static string Base { get { return "base"; } }

		/// <summary>
		/// Block is the opening brace rather than a word, and Resources.ClosingBrace is what ends
		/// it.
		/// </summary>
		public static string Block { get { return "{"; } }

		public static string FieldOf { get { return "fieldof"; } }

		public static string Is { get { return "is"; } }

		public static string MakeRef { get { return "__makeref"; } }

		public static string MethodOf { get { return "methodof"; } }

		public static string New { get { return "new"; } }

		public static string RefType { get { return "__reftype"; } }

		public static string TypeOf { get { return "typeof"; } }

		/// <summary>
		/// ValueOf writes __refvalue, not a "valueof" form like FieldOf and MethodOf.
		/// </summary>
		public static string ValueOf { get { return "__refvalue"; } }
	}
}

namespace Reflector.CodeModel.Memory
{
	/// <summary>
	/// Keyword text that the nodes' ToString writes in front of their parts. The While text
	/// carries the opening parenthesis that WhileStatement closes after the condition.
	/// </summary>
	internal static class KeyWords
	{
		internal const string Where = "where ";

		internal const string While = "while (";
	}
}

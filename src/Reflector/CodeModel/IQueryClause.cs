namespace Reflector.CodeModel
{
	/// <summary>
	/// Declares no members. It only gives query clauses a common type.
	/// </summary>
	public interface IQueryClause
	{
	}
}

namespace Reflector.CodeModel
{
	/// <summary>
	/// Declares no members. It only gives query operations a common type.
	/// </summary>
	public interface IQueryOperation
	{
	}
}

namespace Reflector.CodeModel
{
	/// <summary>
	/// Root of every statement node; the IL offset members come from IHasIlOffset.
	/// </summary>
	public interface IStatement : IHasIlOffset
	{
	}
}

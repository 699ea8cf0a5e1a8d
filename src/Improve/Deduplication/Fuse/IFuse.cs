namespace SolreNia.Improve.Deduplication.Fuse
{
	/// <summary>
	/// Interface for field fuse functions
	/// </summary>
	public interface IFuse
	{
		/// <summary>
		/// Process, Terminate and GetValue are separate calls, and Merge takes another IFuse.
		/// </summary>
		object		Process(	object	value	);
		object		Terminate();
		object		GetValue();
		void		Merge(		IFuse	fuse	);
		string		Name			{ get; }
		string		Description		{ get; }
	}
}

/*
 * Declares a named, described property with Process, Terminate, GetValue and Merge with another
 * property.
 */
namespace SolreNia.Understand.Properties
{
	public interface IDataProperty
	{
		object		Process(	object	value	);
		object		Terminate();
		object		GetValue();
		void		Merge(	IDataProperty	property	);
		string		Name			{ get; }
		string		Description		{ get; }
	}
}

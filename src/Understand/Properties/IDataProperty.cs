namespace SolreNia.Understand.Properties
{
	public interface IDataProperty
	{
		object		Process(	object	value	);
		object		Terminate();
		object		GetValue();
		string		Name			{ get; }
		string		Description		{ get; }
	}
}

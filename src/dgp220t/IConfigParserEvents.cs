namespace dgp220t
{
	/// <summary>
	/// Events of the configuration parser: a section begins (BeginSection), a field is named (SetKey) and given
	/// a value (SetValue), a section or block ends (EndSection).
	/// </summary>
	internal interface IConfigParserEvents
	{
		void BeginSection(string name);

		void SetKey(string name);

		void SetValue(string value);

		void EndSection();
	}
}

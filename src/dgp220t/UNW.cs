namespace dgp220t
{
	/// <summary>
	/// Events of the configuration parser: a section begins (Dq), a field is named (DZ) and given
	/// a value (Ky), a section or block ends (KE).
	/// </summary>
	internal interface UNW
	{
		void Dq(string name);

		void DZ(string name);

		void Ky(string value);

		void KE();
	}
}

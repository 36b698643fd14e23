namespace EvdeFen.Sql{
	/// <summary>
	/// A SqlModifier that rewrites a statement through a table mapper.
	/// </summary>
	public abstract class SqlRewriterBase : SqlModifier{
		protected readonly SqlTableMapper _mapper;
		protected readonly bool _firstOption;
		protected readonly bool _secondOption;

		protected SqlRewriterBase(SqlTableMapper mapper, bool firstOption, bool secondOption){
			_mapper = mapper;
			_firstOption = firstOption;
			_secondOption = secondOption;
		}
	}
}

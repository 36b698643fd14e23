/*
 * Holds one filter read by JJy.Matches. When E is true, e names the date field, M the comparison
 * and i the date; otherwise i holds a name pattern.
 */
namespace EvdeFen.Excel {
	class JJS
	{
		public bool E;

		public object i;

		public EvdeFen.Sql.ComparisonType M;

		public string e;
	}
}

using System;
using EvdeFen.Sql;
namespace dgp220t
{
	/// <summary>
	/// <para>
	/// A data structure for object id class in MongoDB driver.
	/// </para>
	/// </summary>
	sealed class ObjectId
	{
		private string value;
		private static string prefix = StringUtil.UF("ObjectId(\"");

		private ObjectId(string value){
			this.value = value;
		}

		/// <summary>
		/// Parse a string and then create an object by using it.
		/// </summary>
		public static ObjectId Parse(string text){
			return Parse(text, ObjectIdFormat.NORMAL);
		}
		
		/// <summary>
		/// Parse a string and then create an object by using it.
		/// </summary>
		public static ObjectId Parse(string text, ObjectIdFormat mode)
		{
			string orgStr = StringUtil.UF(text);
			// A wrapped ObjectId("...") form is accepted in any mode when the inside holds exactly
			// 24 characters.
			if (orgStr.StartsWith(prefix) && orgStr.EndsWith("\")")) {
				orgStr = SubstringUtil.X(text, prefix.Length, orgStr.Length - 2);
				if (orgStr.Length == 24) {
					return new ObjectId(orgStr);
				}
			}
			// A bare 24-character string is accepted only in NORMAL mode; anything else returns
			// null.
			if (mode == ObjectIdFormat.NORMAL && orgStr.Length == 24) {
				return new ObjectId(orgStr);
			}
			return null;
		}
		
		/// <summary>
		/// Generate a string to be used with <tt>ObjectId</tt> class provided by a MongoDB driver.
		/// </summary>
		/// <returns>
		///         the string to be used. </returns>
		public string Format(ObjectIdFormat mode)
		{
			bool b = ObjectIdFormat.ARRAY == mode;
			// In ARRAY mode the value is passed through JsonValueWriter.d with JsonValueWriter.F; in other modes the bare
			// value is returned.
			if (b) {
				return JsonValueWriter.d(JsonValueWriter.F, value, true);
			} else {
				return value;
			}
		}
	}
}

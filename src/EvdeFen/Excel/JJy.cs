/*
 * A node list that filters as nodes are added. With doFilter set, a node whose a() is true is kept
 * only when it matches no exclude filter and does match the include filters. Every other node, and
 * every node when doFilter is false, is added unchanged. Matches treats date conditions as
 * all-required and name patterns as any-of.
 */
using EvdeFen.Sql;
namespace EvdeFen.Excel {
	class JJy :JIa<JJz>
	{
		readonly JIa<JJS> _includedFilters;

		readonly JIa<JJS> _excluedFilters;

		readonly bool _doFilter;

		public JJy(JIa<JJS> filters,JIa<JJS> excluedFilters,bool doFilter)
		{
			this._includedFilters = filters;
			this._excluedFilters = excluedFilters;
			this._doFilter = doFilter;
		}

		public override void Add(JJz node)
		{
			if (_doFilter && node.a()) {
				if (!Matches(node,_excluedFilters) && Matches(node,_includedFilters)) {
					base.Add(node);
				}
			} else {
				base.Add(node);
			}
		}

		public void w(JIa<JJz> nodes)
		{
			if (nodes.XD() > 0) {
				using (JIK<JJz> enum1 = nodes.J()) {
					while (enum1.MoveNext()) {
						JJz node = enum1.get_Current();
						this.Add(node);
					}
				}
			}
		}

		bool Matches(JJz node,JIa<JJS> patterns)
		{
			// Null or empty filters count as no match, so an empty include list rejects every
			// filtered node.
			if (patterns == null || patterns.XD() == 0) {
				return false;
			}
			bool isTrue = true;
			bool isMatch = false;
			bool hasNameFilter = false;

			using (JIK<JJS> enumerator = patterns.J()) {
				while (enumerator.MoveNext()) {
					JJS pattern = enumerator.get_Current();
					if (pattern.E) {
						WSy conditionValue = null;
						// A date condition is skipped when the node's date is -1, and isTrue keeps
						// its earlier value.
						if (pattern.e.StartsWith("CreatedDate") && node.u() != -1) {
							conditionValue = WSy.J(node.u(),true);
						} else if (pattern.e.StartsWith("ModifiedDate") && node.t() != -1) {
							conditionValue = WSy.J(node.t(),true);
						}

						if (conditionValue != null) {
							EvdeFen.Sql.ComparisonType rightOperator = pattern.M;
							WSy value = (WSy)pattern.i;

							if (rightOperator == ComparisonType.BIGGER_EQUAL) {
								isTrue = conditionValue.S(value) >= 0;
							} else if (rightOperator == ComparisonType.BIGGER) {
								// BIGGER requires S to return exactly 1.
								isTrue = conditionValue.S(value) == 1;
							} else if (rightOperator == ComparisonType.SMALLER) {
								isTrue = conditionValue.S(value) < 0;
							} else if (rightOperator == ComparisonType.SMALLER_EQUAL) {
								isTrue = conditionValue.S(value) <= 0;
							}
						}

						if (!isTrue) {
							// The first failing date condition rejects the node at once.
							return false;
						}
					} else {
						hasNameFilter = true;
						string filter = (string)pattern.i;

						// Once one name pattern has matched, later patterns are not tried.
						if (!isMatch) {
							// NOEXT matches names that contain no dot.
							if (WnC.Ep(filter,"NOEXT")) {
								isMatch = node.J().IndexOf('.') == -1;
							}

							isMatch |= WnC.WA(filter,node.J());

							// Each pattern is tried as given and then in a widened form: ".csv"
							// and "csv" both become "*.csv", while patterns starting with '*' stay
							// the same.
							if (filter != null && filter.Length > 0) {
								if (filter[0] == '.') {
									filter = "*" + filter;
								} else if (filter[0] != '*') {
									filter = "*." + filter;
								}
							}

							isMatch |= WnC.WA(filter,node.J());
						}
					}
				}
			}

			// With no name patterns, passing the date conditions is enough.
			return !hasNameFilter || isMatch;
		}
	}
}

using System;

namespace EvdeFen.Sql{
	/// <summary>
	/// Base of every node that stands for a value: literals, parameters, columns, operations and
	/// conditions. Evaluate gives the value of a node that needs no row (IsEvaluatable).
	/// </summary>
	public abstract class SqlExpression : ISqlCloneable{
		public virtual SqlValue Evaluate(){
			return SqlValue.GetNullValueInstance();
		}

		public virtual bool IsEvaluatable(){
			return false;
		}

		/// <summary>
		/// A copy deep enough that changing the copy's tree leaves this one as it is.
		/// </summary>
		public virtual object Clone(){
			return MemberwiseClone();
		}

		public override string ToString(){
			return SqlBuilder.CreateBuilder().BuildExpression(this);
		}
	}
}

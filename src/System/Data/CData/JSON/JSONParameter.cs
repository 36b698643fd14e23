using System;
using System.Data;
using System.Data.Common;

using System.Runtime.Versioning;

namespace System.Data.CData.JSON
{
    /// <summary>
    /// Represents the JSON implementation of  <see cref="IDbDataParameter" />.
    /// </summary>
    public class JSONParameter
         : App.Licensing.ParameterBase, ICloneable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="JSONParameter"/> class.
        /// </summary>
        public JSONParameter() 
            : this((string)null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JSONParameter"/> class with the specified properties.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="dbType">The DbType of the parameter.</param>
        public JSONParameter(string name, DbType dbType) 
            : this(name) 
        {
            // HasDbType records that the type was chosen explicitly. Without it, the default
            // Object type and an explicit Object type could not be told apart.
            ParamType = dbType;
            HasDbType = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JSONParameter"/> class with the specified properties.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="value">The object value of the parameter.</param>
        public JSONParameter(string name, object value) 
            : this(name) 
        {
            // The value goes through SetValue rather than straight into ParamValue, so any
            // handling the base class does on assignment also applies here.
            SetValue(value);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JSONParameter"/> class with the specified properties.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="value">The int value of the parameter.</param>
        public JSONParameter(string name, int value) 
            : this(name) 
        {
            // This overload keeps an int argument from binding to the (string, DbType)
            // constructor, since an int converts to the DbType enum.
            SetValue(value);
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="JSONParameter"/> class with the specified properties.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="value">The object value of the parameter.</param>
        /// <param name="dbType">The DbType of the parameter.</param>
        public JSONParameter(string name, object value, DbType dbType)
            : this(name)
        {
            // The type is set before the value, so SetValue runs with the explicit type already in
            // place.
            ParamType = dbType;
            HasDbType = true;
            SetValue(value);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JSONParameter"/> class with the specified properties.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="dbType">The DbType of the parameter.</param>
        /// <param name="size">The size value of the parameter.</param>
        public JSONParameter(string name, DbType dbType, int size) 
            : this(name) 
        {
            ParamType = dbType;
            HasDbType = true;
            // ParamSize keeps the given size as is. The private constructor's default of -1
            // applies only when no size is passed.
            ParamSize = size;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JSONParameter"/> class with the specified properties.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="dbType">The DbType of the parameter.</param>
        /// <param name="size">The size value of the parameter.</param>
        /// <param name="sourceColumn">The SourceColumn value of the parameter.</param>
        public JSONParameter(string name, DbType dbType, int size, string sourceColumn) 
            : this(name) 
        {
            ParamType = dbType;
            HasDbType = true;
            ParamSize = size;
            // A null sourceColumn is stored as null, the same as the default.
            SourceColumnName = sourceColumn;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JSONParameter"/> class with the specified properties.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="dbType">The DbType of the parameter.</param>
        /// <param name="sourceColumn">The SourceColumn value of the parameter.</param>
        public JSONParameter(string name, DbType dbType, string sourceColumn) 
            : this(name) 
        {
            ParamType = dbType;
            HasDbType = true;
            SourceColumnName = sourceColumn;
        }

        /// <summary>
        /// Every public constructor chains here first, so these defaults always exist before any
        /// overload sets its own fields. DbType starts as Object with HasDbType false, meaning not
        /// explicitly typed. Size starts at -1, and the direction starts as Input.
        /// </summary>
        private JSONParameter(string name) 
        {
            ParamName = name;
            ParamValue = null;
            SourceColumnName = null;
            NullMapping = true;
            RowVersion = DataRowVersion.Current;
            ParamDirection = ParameterDirection.Input;
            ParamType = System.Data.DbType.Object;
            HasDbType = false;
            ParamSize = -1;
        }

        /// <summary>
        /// Returns true if the given string is a parameter.
        /// </summary>
        /// <param name="name">The string to check for parameter markers.</param>
        public static bool IsParam(string name) {
          // The check itself is left to the base class. This method is only a public static entry
          // point to it.
          return IsValidInputString(name);
        }

        /// <summary>
        /// Performs a type-safe clone of the JSONParameter instance.
        /// </summary>
        public virtual JSONParameter Clone()
        {
            // The copy is built through the private constructor and then every field is copied. A
            // field added to this class must also be copied here, or clones will silently keep the
            // default.
            JSONParameter p = new JSONParameter(ParamName);
            // The value is copied by reference, so a mutable value object is shared between the
            // original and the clone.
            p.ParamValue = ParamValue;
            p.SourceColumnName = SourceColumnName;
            p.NullMapping = NullMapping;
            p.RowVersion = RowVersion;
            p.ParamDirection = ParamDirection;
            p.ParamType = ParamType;
            p.HasDbType = HasDbType;
            p.ParamSize = ParamSize;
            return p;
        }

        #region ICloneable Members
        /// <summary>
        /// The explicit interface member forwards to the typed Clone, so both give the same copy
        /// and an override of Clone covers both.
        /// </summary>
        object ICloneable.Clone()
        {
            return Clone();
        }
        #endregion

        #region IDbDataParameter Members

        /// <summary>
        /// Gets or sets the DbType of the parameter.
        /// </summary>
        public override DbType DbType
        {
            // Every property forwards to get and set methods on the base class, so any validation
            // or conversion happens there.
            get { return GetDbType(); }
            set { SetDbType(value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the parameter is input-only, output-only, bidirectional, or a stored procedure return value parameter.
        /// </summary>
        public override ParameterDirection Direction
        {
            get { return GetDirection(); }
            set { SetDirection(value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the parameter accepts null values.
        /// </summary>
        public override bool IsNullable
        {
            get { return IsNullableInternal(); }
            set { SetIsNullable(value); }
        }

        /// <summary>
        /// Gets or sets the name of the JSONParameter.
        /// </summary>
        public override string ParameterName
        {
            get { return GetParameterName(); }
            set { SetParameterName(value); }
        }

        /// <summary>
        /// Gets or sets the number of bytes of the parameter.
        /// </summary>
        public override int Size
        {
            get { return GetSize(); }
            set { SetSize(value); }
        }

        /// <summary>
        /// Gets or sets the name of the source column that is mapped to the DbDataSet and used for loading or returning the Value.
        /// </summary>
        public override string SourceColumn
        {
            get { return GetSourceColumn(); }
            set { SetSourceColumn(value); }
        }

        /// <summary>
        /// Sets or gets a value which indicates whether the source column is nullable.
        /// This allows the DbCommandBuilder to correctly generate Update statements for nullable columns.
        /// </summary>
        public override bool SourceColumnNullMapping
        {
            get { return GetSourceColumnNullMapping(); }
            set { SetSourceColumnNullMapping(value); }
        }

        /// <summary>
        /// Gets or sets the DataRowVersion to use when loading Value.
        /// </summary>
        public override DataRowVersion SourceVersion
        {
            get { return GetSourceVersion(); }
            set { SetSourceVersion(value); }
        }

        /// <summary>
        /// Gets or sets the value of the parameter.
        /// </summary>
        public override object Value
        {
            get { return GetValue(); }
            set { SetValue(value); }
        }
        #endregion

    }
}

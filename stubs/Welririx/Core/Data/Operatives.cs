// Stand-in for the Welririx query operatives (Welririx.Core.Data): conditions on column paths and their nesting. Not the real product.
namespace Welririx.Core.Data
{
	using System;
	using System.Collections;

	/// <summary>
	/// How a column is compared with a value.
	/// </summary>
	public enum ComparisonOperator
	{
		None,
		Equals,
		GreaterThan,
		LessThan,
		GreaterThanOrEquals,
		LessThanOrEquals,
		NotEquals,
		Like,
		NotLike
	}

	/// <summary>
	/// How operatives are joined.
	/// </summary>
	public enum Concatinator
	{
		AND,
		OR
	}

	public enum OrderByDirection
	{
		Ascending
	}

	/// <summary>
	/// A condition of a query.
	/// </summary>
	public interface IDOperative
	{
	}

	/// <summary>
	/// A column, named by its path from a table of a product family, compared with a value.
	/// </summary>
	[Serializable]
	public class IDOperativeByCommonID : IDOperative
	{
		private static readonly string[] m_aComparisons = { "", "=", ">", "<", ">=", "<=", "<>", "LIKE", "NOT LIKE" };

		private string				m_sProductFamily;
		private string				m_sColumnPath;
		private ComparisonOperator	m_eComparison;
		private string				m_sValue;

		public IDOperativeByCommonID(string productFamily, string columnPath, ComparisonOperator comparison, string compareValue)
		{
			m_sProductFamily	= productFamily;
			m_sColumnPath		= columnPath;
			m_eComparison		= comparison;
			m_sValue			= compareValue;
		}

		internal string ProductFamily
		{
			get { return m_sProductFamily; }
		}

		/// <summary>
		/// The column path, from the table token on.
		/// </summary>
		public string QualifiedCommonID
		{
			get { return m_sColumnPath; }
		}

		internal ComparisonOperator Comparison
		{
			get { return m_eComparison; }
		}

		/// <summary>
		/// The comparison as SQL writes it: "=", ">", "NOT LIKE" ...
		/// </summary>
		public string ComparisonAsString
		{
			get { return m_aComparisons[(int)m_eComparison]; }
		}

		/// <summary>
		/// The comparison that SQL writes as the given text.
		/// </summary>
		internal static ComparisonOperator ParseComparison(string text)
		{
			int index = Array.IndexOf(m_aComparisons, text);
			return index < 0 ? ComparisonOperator.None : (ComparisonOperator)index;
		}

		public object Value
		{
			get { return m_sValue; }
		}
	}

	/// <summary>
	/// Operatives joined among themselves by one concatenation and to the others by another.
	/// </summary>
	[Serializable]
	public class IDOpNestCollection : IDOperative
	{
		private DBOperativeCollection	m_Collection;
		private Concatinator			m_eInternal;
		private Concatinator			m_eExternal;

		public IDOpNestCollection(DBOperativeCollection operatives, Concatinator internalConcatination, Concatinator externalConcatination)
		{
			m_Collection	= operatives;
			m_eInternal		= internalConcatination;
			m_eExternal		= externalConcatination;
		}

		public DBOperativeCollection Collection
		{
			get { return m_Collection; }
		}

		/// <summary>
		/// "AND" or "OR": how the nested operatives are joined among themselves.
		/// </summary>
		public string InternalConcatinationValue
		{
			get { return m_eInternal.ToString(); }
		}

		/// <summary>
		/// "AND" or "OR": how the nest is joined to the operatives before it.
		/// </summary>
		public string ExternalConcatinationValue
		{
			get { return m_eExternal.ToString(); }
		}
	}

	/// <summary>
	/// An ordered list of operatives.
	/// </summary>
	[Serializable]
	public class DBOperativeCollection : CollectionBase
	{
		public void Add(IDOperative operative)
		{
			List.Add(operative);
		}

		public IDOperative this[int index]
		{
			get { return (IDOperative)List[index]; }
		}
	}
}

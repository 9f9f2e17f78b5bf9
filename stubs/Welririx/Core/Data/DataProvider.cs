// Stand-in for the Welririx database: an in-memory System.Data.DataSet filled from seed.xml. Not the real product.
namespace Welririx.Core.Data
{
	using System;
	using System.Data;
	using System.IO;
	using Welririx.Core;

	/// <summary>
	/// The database: tables of rows, every value held as text.
	/// </summary>
	public class DataProvider
	{
		private DataSet m_Data = new DataSet("Welririx");

		/// <summary>
		/// Opens the database and fills it from a seed file.
		/// </summary>
		public DataProvider(string seedFile)
		{
			m_Data.ReadXml(seedFile, XmlReadMode.ReadSchema);
		}

		/// <summary>
		/// The seed file that ships beside the running program.
		/// </summary>
		public static string DefaultSeedFile
		{
			get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.xml"); }
		}

		/// <summary>
		/// A table by name; a table the seed did not hold starts empty.
		/// </summary>
		private DataTable GetTable(string name)
		{
			DataTable table = m_Data.Tables[name];
			if (table == null)
			{
				table = m_Data.Tables.Add(name);
			}
			return table;
		}

		/// <summary>
		/// The rows of a table that match a filter expression, in the given order.
		/// </summary>
		public DataRow[] Select(string table, string filter, string sort)
		{
			return GetTable(table).Select(filter, sort);
		}

		/// <summary>
		/// Adds a row whose key column holds the next free key.
		/// </summary>
		public DataRow NewRow(string table, string keyColumn)
		{
			DataTable dt = GetTable(table);
			int next = 1;
			foreach (DataRow row in dt.Rows)
			{
				next = Math.Max(next, Converter.CastToInt(row[keyColumn]) + 1);
			}
			DataRow added = dt.NewRow();
			SetValue(added, keyColumn, next);
			dt.Rows.Add(added);
			return added;
		}

		/// <summary>
		/// Writes a value as text, adding its column when the table lacks it.
		/// </summary>
		public void SetValue(DataRow row, string column, object value)
		{
			if (!row.Table.Columns.Contains(column))
			{
				row.Table.Columns.Add(column, typeof(string));
			}
			row[column] = value == null ? (object)DBNull.Value : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
		}
	}

	/// <summary>
	/// Reads schema facts from the database.
	/// </summary>
	public class SchemaLoader
	{
		private DataProvider m_Provider;

		public SchemaLoader(DataProvider provider)
		{
			m_Provider = provider;
		}

		/// <summary>
		/// The owner of a product family, found by its name; null when there is none.
		/// </summary>
		public Result GetProductFamilyOwner(string productFamily, ref string owner)
		{
			DataRow[] rows = m_Provider.Select("ProductFamily", "Name = '" + Escape(productFamily) + "'", null);
			if (rows.Length == 0)
			{
				return new Result(1001, ResultSeverity.ERR_SEVERE, "Unknown product family " + productFamily);
			}
			owner = rows[0]["Owner"].ToString();
			return Result.Success;
		}

		/// <summary>
		/// Quotes text for a filter expression.
		/// </summary>
		internal static string Escape(string text)
		{
			return text == null ? String.Empty : text.Replace("'", "''");
		}
	}
}

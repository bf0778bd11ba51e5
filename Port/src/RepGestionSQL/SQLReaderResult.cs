/*
 * Getters read a column by index through Valeur and convert it with Convert, so a column whose
 * database type differs from the getter is converted, not rejected.
 */
using System;
using System.Data.Common;

namespace RepGestionSQL
{
	public class SQLReaderResult
	{
		public readonly SQLDataReader DataReader;

		public SQLReaderResult(DbDataReader Reader)
		{
			DataReader = new SQLDataReader(Reader);
		}
	}

	/// <summary>
	/// Reads NULL as "" and 0, so that the columns of a LEFT JOIN can be read without a test.
	/// </summary>
	public class SQLDataReader
	{
		private readonly DbDataReader Reader;

		public SQLDataReader(DbDataReader Reader)
		{
			this.Reader = Reader;
		}

		public bool Read()
		{
			return Reader.Read();
		}

		/// <summary>
		/// Returns SiNull for a NULL column; besides "" and 0, the getters pass false for booleans
		/// and DateTime.MinValue for dates.
		/// </summary>
		private object Valeur(int i, object SiNull)
		{
			return Reader.IsDBNull(i) ? SiNull : Reader.GetValue(i);
		}

		public string GetString(int i)
		{
			return Convert.ToString(Valeur(i, ""));
		}

		public int GetInt32(int i)
		{
			// Convert rounds or overflows: a numeric 2.5 gives 2, and a bigint 3000000000 throws
			// OverflowException.
			return Convert.ToInt32(Valeur(i, 0));
		}

		public long GetInt64(int i)
		{
			return Convert.ToInt64(Valeur(i, 0));
		}

		public decimal GetDecimal(int i)
		{
			return Convert.ToDecimal(Valeur(i, 0));
		}

		public bool GetBoolean(int i)
		{
			return Convert.ToBoolean(Valeur(i, false));
		}

		public DateTime GetDateTime(int i)
		{
			return Convert.ToDateTime(Valeur(i, DateTime.MinValue));
		}
	}
}

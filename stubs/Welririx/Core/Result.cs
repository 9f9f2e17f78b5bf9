// Stand-in for the Welririx framework's result type (Welririx.Core): not the real product.
namespace Welririx.Core
{
	using System;
	using System.Globalization;

	/// <summary>
	/// Severity of a result.
	/// </summary>
	public enum ResultSeverity
	{
		NONE,
		ERR_SEVERE
	}

	/// <summary>
	/// Outcome of an operation: success, or a code, a severity and a message.
	/// </summary>
	[Serializable]
	public class Result
	{
		private int				m_nCode;
		private ResultSeverity	m_eSeverity;
		private string			m_sMessage;

		public Result(int code, ResultSeverity severity, string message)
		{
			m_nCode		= code;
			m_eSeverity	= severity;
			m_sMessage	= message;
		}

		/// <summary>
		/// A new successful result.
		/// </summary>
		public static Result Success
		{
			get { return new Result(0, ResultSeverity.NONE, String.Empty); }
		}

		public bool IsSuccess
		{
			get { return m_eSeverity == ResultSeverity.NONE; }
		}

		public bool HasFailed
		{
			get { return !IsSuccess; }
		}

		/// <summary>
		/// Joins two results: the first failure wins.
		/// </summary>
		public static Result operator +(Result first, Result second)
		{
			if (first == null || (first.IsSuccess && second != null))
			{
				return second;
			}
			return first;
		}

		public override string ToString()
		{
			return IsSuccess ? "Success" : String.Format(CultureInfo.InvariantCulture, "{0} {1}: {2}", m_eSeverity, m_nCode, m_sMessage);
		}
	}

	/// <summary>
	/// Conversions used throughout the framework.
	/// </summary>
	public static class Converter
	{
		/// <summary>
		/// Casts a value (a number, or its text) to an int; null gives 0.
		/// </summary>
		public static int CastToInt(object value)
		{
			if (value == null)
			{
				return 0;
			}
			return Convert.ToInt32(value, CultureInfo.InvariantCulture);
		}
	}
}

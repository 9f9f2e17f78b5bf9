// Stand-in for the Welririx operative serializer (Welririx.Core.Data): operatives to text and back. Not the real product.
namespace Welririx.Core.Data
{
	using System;
	using System.Xml;
	using Welririx.Core;

	/// <summary>
	/// Stores operatives as text, without the product family and table token they share.
	/// </summary>
	public static class OperativeSerializer
	{
		/// <summary>
		/// Takes the common product family and the leading table token out of the operatives;
		/// fails when the operatives do not share them or the product family is unknown.
		/// </summary>
		public static Result Deconstruct(DataProvider provider, DBOperativeCollection operatives, ref string productFamily, ref string columnPathHeader, ref DBOperativeCollection operativesOut)
		{
			string family = null;
			string header = null;
			string owner = null;
			Result result = Deconstruct(operatives, ref family, ref header, out operativesOut);
			if (result.IsSuccess)
			{
				result = new SchemaLoader(provider).GetProductFamilyOwner(family, ref owner);
			}
			if (result.IsSuccess)
			{
				productFamily		= family;
				columnPathHeader	= header;
			}
			return result;
		}

		private static Result Deconstruct(DBOperativeCollection operatives, ref string family, ref string header, out DBOperativeCollection operativesOut)
		{
			Result result = Result.Success;
			operativesOut = new DBOperativeCollection();
			foreach (IDOperative op in operatives)
			{
				IDOpNestCollection nest = op as IDOpNestCollection;
				if (nest != null)
				{
					DBOperativeCollection nested;
					result = Deconstruct(nest.Collection, ref family, ref header, out nested);
					operativesOut.Add(new IDOpNestCollection(nested, Parse(nest.InternalConcatinationValue), Parse(nest.ExternalConcatinationValue)));
				}
				else
				{
					IDOperativeByCommonID column = (IDOperativeByCommonID)op;
					string path = column.QualifiedCommonID;
					int dot = path.IndexOf(".");
					string token = dot < 0 ? path : path.Substring(0, dot);
					if ((family != null && family != column.ProductFamily) || (header != null && header != token))
					{
						result = new Result(44021, ResultSeverity.ERR_SEVERE, "The operatives do not share one product family and table");
					}
					family = column.ProductFamily;
					header = token;
					operativesOut.Add(new IDOperativeByCommonID(null, dot < 0 ? String.Empty : path.Substring(dot + 1), column.Comparison, column.Value.ToString()));
				}
				if (!result.IsSuccess)
				{
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Writes operatives as text.
		/// </summary>
		public static Result Serialize(DBOperativeCollection operatives, ref string text)
		{
			XmlDocument document = new XmlDocument();
			document.AppendChild(Write(document, document.CreateElement("Operatives"), operatives));
			text = document.OuterXml;
			return Result.Success;
		}

		private static XmlElement Write(XmlDocument document, XmlElement parent, DBOperativeCollection operatives)
		{
			foreach (IDOperative op in operatives)
			{
				IDOpNestCollection nest = op as IDOpNestCollection;
				XmlElement element;
				if (nest != null)
				{
					element = Write(document, document.CreateElement("Nest"), nest.Collection);
					element.SetAttribute("Internal", nest.InternalConcatinationValue);
					element.SetAttribute("External", nest.ExternalConcatinationValue);
				}
				else
				{
					IDOperativeByCommonID column = (IDOperativeByCommonID)op;
					element = document.CreateElement("Column");
					element.SetAttribute("Path", column.QualifiedCommonID);
					element.SetAttribute("Comparison", column.ComparisonAsString);
					element.SetAttribute("Value", column.Value.ToString());
				}
				parent.AppendChild(element);
			}
			return parent;
		}

		/// <summary>
		/// Reads operatives back from their text.
		/// </summary>
		public static Result DeSerialize(string text, ref DBOperativeCollection operatives)
		{
			XmlDocument document = new XmlDocument();
			try
			{
				document.LoadXml(text);
			}
			catch (XmlException e)
			{
				return new Result(44022, ResultSeverity.ERR_SEVERE, "Operatives cannot be read: " + e.Message);
			}
			operatives = Read(document.DocumentElement);
			return Result.Success;
		}

		private static DBOperativeCollection Read(XmlElement parent)
		{
			DBOperativeCollection operatives = new DBOperativeCollection();
			foreach (XmlElement element in parent.ChildNodes)
			{
				if (element.Name == "Nest")
				{
					operatives.Add(new IDOpNestCollection(Read(element), Parse(element.GetAttribute("Internal")), Parse(element.GetAttribute("External"))));
				}
				else
				{
					operatives.Add(new IDOperativeByCommonID(null, element.GetAttribute("Path"), IDOperativeByCommonID.ParseComparison(element.GetAttribute("Comparison")), element.GetAttribute("Value")));
				}
			}
			return operatives;
		}

		/// <summary>
		/// Puts the product family and the table token back on operatives read from text.
		/// </summary>
		public static Result ReconstructTheOperatives(string parentProductFamilyName, string columnPathHeader, DBOperativeCollection operatives, ref DBOperativeCollection operativesOut)
		{
			DBOperativeCollection rebuilt = new DBOperativeCollection();
			foreach (IDOperative op in operatives)
			{
				IDOpNestCollection nest = op as IDOpNestCollection;
				if (nest != null)
				{
					DBOperativeCollection nested = null;
					ReconstructTheOperatives(parentProductFamilyName, columnPathHeader, nest.Collection, ref nested);
					rebuilt.Add(new IDOpNestCollection(nested, Parse(nest.InternalConcatinationValue), Parse(nest.ExternalConcatinationValue)));
				}
				else
				{
					IDOperativeByCommonID column = (IDOperativeByCommonID)op;
					string path = column.QualifiedCommonID.Length == 0 ? columnPathHeader : columnPathHeader + "." + column.QualifiedCommonID;
					rebuilt.Add(new IDOperativeByCommonID(parentProductFamilyName, path, column.Comparison, column.Value.ToString()));
				}
			}
			operativesOut = rebuilt;
			return Result.Success;
		}

		private static Concatinator Parse(string value)
		{
			return (Concatinator)Enum.Parse(typeof(Concatinator), value);
		}
	}
}

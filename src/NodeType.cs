/*
 * Names the kinds of filter clauses and tree nodes, marked serializable.
 */
using System;

namespace Welririx.Core.Filter
{
	[Serializable]
	public enum NodeType
	{
		Where,
		And,
		Or,
		NestedAnd,
		NestedOr,
        ProductFamilyRoot,
        ProductFamily,
        OperativeRoot,
        Operative,
        FilterRoot
	}
}

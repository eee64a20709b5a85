/*
 * Assigns fixed codes to SQL token kinds. Keywords and clauses take values from 0x3e8 up, and
 * identifier, literal, symbol and whitespace classes take 0x2710 to 0x2714.
 */
using System;

/// <summary>
/// Every value is explicit, so reordering the members leaves the codes unchanged.
/// </summary>
internal enum SqlTokenKind
	{
	None = 0,
	Select = 0x3e8,
	From = 0x3f2,
	Where = 0x3f6,
	GroupBy = 0x3f7,
	Having = 0x41a,
	OrderBy = 0x44c,
	Limit = 0x451,
	Join = 0x4b0,
	LeftJoin = 0x4e2,
	RightJoin = 0x514,
	Union = 0x578,
	Insert = 0x5dc,
	Update = 0x640,
	Delete = 0x6a4,
	Create = 0x6ee,
	Drop = 0x6f8,
	Alter = 0x702,
	Table = 0x70c,
	View = 0x70d,
	Index = 0x711,
	Constraint = 0x716,
	Primary = 0x718,
	Foreign = 0x717,
	Unique = 0x74a,
	Check = 0x74b,
	Default = 0x76c,
	Null = 0x79e,
	Identity = 0x7d0,
	Operator = 0xbb8,
	Identifier = 0x2710,
	StringLiteral = 0x2711,
	NumberLiteral = 0x2712,
	Symbol = 0x2713,
	Whitespace = 0x2714,
	Asc = 0x834,
	Variable = 0x898,
	Parameter = 0x8fc,
	Function = 0x960
	}

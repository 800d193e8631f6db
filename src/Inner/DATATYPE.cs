namespace SQLiteCSLib.Inner
{
	/// <summary>
	/// SQLiteの列の格納属性。ネイティブの値をそのままキャストするため、値はSQLiteと同じ。
	/// </summary>
	public enum DATATYPE
	{
		/// <summary>整数</summary>
		INTEGER = 1,
		/// <summary>浮動小数点数</summary>
		FLOAT = 2,
		/// <summary>文字列</summary>
		TEXT = 3,
		/// <summary>バイナリ</summary>
		BLOB = 4,
		/// <summary>NULL</summary>
		DBNULL = 5
	}
}
